/*
 * Represents a passage point that sends the player to another location and can show a property
 * banner. OnInit finds the banner, the child named passage and the PassageUsePoint under it,
 * blanks the use prompt and, with debug display on, adds marker meshes. Loading from
 * DynamicPassageXml activates the passage and restores its number and banner. SetLocationData then
 * fills in the target location id and scene and tags the use point. Debug users edit location,
 * number, scene and banner through the edit panel, IsValid checks those fields, and Duplicate
 * copies them to a new passage with the next number.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using SandBox.Objects;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityPassage : GameEntityEditable
    {
        public const string PREFAB_NAME = "passage_location_lic";
        public const string PREFAB_DEBUG_NAME = "passage_location_debug_lic";

        private const string PASSAGE_NAME = "passage";
        private const string PASSAGE_POINT_NAME = "passage_use_point";

        /// <summary>
        /// LocationStringId starts as this bare prefix, which IsValidStringId rejects. A passage
        /// therefore counts as unlocated until a real id is set.
        /// </summary>
        public const string LOCATION_PREFIX = "lic";
        public bool Active;
        /// <summary>
        /// When set, IsValid only checks that PassageNumber parses as an integer and skips the
        /// location checks.
        /// </summary>
        public bool IsInstantiateByLocation;
        public PropertyHandler PropertyHandler;
        public string LocationStringId = LOCATION_PREFIX;
        public string LocationSceneName = string.Empty;
        /// <summary>
        /// Kept as text so it can be edited as a string. It must parse as an int to be valid, and
        /// it becomes part of the spawn tag.
        /// </summary>
        public string PassageNumber = string.Empty;

        private GameEntity _passage;
        private PassageUsePoint _passageUsePoint;
        private PropertyBanner _banner;
        private bool _isBannerEnable;

        public GameEntityPassage() { }

        protected override void OnInit()
        {
            IsDebug = true;
            // The banner wrapper is built from the direct children. From here on _banner is
            // non-null, even when no banner is visible.
            _banner = new PropertyBanner(GameEntity.GetChildren());
            _passage = GlobalHelper.GetFirstChildByName(PASSAGE_NAME, GameEntity.GetChildren());
            if (_passage != null)
            {
                // The use point is searched only among the passage child's own children. If either
                // is missing, use-point setup and the arrow marker are skipped.
                _passageUsePoint = GlobalHelper.GetFirstChildByName(PASSAGE_POINT_NAME, _passage.GetChildren())?.GetFirstScriptOfType<PassageUsePoint>();
                if (_passageUsePoint != null)
                {
                    // The prompt stays empty until InitPassageUsePoint gives the passage a name.
                    _passageUsePoint.ActionMessage = TextObject.Empty;
                }
            }
            UpdateMetaMesh();
        }

        /// <summary>
        /// Display Point to teleport to another location
        /// </summary>
        public void UpdateMetaMesh()
        {
            // Marker meshes are only ever added here. Nothing removes them when debug display is
            // off.
            if (Settings.DisplayMissionDebug)
            {
                MetaMesh multiMesh;
                multiMesh = MetaMesh.GetMultiMesh("barrier");
                if (multiMesh != null)
                {
                    _passage?.AddMultiMesh(multiMesh, true);
                }

                multiMesh = MetaMesh.GetMultiMesh("arrow_new_icon");
                if (multiMesh != null)
                {
                    _passageUsePoint?.GameEntity.AddMultiMesh(multiMesh, true);
                }
            }
        }

        public override void InitializeFromDynamicGameEntityXml(DynamicGameEntityXml entityXml)
        {
            base.InitializeFromDynamicGameEntityXml(entityXml);
            if (entityXml is DynamicPassageXml dynamicPassageXml)
            {
                // Only passage XML marks the passage active and restores its number. Other XML
                // leaves these fields unchanged.
                Active = true;
                PassageNumber = dynamicPassageXml.Number;

                if (_banner != null)
                {
                    // The banner stays on if it is already visible, or turns on when the XML
                    // carries a non-empty banner transform. It is never switched off here.
                    _isBannerEnable = _banner.IsVisible || !dynamicPassageXml.BannerTransform.IsEmpty();
                    _banner?.SetBannerEnable(_isBannerEnable);
                    if (!dynamicPassageXml.BannerTransform.IsEmpty())
                    {
                        _banner?.SetGlobalFrame(dynamicPassageXml.BannerTransform.GetMatrixFrame());
                    }
                }
            }
        }

        public void SetLocationData(DynamicLocationXml dynamicLocationXml, string passageName)
        {
            // With no Location in the XML, the id, scene and use point are all left unchanged.
            if (dynamicLocationXml.Location != null)
            {
                LocationStringId = dynamicLocationXml.Location.StringId;
                LocationSceneName = dynamicLocationXml.Location.SceneName;
                InitPassageUsePoint(passageName);
            }
        }

        private void InitPassageUsePoint(string passageName)
        {
            if (_passageUsePoint != null)
            {
                // Debug display shows the number instead of the given name, e.g. number "3" shows
                // "Passage Number 3".
                _passageUsePoint.ActionMessage = new TextObject(Settings.DisplayMissionDebug ? $"Passage Number {PassageNumber}" : passageName);
                _passageUsePoint.ToLocationId = LocationStringId;
                // The use point gets two tags: the bare location id and a spawn tag that also
                // contains PassageNumber. The number must therefore be loaded before this runs.
                _passageUsePoint.GameEntity?.AddTag(LocationStringId);
                _passageUsePoint.GameEntity?.AddTag(GetTag(LocationStringId));
            }
        }

        private string GetTag(string toLocationId)
        {
            // For example, location "lic_house" with number "2" gives "spawn_player_lic_house_2".
            return $"spawn_player_{toLocationId}_{PassageNumber}";
        }

        public override string GetName()
        {
            // Outside debug display the passage has an empty name.
            return Settings.DisplayMissionDebug ? base.GetName() : string.Empty;
        }

        public void SetPassageActive(bool passageActive)
        {
            Active = passageActive;
            this.SetVisibleSynched(passageActive);
        }

        public void SetBannerEnable(bool enable)
        {
            _banner?.SetBannerEnable(enable);
        }

        public void UpdatePropertyLocation(PropertyLocation propertyLocation)
        {
            _banner?.UpdateState(propertyLocation);
        }

        private bool IsValidStringId()
        {
            // A valid id is non-empty, is not just "lic", and either contains "lic" anywhere or
            // equals "tavern". For example, "lic_home" passes, while "lic" and "castle" fail.
            return !string.IsNullOrEmpty(LocationStringId) &&
                LocationStringId != LOCATION_PREFIX &&
                (LocationStringId.Contains(LOCATION_PREFIX) || LocationStringId == "tavern");
        }

        public override bool IsValid()
        {
            // The number must parse as an int in both modes: "5" passes, while "" and "5a" fail.
            bool isParsed = int.TryParse(PassageNumber, out int parsedInt);

            if (IsInstantiateByLocation)
            {
                return isParsed;
            }

            // Passages not created by a location also need the base checks, a valid location id
            // and a non-empty scene name.
            return base.IsValid() &&
                IsValidStringId() &&
                !string.IsNullOrEmpty(LocationSceneName) &&
                isParsed;
        }

        /// <summary>
        /// Get dynamic game entity to save
        /// </summary>
        /// <returns></returns>
        public DynamicPassageXml GetNewDynamicPassageXml(bool isUserData = false)
        {
            // Saves the current global frame, number and UUID. With no banner, a new empty
            // Transform is stored in its place.
            return new DynamicPassageXml(GameEntity.GetGlobalFrame(), PassageNumber, isUserData)
            {
                UUID = UUID,
                BannerTransform = _banner?.GetTransform() ?? new Transform()
            };
        }

        public override List<BuildMenuButtonVM> GetBuildMenuButtonList(Action<BuildMenuButtonActionData, bool> onBtnClicked)
        {
            List<BuildMenuButtonVM> buttonList = base.GetBuildMenuButtonList(onBtnClicked);
            buttonList.AddRange(GetEditCustomValueBuildMenuButtonList(onBtnClicked));

            // Move Banner is offered only while the banner is visible. Its action data pairs the
            // Move action with "gonfalon_banner".
            if (_banner != null && _banner.IsVisible)
            {
                TextObject textObject = new TextObject("{=QWCL4q6l}Move Banner");
                BuildMenuButtonVM bannerReplaceBtn = new BuildMenuButtonVM(textObject.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.Move, "gonfalon_banner"), onBtnClicked);
                buttonList.Add(bannerReplaceBtn);
            }

            return buttonList;
        }

        public override MBBindingList<EditDataItemVM> GetEditDataItem()
        {
            // Without debug display an empty list is returned, so no edit fields appear.
            MBBindingList<EditDataItemVM> dynamicPassageData = new MBBindingList<EditDataItemVM>();
            if (Settings.DisplayMissionDebug)
            {
                dynamicPassageData = base.GetEditDataItem();

                // Each item carries its field name through nameof. This ties it to the field that
                // the Set*Data overrides write through reflection.
                dynamicPassageData.Add(new EditDataItemInputVM("LocationID* (must contain 'lic')", nameof(LocationStringId), LocationStringId));
                dynamicPassageData.Add(new EditDataItemInputVM("Passage Number*", nameof(PassageNumber), PassageNumber));

                List<string> locationStringIds = HousingBehavior.Instance.DynamicSceneHandler.GetAllLocationSceneName();
                // FindIndex gives -1 when the current scene name is not in the list.
                int locationStartIndex = locationStringIds.FindIndex(i => i == LocationSceneName);

                dynamicPassageData.Add(new EditDataItemSelectVM("Location Scene*", nameof(LocationSceneName), locationStringIds, locationStartIndex));
                dynamicPassageData.Add(new EditDataItemBooleanVM("Use Banner", nameof(_isBannerEnable), _isBannerEnable));
            }

            return dynamicPassageData;
        }

        public override void SetSelectData(EditDataItemSelectVM select, FieldInfo fieldInfo)
        {
            // The selected value is written straight into the field, with no base-class handling.
            fieldInfo.SetValue(this, select.Value);
        }

        public override void SetBooleanData(EditDataItemBooleanVM boolean, FieldInfo fieldInfo)
        {
            base.SetBooleanData(boolean, fieldInfo);
            // After the base stores the flag, toggling Use Banner also shows or hides the banner
            // at once.
            if (boolean.FieldName == nameof(_isBannerEnable))
            {
                _banner?.SetBannerEnable(boolean.ValueAsBoolean);
            }
        }

        public override void Duplicate<T>(T entity)
        {
            base.Duplicate(entity);

            if (entity is GameEntityPassage gameEntityPassage)
            {
                gameEntityPassage.LocationStringId = LocationStringId;
                gameEntityPassage.LocationSceneName = LocationSceneName;

                // The copy gets the next number, e.g. "4" becomes "5", so spawn tags do not clash.
                // A non-numeric number is not copied, so the copy keeps its own.
                if (int.TryParse(PassageNumber, out int parsedInt))
                {
                    parsedInt++;
                    gameEntityPassage.PassageNumber = parsedInt.ToString();
                }
                // The copy's banner matches whether this passage's banner is visible right now.
                gameEntityPassage.SetBannerEnable(_banner != null && _banner.IsVisible);
            }
        }

        /// <summary>
        /// Clean Passage Entity (For Cutscene)
        /// </summary>
        /// <param name="mission"></param>
        public void ClearEntityPassage(Mission mission)
        {
            // The passage and its use point are removed from the mission before the entity's
            // components are cleared.
            mission?.OnMissionObjectRemoved(this, 0);
            if (_passageUsePoint != null)
            {
                mission?.OnMissionObjectRemoved(_passageUsePoint, 0);
            }

            GameEntity?.ClearEntityComponents(true, true, true);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Removal is reported to the owning property only when that property is a
            // PropertyLocation.
            if (Property is PropertyLocation propertyLocation)
            {
                propertyLocation.RemoveDynamicPassage(this);
            }
        }
    }
}
