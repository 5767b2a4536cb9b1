/*
 * Owns the single Gauntlet UI layer that the housing features show, along with the view model and
 * movie loaded into it. Each Open method creates a new layer and view model, loads the named
 * movie, then calls InitLayer. InitLayer marks the layer open, raises OnLayerOpen, restricts input
 * and adds the layer to the top screen. Close undoes this, sets the inventory mode back from Stash
 * and nulls every field through ClearAll, so the next Open starts empty. ForceClose asks whichever
 * view models are still held to run their own cancel or close action.
 */
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.AnimalVMs;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.ViewModels.CraftingVMs;
using LifeInCalradia_Housing.ViewModels.InfoVMs;
using LifeInCalradia_Housing.ViewModels.PrefabVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;

namespace LifeInCalradia_Housing.Manager
{
    public class LayerManager
    {
        /// <summary>
        /// The kind of menu now held; None means no layer, which is the value ClearAll sets.
        /// </summary>
        public enum LayerType
        {
            None,
            Housing,
            BuildMenu,
            PrefabMenu,
            EditData,
            CraftingMenu,
            SaveableMenu,
            AnimalHusbandryMenu,
            TransformMenu
        }

        /// <summary>
        /// Raised from InitLayer with the type being opened, before _layerType is updated to that
        /// type.
        /// </summary>
        public event Action<LayerType> OnLayerOpen;

        private LayerType _layerType;

        private GauntletLayer _gauntletLayer;

        private HousingInfoVM _housingInfoVM;

        private BuildMenuVM _buildMenuVM;

        private PrefabMenuVM _prefabMenuVM;

        private EditDataVM _editDataVM;

        private CraftingMenuVM _craftingMenuVM;

        private GameEntitySaveableMenuVM _gameEntitySaveableMenuVM;

        private AnimalHusbandryMenuVM _animalHusbandryMenuVM;

        private TransformMenuVM _transformMenuVM;

        /// <summary>
        /// Set true by InitLayer and false by Close; IsLayerTypeOpen needs it together with
        /// _layerType.
        /// </summary>
        public bool IsLayerOpen = false;

        /// <summary>
        /// Kept so Close can release the loaded movie from the layer before it removes the layer.
        /// </summary>
        private IGauntletMovie? _gauntletMovie;

        public LayerManager()
        {
        }

        /// <summary>
        /// Acts only when an Open method has already created _gauntletLayer; otherwise nothing is
        /// shown and IsLayerOpen keeps its old value.
        /// </summary>
        private void InitLayer(LayerType layerType)
        {
            if (this._gauntletLayer != null)
            {
                IsLayerOpen = true;
                this.OnLayerOpen?.Invoke(layerType);
                // Must be assigned before the IsFocusLayer call below, which reads this field;
                // otherwise the focus choice would follow the previous layer's type.
                _layerType = layerType;

                _gauntletLayer.InputRestrictions.SetInputRestrictions(true);
                _gauntletLayer.Input.RegisterHotKeyCategory(HotKeyManager.GetCategory("GenericPanelGameKeyCategory"));
                _gauntletLayer.IsFocusLayer = this.IsFocusLayer();

                // The layer is added to whichever screen is on top now, while Close removes it
                // from whichever screen is on top when Close runs.
                ScreenManager.TopScreen.AddLayer(_gauntletLayer);
                ScreenManager.TrySetFocus(_gauntletLayer);

                // Housing info on the campaign map puts the map screen into recruitment state;
                // Close turns that state off again for the same layer type.
                if (layerType == LayerType.Housing && ScreenManager.TopScreen is SandBox.View.Map.MapScreen mapScreen)
                {
                    mapScreen.SetIsInRecruitment(true);
                }
            }
        }

        /// <summary>
        /// Saveable and transform menus are added without focus; every other type takes focus.
        /// </summary>
        private bool IsFocusLayer()
        {
            switch (this._layerType)
            {
                case LayerType.SaveableMenu:
                case LayerType.TransformMenu:
                    return false;
                default:
                    return true;
            }
        }

        public bool IsLayerTypeOpen(LayerType layerType)
        {
            return IsLayerOpen && this._layerType == layerType;
        }

        /// <summary>
        /// False when no layer is held; otherwise reports whether the layer was hit in the current
        /// frame.
        /// </summary>
        public bool IsCurrentLayerClicked()
        {
            return this._gauntletLayer != null && this._gauntletLayer.IsHitThisFrame;
        }

        private void InitBuildMenuLayer(BuildMenuVM.BuildMenuData buildMenuData)
        {
            this._gauntletLayer = new GauntletLayer(209, "GauntletLayer");
            this._buildMenuVM = new BuildMenuVM(buildMenuData);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("BuildMenu", this._buildMenuVM);
            this._gauntletLayer.InputRestrictions.SetInputRestrictions(true);
            this.InitLayer(LayerType.BuildMenu);
        }

        /// <summary>
        /// Closes whatever layer is held, not only a build menu, so calling this while another menu
        /// is open closes that menu instead of opening the build menu.
        /// </summary>
        public void ToogleBuildMenuLayer(BuildMenuVM.BuildMenuData buildMenuData)
        {
            if (this._gauntletLayer != null)
            {
                this.Close();
            }
            else
            {
                this.InitBuildMenuLayer(buildMenuData);
            }
        }

        public void OpenHousingInfo(SettlementHousing settlementHousing)
        {
            this._gauntletLayer = new GauntletLayer(209, "GauntletLayer");
            // Close is passed in so the view model can shut the layer itself.
            this._housingInfoVM = new HousingInfoVM(settlementHousing, this.Close);
            // Uses the Exit hot key of the generic panel category as the done key; FirstOrDefault
            // gives null if no such key is registered.
            this._housingInfoVM.SetDoneInputKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").RegisteredHotKeys.FirstOrDefault((HotKey hotKey) => hotKey?.Id == "Exit"));
            this._gauntletMovie = this._gauntletLayer.LoadMovie("HousingInfo", this._housingInfoVM);
            this.InitLayer(LayerType.Housing);
        }

        public void OpenSelectItemMenuLayer(Action<BuildAction, SelectItem> action)
        {
            this._gauntletLayer = new GauntletLayer(1000, "GauntletLayer");
            this._prefabMenuVM = new PrefabMenuVM(action);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("PrefabMenu", this._prefabMenuVM);
            this.InitLayer(LayerType.PrefabMenu);
        }

        public void OpenEditDataLayer(MBBindingList<EditDataItemVM> editDataItemVMs, Action<MBBindingList<EditDataItemVM>> onEditConfirm, string mainTitle = "")
        {
            this._gauntletLayer = new GauntletLayer(1000, "GauntletLayer");
            this._editDataVM = new EditDataVM(editDataItemVMs, onEditConfirm, this.Close, mainTitle);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("PopupEditData", this._editDataVM);
            this.InitLayer(LayerType.EditData);
        }

        public void OpenCraftingMenu(Handlers.CraftingHandler craftingHandler, List<ItemRoster> itemRosters, Action onComplete)
        {
            this._gauntletLayer = new GauntletLayer(1000, "GauntletLayer");
            this._craftingMenuVM = new CraftingMenuVM(craftingHandler, itemRosters, onComplete);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("CraftingMenu", this._craftingMenuVM);
            this.InitLayer(LayerType.CraftingMenu);
        }

        public void OpenDynamicGameEntitySaveableMenu(MBBindingList<PropertyVM> propertyVMs, Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked)
        {
            this._gauntletLayer = new GauntletLayer(10, "GauntletLayer");
            this._gameEntitySaveableMenuVM = new GameEntitySaveableMenuVM(propertyVMs, onBtnClicked);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("SaveableMenu", this._gameEntitySaveableMenuVM);
            this.InitLayer(LayerType.SaveableMenu);
        }

        public void OpenAnimalHusbandryMenu(PropertyBoxAnimalHusbandry animalHusbandry)
        {
            this._gauntletLayer = new GauntletLayer(1000, "GauntletLayer");
            this._animalHusbandryMenuVM = new AnimalHusbandryMenuVM(animalHusbandry);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("AnimalHusbandryMenu", this._animalHusbandryMenuVM);
            this.InitLayer(LayerType.AnimalHusbandryMenu);
        }

        public void OpenTransformMenu(GameEntity gameEntity, DummyGizmo dummyGizmo, bool isScalable, bool useGameEntityRoot, Action onTransformClose)
        {
            // If either argument is null, no layer is created and onTransformClose is not called
            // here.
            if (gameEntity != null && dummyGizmo != null)
            {
                this._gauntletLayer = new GauntletLayer(10, "GauntletLayer");
                this._transformMenuVM = new TransformMenuVM(gameEntity, dummyGizmo, isScalable, useGameEntityRoot, onTransformClose);
                this._gauntletMovie = this._gauntletLayer.LoadMovie("TransformMenu", this._transformMenuVM);
                this.InitLayer(LayerType.TransformMenu);
            }
        }

        /// <summary>
        /// Calls the cancel or close action of each view model still referenced; the crafting menu
        /// is confirmed rather than cancelled. Only ClearAll nulls these fields, so after a normal
        /// Close this calls nothing.
        /// </summary>
        public void ForceClose()
        {
            this._housingInfoVM?.ExecuteCloseHousingInfo();
            this._buildMenuVM?.ExecuteCancelProcess();
            this._prefabMenuVM?.ExecuteCancel();
            this._editDataVM?.ExecuteCancel();
            this._craftingMenuVM?.ExecuteConfirm();
            this._gameEntitySaveableMenuVM?.ExecuteCancelProcess();
            this._animalHusbandryMenuVM?.ExecuteCancel();
            this._transformMenuVM?.ExecuteCloseProcess();
        }

        /// <summary>
        /// Sets IsLayerOpen to false even when no layer is held, and resets the inventory mode and
        /// all fields in every case.
        /// </summary>
        public void Close()
        {
            this.IsLayerOpen = false;
            if (this._gauntletLayer != null)
            {
                this._gauntletLayer.InputRestrictions.ResetInputRestrictions();
                this._gauntletLayer.IsFocusLayer = false;
                if (this._gauntletMovie != null)
                {
                    this._gauntletLayer.ReleaseMovie(this._gauntletMovie);
                }
                ScreenManager.TopScreen.RemoveLayer(this._gauntletLayer);

                // Checked before ClearAll resets _layerType to None, which is why ClearAll runs
                // last.
                if (this._layerType == LayerType.Housing && ScreenManager.TopScreen is SandBox.View.Map.MapScreen mapScreen)
                {
                    mapScreen.SetIsInRecruitment(false);
                }
            }
            this.SetInventoryModeToDefault();
            this.ClearAll();
        }

        /// <summary>
        /// Only the Stash mode is changed, and it is changed to Default; any other mode is left as
        /// it is. The private _currentMode field is written through reflection, and if that field
        /// is not found, fieldInfo is null and the mode stays Stash.
        /// </summary>
        private void SetInventoryModeToDefault()
        {
            if (InventoryManager.Instance.CurrentMode == InventoryMode.Stash)
            {
                FieldInfo? fieldInfo = typeof(InventoryManager).GetField("_currentMode", BindingFlags.Instance | BindingFlags.NonPublic);
                fieldInfo?.SetValue(InventoryManager.Instance, InventoryMode.Default);
            }
        }

        /// <summary>
        /// Drops every reference, so IsLayerTypeOpen reports false and ToogleBuildMenuLayer opens a
        /// build menu on its next call.
        /// </summary>
        private void ClearAll()
        {
            _layerType = LayerType.None;
            _gauntletLayer = null;
            _housingInfoVM = null;
            _buildMenuVM = null;
            _prefabMenuVM = null;
            _editDataVM = null;
            _craftingMenuVM = null;
            _gameEntitySaveableMenuVM = null;
            _animalHusbandryMenuVM = null;
            _transformMenuVM = null;
            _gauntletMovie = null;
        }
    }
}
