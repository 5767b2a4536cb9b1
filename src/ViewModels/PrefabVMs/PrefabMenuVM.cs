/*
 * Drives the prefab picker, a three-level menu of categories, subcategories and items taken from
 * ItemsHandler.PrefabCategories. Building the category list cascades: GetSelectCategoryVMs fills
 * the subcategory list for the matching category, which fills the item list and preselects the
 * first item the player may choose. Every level writes its chosen index into _menuSelect. That
 * record starts from the selection MenuHandler holds for the Prefab menu and is stored back on
 * confirm or cancel, and the constructor reads its category and subcategory indices to rebuild the
 * lists. Both confirm and cancel end in the onCompleted callback with an action and the chosen
 * item or null.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.ViewModelCollection.Input;

namespace LifeInCalradia_Housing.ViewModels.PrefabVMs
{
    public class PrefabMenuVM : ViewModel
    {
        [DataSourceProperty] public string MainTitle { get; set; } = string.Empty;
        [DataSourceProperty] public MBBindingList<SelectCategoryVM> SelectCategoryVMs
        {
            get => _selectCategoryVMs;
            set { if (value != _selectCategoryVMs) { _selectCategoryVMs = value; OnPropertyChangedWithValue(value); } }
        }
        [DataSourceProperty] public MBBindingList<SelectCategoryVM> SelectSubCategoryVMs
        {
            get => _selectSubCategoryVMs;
            set { if (value != _selectSubCategoryVMs) { _selectSubCategoryVMs = value; OnPropertyChangedWithValue(value); } }
        }
        [DataSourceProperty] public MBBindingList<SelectItemVM> PrefabItemVMs
        {
            get => _selectItemVMs;
            set { if (value != _selectItemVMs) { _selectItemVMs = value; OnPropertyChangedWithValue(value); } }
        }
        [DataSourceProperty] public bool IsConfirmDisabled
        {
            get => _isConfirmDisabled;
            set { if (value != _isConfirmDisabled) { _isConfirmDisabled = value; OnPropertyChangedWithValue(value); } }
        }
        [DataSourceProperty] public string WindowBrush { get; set; } = "Frame1Brush";
        [DataSourceProperty] public string ConfirmText { get; set; }
        [DataSourceProperty]
        public InputKeyItemVM ConfirmInputKey
        {
            get => _confirmInputKey;
            set { if (value != _confirmInputKey) { _confirmInputKey = value; OnPropertyChangedWithValue(value); } }
        }
        [DataSourceProperty] public string CancelText { get; set; }
        [DataSourceProperty]
        public InputKeyItemVM CancelInputKey
        {
            get => _cancelInputKey;
            set { if (value != _cancelInputKey) { _cancelInputKey = value; OnPropertyChangedWithValue(value); } }
        }

        /// <summary>
        /// Receives the outcome: AddNew with the chosen item, or None with null.
        /// </summary>
        private readonly Action<BuildMisssion.BuildAction, SelectItem> _onCompleted;
        private readonly List<SelectCategory> _categories = new List<SelectCategory>();
        /// <summary>
        /// Record of the current category, subcategory and item indices, updated as the user clicks
        /// and saved back through MenuHandler.SetMenuSelectByType.
        /// </summary>
        private MenuHandler.MenuSelectItem _menuSelect;
        private MBBindingList<SelectCategoryVM> _selectCategoryVMs = new MBBindingList<SelectCategoryVM>();
        private MBBindingList<SelectCategoryVM> _selectSubCategoryVMs = new MBBindingList<SelectCategoryVM>();
        private MBBindingList<SelectItemVM> _selectItemVMs = new MBBindingList<SelectItemVM>();
        /// <summary>
        /// Placeholder keys, replaced in the constructor by keys built from the generic panel's
        /// Confirm and Exit hotkeys.
        /// </summary>
        private InputKeyItemVM _confirmInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject(""), false);
        private InputKeyItemVM _cancelInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject(""), false);

        private SelectItem _selectedPrefab;
        private bool _isConfirmDisabled;
        
        public PrefabMenuVM(Action<BuildMisssion.BuildAction, SelectItem> onCompleted)
        {
            _menuSelect = MenuHandler.GetMenuSelectByType(MenuHandler.MenuSelectType.Prefab);
            _categories = ItemsHandler.PrefabCategories;
            _onCompleted = onCompleted;
            MainTitle = new TextObject("{=uP5PLTiU}Select element").ToString();
            IsConfirmDisabled = true;
            ConfirmText = GameTexts.FindText("w_confirm").ToString();
            CancelText = GameTexts.FindText("w_cancel").ToString();
            ConfirmInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Confirm"), true);
            CancelInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Exit"), true);
            

            // With no categories there is nothing to pick, so the menu completes at once with None
            // before any list is built.
            if (_categories.Count == 0) ExecuteCancel();
            else SelectCategoryVMs = GetSelectCategoryVMs(_menuSelect.CategoryIndex, _menuSelect.SubCategoryIndex);
        }
        public MBBindingList<SelectCategoryVM> GetSelectCategoryVMs(int categoryIndex,int subCategoryIndex = 0)
        {
            _menuSelect.CategoryIndex = categoryIndex;
            MBBindingList<SelectCategoryVM> SelectCategoryVMList = new MBBindingList<SelectCategoryVM>();
            SelectCategory matchingCategory = null;
            foreach (SelectCategory category in _categories)
            {
                if (category.Index == categoryIndex)
                    matchingCategory = category;

                // The matching category is recorded before this check, so a debug category hidden
                // from the list can still supply the subcategories and items when its index is
                // requested.
                if (category.IsDebug && !Settings.DisplayMissionDebug) continue;
                SelectCategoryVMList.Add(new SelectCategoryVM(category, null, categoryIndex == category.Index, false, OnCategorySelected));
            }
            // If no category has the requested index, the subcategory and item lists keep their
            // previous contents.
            if (matchingCategory != null)
                SelectSubCategoryVMs = GetSelectSubCategoryVMs(matchingCategory, subCategoryIndex);
            return SelectCategoryVMList;
        }

        public MBBindingList<SelectCategoryVM> GetSelectSubCategoryVMs(SelectCategory category, int subCategoryIndex)
        {
            _menuSelect.SubCategoryIndex = subCategoryIndex;
            MBBindingList<SelectCategoryVM> selectSubCategoryVMList = new MBBindingList<SelectCategoryVM>();
            SelectSubCategory matchingSubCategory = null;
            foreach (SelectSubCategory subCategory in category.SubCategories)
            {
                if (subCategoryIndex == subCategory.Index)
                    matchingSubCategory = subCategory;
                
                selectSubCategoryVMList.Add(new SelectCategoryVM(category, subCategory, false, subCategory.Index == subCategoryIndex, OnCategorySelected));
            }
            if (matchingSubCategory != null)
            {
                // The item list is replaced; when selectedItemIndex is not -1, the item at that
                // position in Items is selected, which also enables Confirm.
                PrefabItemVMs = GetSelectItemVMs(category, matchingSubCategory, out int selectedItemIndex);
                if (selectedItemIndex != -1)
                    OnPrefabSelect(matchingSubCategory.Items[selectedItemIndex], true);
            }
            return selectSubCategoryVMList;
        }

        private MBBindingList<SelectItemVM> GetSelectItemVMs(SelectCategory selectCategory, SelectSubCategory subCategory, out int selectItemIndex)
        {
            selectItemIndex = -1;
            MBBindingList<SelectItemVM> selectItemVMList = new MBBindingList<SelectItemVM>();
            foreach (SelectItem item in subCategory.Items)
            {
                // Items in debug categories are always selectable; others are selectable only when
                // GlobalHelper.PlayerHaveItem reports the player has the item. The result is
                // stored on the SelectItem itself and read later by OnPrefabSelect.
                item.CanSelect = selectCategory.IsDebug || GlobalHelper.PlayerHaveItem(item.ItemObject);
                // Only the first selectable item is taken: with items whose Index values are 0, 1
                // and 2, where only 1 and 2 are selectable, the out value is 1.
                if (item.CanSelect && selectItemIndex == -1) selectItemIndex = item.Index;
                selectItemVMList.Add(new SelectItemVM(item, OnPrefabSelect));
            }
            return selectItemVMList;
        }

        private void OnCategorySelected(int categoryIndex, int subCategoryIndex)
        {
            _menuSelect.CategoryIndex = categoryIndex;
            // Highlights the category entry whose index matches and unselects every other entry
            // before the subcategory and item lists are rebuilt.
            foreach (SelectCategoryVM selectCategoryVM in SelectCategoryVMs)
                selectCategoryVM.IsSelected = selectCategoryVM.CategoryIndex == _categories[categoryIndex].Index;
            SelectSubCategoryVMs = GetSelectSubCategoryVMs(_categories[categoryIndex], subCategoryIndex);
        }

        private void OnPrefabSelect(SelectItem prefabItem, bool isSelect)
        {
            // Deselecting clears the choice and disables Confirm but leaves item highlights as
            // they were; selecting highlights only the item with the same Index.
            _selectedPrefab = isSelect? prefabItem : null;
            IsConfirmDisabled = !isSelect;
            if (_selectedPrefab != null)
                foreach (SelectItemVM selectItemVM in PrefabItemVMs)
                    selectItemVM.IsSelected = selectItemVM.Index == _selectedPrefab.Index;
            // An item that cannot be selected still becomes _selectedPrefab, but is stored in the
            // menu record as -1.
            _menuSelect.ItemIndex = _selectedPrefab == null || !_selectedPrefab.CanSelect ? -1 : _selectedPrefab.Index;
        }

        private void ExecuteConfirm()
        {
            MenuHandler.SetMenuSelectByType(MenuHandler.MenuSelectType.Prefab, _menuSelect);
            // Confirm with nothing selected reports None rather than AddNew.
            _onCompleted(_selectedPrefab == null ? BuildMisssion.BuildAction.None : BuildMisssion.BuildAction.AddNew, _selectedPrefab);
        }
        /// <summary>
        /// Also called by the constructor when there are no categories; the menu record is saved
        /// just as on confirm.
        /// </summary>
        public void ExecuteCancel()
        {
            MenuHandler.SetMenuSelectByType(MenuHandler.MenuSelectType.Prefab, _menuSelect);
            _onCompleted(BuildMisssion.BuildAction.None, null);
        }
    }
}
