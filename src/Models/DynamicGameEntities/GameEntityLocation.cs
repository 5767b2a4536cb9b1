/*
 * Runs one editable scene location that owns a main volume box and the child passages found under
 * its game entity. It loads their state from a DynamicLocationXml, links them to a
 * PropertyHandler, offers debug-mode build-menu buttons and edit fields, and writes everything
 * back out as XML. OnInit collects the box and the passages and fills _passagesActive with every
 * passage number set to false. InitializeFromDynamicGameEntityXml then turns on the passages
 * listed in the XML and loads the main box. _passagesActive is the shared state: edit fields write
 * to it, AfterAllEditData applies it to the passages, GetAllPassageActive filters by it, and the
 * XML writer stores its true keys. Active and _remove together decide IsValid and the box colour.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityLocation : GameEntityEditable
    {
        /// <summary>
        /// Bare prefixes with no number: IsValidStringId rejects either one as a whole ID, and
        /// CheckLocationIdValue asks for a number after it.
        /// </summary>
        public const string LOCATION_PREFIX_HOUSE_TOWN = "lic_town_house_";
        public const string LOCATION_PREFIX_HOUSE_VILLAGE = "lic_village_house_";
        /// <summary>
        /// Added to the entity in OnInit.
        /// </summary>
        public const string TAG = "GameEntityLocation";

        public Property.EnumLocationType LocationType;
        public PropertyHandler PropertyHandler;

        /// <summary>
        /// Holds zero or one box after OnInit. UpsertGameEntityBox and RemoveGameEntityBox then
        /// add, replace or drop entries by UUID.
        /// </summary>
        public List<GameEntityBox> EntityBoxes { get; private set; } = new List<GameEntityBox>();
        /// <summary>
        /// This field and the next are named by the select edit fields. SetSelectData records the
        /// picked value here, but the box itself holds the value that counts.
        /// </summary>
        private GameEntityBox.EnumBoxType _mainEntityBoxType = GameEntityBox.EnumBoxType.Field;
        private AnimalSaveable.EnumAnimalType _mainEntityBoxAnimalType = AnimalSaveable.EnumAnimalType.Invalid;
        /// <summary>
        /// The box GetGameEntityBox flagged as the location's own. It is null when no
        /// "volume_box_lic" child carrying a GameEntityBox was found.
        /// </summary>
        public GameEntityBox MainEntityBox
        {
            get
            {
                return EntityBoxes.Find(b => b.IsInstantiateByLocation);
            }
        }

        public List<GameEntityPassage> Passages = new List<GameEntityPassage>();
        /// <summary>
        /// Keyed by PassageNumber, one entry per passage found under the entity. The value says
        /// whether that passage is on for this location.
        /// </summary>
        private readonly Dictionary<string, bool> _passagesActive = new Dictionary<string, bool>();

        /// <summary>
        /// Active marks a configured location and _remove marks one switched off in the editor.
        /// IsValid accepts either one.
        /// </summary>
        public bool Active = false;
        private bool _remove = false;
        private bool _isSaleByLord = false;

        public string LocationSceneName = string.Empty;
        /// <summary>
        /// "lic" is rejected by IsValidStringId, so a fresh location is invalid until a real ID is
        /// set.
        /// </summary>
        public string LocationStringId = "lic";
        /// <summary>
        /// Location ID of the running mission. It is used when the XML has no Location and when the
        /// box type is edited.
        /// </summary>
        public string MissionLocationStringId = string.Empty;
        public bool IsInstantiateByScene = false;

        /// <summary>
        /// Order matters: the box and passages must be collected before
        /// InitializeFromDynamicGameEntityXml, which looks them up. Passages copy LocationSceneName
        /// and LocationStringId as they stand at this moment.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            IsDebug = true;
            Prefab = GameEntity.Name;
            EntityBoxes = GetGameEntityBox();
            Passages = GetEntityPassages();
            GameEntity?.AddTag(TAG);
            // Reads the mission location only when a campaign mission with a location exists;
            // otherwise the ID stays empty.
            if (CampaignMission.Current != null && CampaignMission.Current.Location != null)
            {
                MissionLocationStringId = CampaignMission.Current.Location.StringId;
            }
        }

        #region ENTITIES
        private List<GameEntityBox> GetGameEntityBox()
        {
            List<GameEntityBox> gameEntityBoxes = new List<GameEntityBox>();

            // Only the first child with this name is looked at, so the list holds at most one box.
            GameEntity boxGameEntity = GlobalHelper.GetFirstChildByName("volume_box_lic", GameEntity.GetChildren());
            GameEntityBox gameEntityBox = boxGameEntity?.GetFirstScriptOfType<GameEntityBox>();
            if (gameEntityBox != null)
            {
                gameEntityBox.IsInstantiateByLocation = true;
                gameEntityBoxes.Add(gameEntityBox);
            }

            return gameEntityBoxes;
        }

        private List<GameEntityPassage> GetEntityPassages()
        {
            // The dictionary is rebuilt from scratch. Two children sharing a PassageNumber would
            // make the Add below throw.
            _passagesActive.Clear();
            List<GameEntityPassage> gameEntityPassages = new List<GameEntityPassage>();
            foreach (GameEntity child in GameEntity.GetChildren())
            {
                GameEntityPassage gameEntityPassage = child.GetFirstScriptOfType<GameEntityPassage>();
                if (gameEntityPassage != null)
                {
                    gameEntityPassage.IsInstantiateByLocation = true;
                    gameEntityPassage.LocationSceneName = LocationSceneName;
                    gameEntityPassage.LocationStringId = LocationStringId;

                    // Every passage starts off; the XML load or the edit fields turn passages on.
                    _passagesActive.Add(gameEntityPassage.PassageNumber, false);
                    gameEntityPassages.Add(gameEntityPassage);
                }
            }
            return gameEntityPassages;
        }
        #endregion

        #region INITIALIZE
        /// <summary>
        /// XML that is not a DynamicLocationXml only sets UUID.
        /// </summary>
        public override void InitializeFromDynamicGameEntityXml(DynamicGameEntityXml entityXml)
        {
            UUID = entityXml.UUID;
            if (entityXml is DynamicLocationXml locationXml)
            {
                // This check sees IsInstantiateByScene as it was before this call, because the
                // flag is read from the XML only further down.
                if (!locationXml.Transform.IsEmpty() && !IsInstantiateByScene)
                {
                    GameEntity.SetGlobalFrame(locationXml.Transform.GetMatrixFrame());
                }

                Active = true;
                IsInstantiateByScene = locationXml.IsInstantiateByScene;
                _isSaleByLord = locationXml.IsSaleByLord;
                // With no Location section (as the writer produces when the scene name is empty),
                // only the ID falls back to the mission's. Scene name, type, passages and box keep
                // their current values.
                if (locationXml.Location == null)
                {
                    LocationStringId = MissionLocationStringId;
                    return;
                }

                LocationStringId = locationXml.Location.StringId;
                LocationSceneName = locationXml.Location.SceneName;
                LocationType = (Property.EnumLocationType)locationXml.Location.Type;

                // Passages are loaded before the main box. Both look up entities already collected
                // in OnInit.
                InitPassagesFromXml(locationXml);
                InitGameEntityBoxFromXml(locationXml);
            }
        }

        /// <summary>
        /// Gives a new GUID to the location and to each box that has an empty UUID. Passages
        /// flagged IsInstantiateByLocation are skipped, which covers every passage found in OnInit,
        /// so only passages added some other way receive one.
        /// </summary>
        public void UpdateGuid()
        {
            if (UUID == string.Empty)
            {
                UUID = GlobalHelper.GetNewGuid();
            }
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                if (entityBox.UUID == string.Empty)
                {
                    entityBox.UUID = GlobalHelper.GetNewGuid();
                }
            }
            foreach (GameEntityPassage passage in Passages)
            {
                if (passage.UUID == string.Empty && !passage.IsInstantiateByLocation)
                {
                    passage.UUID = GlobalHelper.GetNewGuid();
                }
            }
        }

        public List<GameEntityPassage> GetAllPassageActive()
        {
            List<GameEntityPassage> passages = new List<GameEntityPassage>();
            foreach (GameEntityPassage passage in Passages)
            {
                // TryGetValue leaves isActive false for a number missing from the dictionary, so
                // such passages are left out.
                _passagesActive.TryGetValue(passage.PassageNumber, out bool isActive);
                if (isActive)
                {
                    passages.Add(passage);
                }
            }
            return passages;
        }

        /// <summary>
        /// Stores the handler first, then syncs the boxes, then rebuilds the location's passage
        /// data.
        /// </summary>
        public void UpdatePropertyHandler(PropertyHandler propertyHandler)
        {
            PropertyHandler = propertyHandler;
            UpdateAllPropertyBox(propertyHandler);
            UpdateLocation(propertyHandler);
        }

        private void UpdateAllPropertyBox(PropertyHandler propertyHandler)
        {
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                entityBox.PropertyHandler = propertyHandler;
                // A box's property is found by matching UUIDs, and it is synced only if it is a
                // PropertyBox; boxes with no match just keep the handler reference.
                if (propertyHandler.GetAllProperty().Find(p => p.UUID == entityBox.UUID) is PropertyBox property)
                {
                    property.PropertyHandler = propertyHandler;
                    property.Sync(entityBox, false);
                }
            }
        }

        private void UpdateLocation(PropertyHandler propertyHandler)
        {
            // Runs only when the handler's main property is a PropertyLocation. Its PassageDatas
            // list is cleared and rebuilt, so a passage missing from it afterwards is one with no
            // entity or one that is hidden.
            if (propertyHandler.MainProperty is PropertyLocation propertyLocation)
            {
                propertyLocation.PropertyHandler = propertyHandler;
                propertyLocation.PassageDatas.Clear();

                foreach (GameEntityPassage entityPassage in Passages)
                {
                    entityPassage.UpdatePropertyLocation(propertyLocation);
                    if (entityPassage.GameEntity != null && entityPassage.IsVisible)
                    {
                        propertyLocation.AddPassageData(propertyLocation.LocationStringId, entityPassage.PassageNumber);
                    }
                }
            }
        }

        private void InitPassagesFromXml(DynamicLocationXml locationXml)
        {
            if (locationXml.Location != null)
            {
                foreach (GameEntityPassage entityPassage in Passages)
                {
                    // A passage is active when its number appears in the XML's PassagesNumber. For
                    // example, with numbers 1 and 3 listed, passage "2" gets index -1 and is
                    // treated as inactive.
                    int i = locationXml.Location.PassagesNumber.FindIndex(p => p == entityPassage.PassageNumber);
                    bool isActive = i != -1;

                    // In debug mode a passage is switched on or off but stays editable; otherwise
                    // its visibility is set directly.
                    if (Settings.DisplayMissionDebug)
                    {
                        entityPassage.SetPassageActive(isActive);
                    }
                    else
                    {
                        entityPassage.SetVisibleSynched(isActive, true);
                    }

                    if (isActive)
                    {
                        if (_passagesActive.ContainsKey(entityPassage.PassageNumber))
                        {
                            _passagesActive[entityPassage.PassageNumber] = true;
                        }
                        entityPassage.Active = true;
                        // An active passage is loaded with a new XML built from its current global
                        // frame and number, so its placement comes from the scene and not from
                        // saved data.
                        entityPassage.InitializeFromDynamicGameEntityXml(new DynamicPassageXml(entityPassage.GameEntity.GetGlobalFrame(), entityPassage.PassageNumber, false));
                        continue;
                    }

                    // Outside debug mode an inactive passage is cleared from the current mission;
                    // in debug mode it stays so it can be switched on again.
                    if (!Settings.DisplayMissionDebug)
                    {
                        entityPassage.ClearEntityPassage(Mission.Current);
                    }
                }
            }
        }

        /// <summary>
        /// The main box takes the first box XML marked Instantiate. Other box XMLs are not applied
        /// here.
        /// </summary>
        private void InitGameEntityBoxFromXml(DynamicLocationXml locationXml)
        {
            GameEntityBox entityBox = EntityBoxes.Find(b => b.IsInstantiateByLocation);
            if (entityBox != null)
            {
                var boxXML = locationXml.DynamicBoxXmls.Find(b => b.Instantiate);
                if (boxXML != null)
                {
                    entityBox.InitializeFromDynamicGameEntityXml(boxXML);
                }
            }
        }
        #endregion

        #region CHECK
        /// <summary>
        /// Examples: "lic" and "lic_town_house_" fail, while "lic_town_house_1" passes.
        /// </summary>
        private bool IsValidStringId()
        {
            return !string.IsNullOrEmpty(LocationStringId) &&
                   LocationStringId != "lic" &&
                   LocationStringId != LOCATION_PREFIX_HOUSE_TOWN &&
                   LocationStringId != LOCATION_PREFIX_HOUSE_VILLAGE;
        }

        /// <summary>
        /// An Area needs no scene; every other type needs a scene name.
        /// </summary>
        private bool IsValidSceneName()
        {
            return LocationType == Property.EnumLocationType.Area || !string.IsNullOrEmpty(LocationSceneName);
        }

        /// <summary>
        /// A location marked for removal still passes the Active-or-_remove test; one that is
        /// neither active nor marked fails.
        /// </summary>
        public override bool IsValid()
        {
            return base.IsValid() && 
                   (Active || _remove) && 
                   IsValidStringId() && 
                   IsValidSceneName() &&
                   Passages.All(p => p.IsValid()) && 
                   EntityBoxes.All(b => b.IsValid());
        }
        #endregion

        #region ACTIONS
        public void UpdateVolumeBoxColor()
        {
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                // Yellow for a valid location that is not marked for removal, and green in every
                // other case, including invalid ones.
                entityBox.SetVolumeBoxColor(GlobalHelper.GetColorByEnum(IsValid() && !_remove ? GlobalHelper.EnumColor.Yellow : GlobalHelper.EnumColor.Green, 0.25f));
            }
        }

        public void ToggleAllVolumeBoxVisibility()
        {
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                entityBox.ToggleVolumeBoxVisibility();
            }
        }

        public void UpsertGameEntityBox(GameEntityBox entityBox)
        {
            int index = EntityBoxes.FindIndex(b => b.UUID == entityBox.UUID);
            if (index == -1)
            {
                EntityBoxes.Add(entityBox);
                return;
            }
            EntityBoxes[index] = entityBox;
        }

        /// <summary>
        /// Returns false when no box has the same UUID. On a match, the PropertyBox of the
        /// argument, not of the stored entry, is also removed from the current settlement's housing
        /// when both exist.
        /// </summary>
        public bool RemoveGameEntityBox(GameEntityBox entityBox)
        {
            int index = EntityBoxes.FindIndex(b => b.UUID == entityBox.UUID);
            if (index != -1)
            {
                EntityBoxes.RemoveAt(index);

                if (entityBox.PropertyBox != null && HousingBehavior.Instance.CurrentSettlementHousing != null)
                {
                    HousingBehavior.Instance.CurrentSettlementHousing.RemoveProperty(entityBox.PropertyBox);
                }

                return true;
            }
            return false;
        }
        #endregion

        #region BUILD MENU BUTTON
        public override BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            // Outside debug mode the menu data is returned with no location buttons added.
            if (Settings.DisplayMissionDebug)
            {
                buildMenuData.MenuButtonVMs.AddRange(GetBuildMenuButtonList(buildMenuData.OnBtnClicked));
            }
            return buildMenuData;
        }

        /// <summary>
        /// Scene-placed locations lose the base Move, Transform, Duplicate and Remove buttons. The
        /// banner-move and area-transform buttons are added after that removal, so they still
        /// appear whenever a main box exists.
        /// </summary>
        public override List<BuildMenuButtonVM> GetBuildMenuButtonList(Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked)
        {
            List<BuildMenuButtonVM> buildMenuButtonVMs = base.GetBuildMenuButtonList(onBtnClicked);
            buildMenuButtonVMs.AddRange(GetEditCustomValueBuildMenuButtonList(onBtnClicked));

            if (IsInstantiateByScene)
            {
                RemoveMenuButton(buildMenuButtonVMs);
            }

            TextObject tooltip = new TextObject("{=QWCL4q6l}Move Banner");
            if (MainEntityBox != null)
            {
                BuildMenuButtonVM moveButton = new BuildMenuButtonVM(
                    tooltip.ToString(),
                    new BuildMenuButtonVM.BuildMenuButtonActionData(
                        BuildAction.Move,
                        "gonfalon_banner",
                        string.Empty),
                    onBtnClicked);
                buildMenuButtonVMs.Add(moveButton);

                // Since user data option will be removed, and the block can be already activated. we need to force move the location volume box.
                tooltip = new TextObject("{=}{ACTION} {ENTITY_NAME}");
                tooltip.SetTextVariable("ACTION", GameTexts.FindText("w_transform"));
                tooltip.SetTextVariable("ENTITY_NAME", "Area");
                BuildMenuButtonVM forceMoveChildrenButton = new BuildMenuButtonVM(
                    tooltip.ToString(),
                    new BuildMenuButtonVM.BuildMenuButtonActionData(
                        BuildAction.OpenTransformMenu,
                        "volume_box",
                        string.Empty),
                    onBtnClicked);
                forceMoveChildrenButton.SetSprite("SPGeneral\\SPScoreboard\\bottom_expand_button");
                buildMenuButtonVMs.Add(forceMoveChildrenButton);
            }

            // Adding extra volume boxes is offered only for a valid House or Tavern.
            if (IsValid() && (LocationType == Property.EnumLocationType.House || LocationType == Property.EnumLocationType.Tavern))
            {
                tooltip = GameTexts.FindText("w_add_volume_box");
                BuildMenuButtonVM addButton = new BuildMenuButtonVM(
                    tooltip.ToString(),
                    new BuildMenuButtonVM.BuildMenuButtonActionData(
                        BuildAction.AddToLocation,
                        "volume_box_lic",
                        string.Empty),
                    onBtnClicked);
                addButton.SetSprite("General\\Mission\\agent_lock");
                buildMenuButtonVMs.Add(addButton);
            }

            return buildMenuButtonVMs;
        }

        private void RemoveMenuButton(List<BuildMenuButtonVM> buildMenuButtonVMs)
        {
            List<BuildAction> toRemoveBuildActions = new List<BuildAction>()
            {
                BuildAction.Move,
                BuildAction.OpenTransformMenu,
                BuildAction.Duplicate,
                BuildAction.Remove
            };
            // Walking backward keeps RemoveAt from shifting unvisited items and skipping one.
            for (int i = buildMenuButtonVMs.Count - 1; i >= 0; i--)
            {
                BuildMenuButtonVM buildMenuButtonVM = buildMenuButtonVMs[i];
                if (toRemoveBuildActions.Contains(buildMenuButtonVM.ButtonActionData.BuildAction))
                {
                    buildMenuButtonVMs.RemoveAt(i);
                }
            }
        }
        #endregion

        #region EDIT DATA ITEM
        /// <summary>
        /// Outside debug mode an empty list is returned. Areas show box and animal type, and other
        /// types show type, ID (checked by CheckLocationIdValue) and scene. Passage toggles are
        /// added last.
        /// </summary>
        public override MBBindingList<EditDataItemVM> GetEditDataItem()
        {
            MBBindingList<EditDataItemVM> editDataItemVMs = new MBBindingList<EditDataItemVM>();
            if (Settings.DisplayMissionDebug)
            {
                editDataItemVMs = base.GetEditDataItem();
                editDataItemVMs.Add(new EditDataItemBooleanVM("Active", "Active", Active));
                if (LocationType == Property.EnumLocationType.Area)
                {
                    if (MainEntityBox != null)
                    {
                        editDataItemVMs.Add(new EditDataItemSelectVM("Box Type", "_mainEntityBoxType", GlobalHelper.GetEnumValuesToStrings<GameEntityBox.EnumBoxType>(), (int)MainEntityBox.BoxType));
                        editDataItemVMs.Add(new EditDataItemSelectVM("Animal Type", "_mainEntityBoxAnimalType", GlobalHelper.GetEnumValuesToStrings<AnimalSaveable.EnumAnimalType>(), (int)MainEntityBox.AnimalType));
                    }
                }
                else
                {
                    // This index is cast straight back to the enum in SetSelectData, so the two
                    // match only while the enum's values run 0, 1, 2 and so on in declaration
                    // order.
                    List<string> locationTypes = System.Enum.GetNames(typeof(Property.EnumLocationType)).ToList();
                    int index = locationTypes.FindIndex(l => l == LocationType.ToString());
                    editDataItemVMs.Add(new EditDataItemSelectVM("Location Type*", "LocationType", locationTypes, index));
                    editDataItemVMs.Add(new EditDataItemInputVM("LocationID* (must contain 'lic')", "LocationStringId", LocationStringId, CheckLocationIdValue));
                    List<string> sceneNames = HousingBehavior.Instance.DynamicSceneHandler.GetAllLocationSceneName();
                    // A scene name not in the list gives index -1.
                    index = sceneNames.FindIndex(i => i == LocationSceneName);
                    editDataItemVMs.Add(new EditDataItemSelectVM("Location Scene*", "LocationSceneName", sceneNames, index));
                }
                editDataItemVMs.Add(new EditDataItemBooleanVM("IsSaleByLord", "_isSaleByLord", _isSaleByLord));

                AddPassagesBooleanVMs(editDataItemVMs);
            }
            return editDataItemVMs;
        }

        /// <summary>
        /// The label format "Passage_" + number is parsed back in SetBooleanData. For example,
        /// "Passage_3" splits into the key "3", so passage numbers must not contain '_'.
        /// </summary>
        private void AddPassagesBooleanVMs(MBBindingList<EditDataItemVM> editDataItemVMs)
        {
            foreach (GameEntityPassage passage in Passages)
            {
                if (_passagesActive.ContainsKey(passage.PassageNumber))
                {
                    bool isActive = _passagesActive[passage.PassageNumber];
                    editDataItemVMs.Add(new EditDataItemBooleanVM("Passage_" + passage.PassageNumber, "_passagesActive", isActive));
                }
            }
        }

        /// <summary>
        /// An empty return string means the ID is accepted. Any other string is the message shown
        /// to the user.
        /// </summary>
        private string CheckLocationIdValue(string locationId)
        {
            string message = string.Empty;

            if (locationId == LOCATION_PREFIX_HOUSE_TOWN)
            {
                return "/!\\ Number needed. E.g: lic_town_house_1";
            }
            if (locationId == LOCATION_PREFIX_HOUSE_VILLAGE)
            {
                return "/!\\ Number needed. E.g: lic_village_house_1";
            }
            
            if (HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                foreach (PropertyHandler propertyHandler in HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers)
                {
                    // An ID already used by another property in this settlement is refused; the
                    // property this location itself is linked to does not count.
                    if (propertyHandler != PropertyHandler && propertyHandler.MainProperty.LocationStringId == locationId)
                    {
                        return "/!\\ Already has a property with this ID";
                    }
                }
            }
            return message;
        }

        public override void SetInputData(EditDataItemInputVM input, System.Reflection.FieldInfo fieldInfo)
        {
            base.SetInputData(input, fieldInfo);
            // After the base class writes the new ID, it is copied to passages not found under the
            // entity and to every box's HousingLinked.
            if (input.FieldName == "LocationStringId")
            {
                foreach (GameEntityPassage passage in Passages.FindAll(p => !p.IsInstantiateByLocation))
                {
                    passage.LocationStringId = LocationStringId;
                }
                foreach (GameEntityBox entityBox in EntityBoxes)
                {
                    entityBox.HousingLinked = LocationStringId;
                }
            }
        }

        public override void SetSelectData(EditDataItemSelectVM select, System.Reflection.FieldInfo fieldInfo)
        {
            if (select.FieldName == "LocationType")
            {
                // The selected row index becomes the enum value. For example, the third row gives
                // the enum value 2.
                LocationType = (Property.EnumLocationType)select.Selector.ItemList.FindIndex(i => i.IsSelected);
                // Areas have no scene, so the scene name is cleared.
                if (LocationType == Property.EnumLocationType.Area)
                {
                    LocationSceneName = string.Empty;
                }

                // Changing the type resets the main box to the matching box type and clears its
                // animal.
                if (MainEntityBox != null)
                {
                    MainEntityBox.BoxType = GetBoxTypeByLocationType();
                    MainEntityBox.AnimalType = AnimalSaveable.EnumAnimalType.Invalid;
                }
            }
            else if (select.FieldName == "_mainEntityBoxType")
            {
                if (MainEntityBox != null)
                {
                    // Force MissionLocationStringId if we try to put an animal husbandry box in a house.
                    // We want to set the location string ID to the default scene location ID. (ex: "lords_room_a_1_enter")
                    LocationStringId = MissionLocationStringId;

                    GameEntityBox.EnumBoxType boxType = (GameEntityBox.EnumBoxType)select.Selector.ItemList.FindIndex(i => i.IsSelected);
                    _mainEntityBoxType = boxType; // For Presentation
                    MainEntityBox.BoxType = boxType;
                    
                    // Any non-animal box type clears the animal.
                    if (boxType != GameEntityBox.EnumBoxType.AnimalHusbandry)
                    {
                        MainEntityBox.AnimalType = AnimalSaveable.EnumAnimalType.Invalid;
                    }
                }
            }
            else if (select.FieldName == "_mainEntityBoxAnimalType")
            {
                if (MainEntityBox != null)
                {
                    AnimalSaveable.EnumAnimalType animalType = (AnimalSaveable.EnumAnimalType)select.Selector.ItemList.FindIndex(i => i.IsSelected);
                    _mainEntityBoxAnimalType = animalType; // For Presentation
                    MainEntityBox.AnimalType = animalType;

                    // Picking an animal forces the box type. For example, choosing any animal
                    // other than Invalid sets AnimalHusbandry even if Field was selected.
                    if (animalType != AnimalSaveable.EnumAnimalType.Invalid)
                    {
                        MainEntityBox.BoxType = GameEntityBox.EnumBoxType.AnimalHusbandry;
                    }
                }
            }
            else
            {
                // Every other select field is written by reflection.
                fieldInfo.SetValue(this, select.Value);
            }
        }

        public override void SetBooleanData(EditDataItemBooleanVM boolean, System.Reflection.FieldInfo fieldInfo)
        {
            if (boolean.FieldName == "_passagesActive")
            {
                // Restores the dictionary key from the label built in AddPassagesBooleanVMs.
                string passageNumber = boolean.Label.Split('_')[1];
                _passagesActive[passageNumber] = boolean.ValueAsBoolean;
            }
            else
            {
                base.SetBooleanData(boolean, fieldInfo);
                if (boolean.FieldName == "Active")
                {
                    _remove = false;
                    UpdateVolumeBoxColor();
                    // Turning Active on assigns any missing UUIDs and keeps the removal mark
                    // cleared; turning it off marks the location for removal.
                    if (boolean.ValueAsBoolean)
                    {
                        UpdateGuid();
                        return;
                    }
                    _remove = true;
                }
            }
        }

        /// <summary>
        /// Passage toggles are only stored in _passagesActive while fields are edited. Here they
        /// are applied to the passages once every field is set.
        /// </summary>
        public override void AfterAllEditData()
        {
            base.AfterAllEditData();
            foreach (GameEntityPassage passage in Passages)
            {
                if (_passagesActive.ContainsKey(passage.PassageNumber))
                {
                    passage.SetPassageActive(_passagesActive[passage.PassageNumber]);
                }
            }
        }
        #endregion

        #region INSTANTIATE
        /// <summary>
        /// The new box gets this location's handler, a new UUID and the location ID. It is not
        /// added to EntityBoxes here; UpsertGameEntityBox does that.
        /// </summary>
        public GameEntity InstantiateGameEntity(Scene scene, string prefabName)
        {
            GameEntity entity = GameEntity.Instantiate(scene, prefabName, true);
            if (entity != null && entity.HasScriptOfType<GameEntityBox>())
            {
                GameEntityBox entityBox = entity.GetFirstScriptOfType<GameEntityBox>();
                entityBox.PropertyHandler = PropertyHandler;
                entityBox.UUID = GlobalHelper.GetNewGuid();
                entityBox.HousingLinked = LocationStringId;
            }
            return entity;
        }
        #endregion

        #region CLEAR
        /// <summary>
        /// Clears every box, then every passage.
        /// </summary>
        public void ClearEntityLocation(Mission mission)
        {
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                entityBox.ClearEntityBox();
            }
            foreach (GameEntityPassage passage in Passages)
            {
                passage.ClearEntityPassage(mission);
            }
        }
        #endregion

        #region GET XML
        /// <summary>
        /// Only the entity data is written here. The Location section exists only when a scene name
        /// is set, so an Area (scene name cleared) saves without one and reloads through the
        /// null-Location branch.
        /// </summary>
        public DynamicLocationXml GetNewGameEntityLocationXml(Location location, bool isUserData = false)
        {
            DynamicLocationXml locationXml = new DynamicLocationXml(isUserData)
            {
                // NOT ALTERABLE
                UUID = UUID,
                Name = LocationStringId,
                Prefab = Prefab,
                Transform = Transform.GetTransformByGameEntity(GameEntity),
                IsSaleByLord = _isSaleByLord,
                IsInstantiateByScene = IsInstantiateByScene
            };

            if (!string.IsNullOrEmpty(LocationSceneName))
            {
                locationXml.Location = new LocationXml()
                {
                    StringId = LocationStringId,
                    SceneName = LocationSceneName,
                    Type = (int)LocationType,
                    PassagesActive = string.Join(",", _passagesActive.ToList().FindAll(kvp => kvp.Value == true).ConvertAll(kvp => kvp.Key))
                };
                // Passages that are in the dictionary are saved only through PassagesActive.
                // Passages not in it are written as their own passage XML.
                foreach (GameEntityPassage entityPassage in Passages)
                {
                    if (!_passagesActive.ContainsKey(entityPassage.PassageNumber))
                    {
                        locationXml.Location.DynamicPassageXmls.Add(entityPassage.GetNewDynamicPassageXml(false));
                    }
                }
            }

            // Every box is written, whether or not a Location section exists.
            foreach (GameEntityBox entityBox in EntityBoxes)
            {
                DynamicBoxXml boxXml = entityBox.GetNewDynamicGameEntityBoxXml(location, isUserData);
                locationXml.DynamicBoxXmls.Add(boxXml);
            }

            return locationXml;
        }
        #endregion

        #region BOX TYPE
        /// <summary>
        /// Tavern, Mine and House map to their own box type; every other type, Area included, gives
        /// Field.
        /// </summary>
        private GameEntityBox.EnumBoxType GetBoxTypeByLocationType()
        {
            switch (LocationType)
            {
                case Property.EnumLocationType.Tavern:
                    return GameEntityBox.EnumBoxType.Tavern;
                case Property.EnumLocationType.Mine:
                    return GameEntityBox.EnumBoxType.Mine;
                case Property.EnumLocationType.House:
                    return GameEntityBox.EnumBoxType.House;
            }
            return GameEntityBox.EnumBoxType.Field;
        }
        #endregion
    }
}
