/*
 * Turns a build prefab item into a placed, movable scene entity and supplies the build-menu
 * actions for it. InstantiateByBuildPrefab spawns the prefab, finds the GameEntityMoveable script
 * on it and hands off to InitializeFromBuildPrefabItem, which may assign a new UUID, copies the
 * prefab id, debug flag and display name, and attaches the property. GetBuildMenuData sets the
 * menu title and appends buttons from the overridable GetBuildMenuButtonList. The debug-only tag
 * editor opens a text inquiry whose callbacks read the stored _inquiryEditData, so EditTags must
 * run before either callback fires. GetNewDynamicGameEntityXml takes a snapshot of any dynamic
 * entity as an XML record.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityMoveable : DynamicGameEntity
    {
        /// <summary>
        /// Holds the request from the latest EditTags call, and each new edit overwrites it. The
        /// inquiry callbacks read it later to run AfterInquiryEdit.
        /// </summary>
        private GameEntityEditable.InquiryEditData _inquiryEditData;

        public GameEntityMoveable() { }

        /// <summary>
        /// Instantiate a new prefab of the game entity
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="buildPrefabItem"></param>
        /// <returns></returns>
        public static GameEntityMoveable InstantiateByBuildPrefab(Scene scene, SelectItem buildPrefabItem, bool addNewUUID)
        {
            // The prefab is looked up by the item's StringId. If no entity comes back, or it lacks
            // this script, the error path below reports it and null is returned.
            GameEntity gameEntity = GameEntity.Instantiate(scene, buildPrefabItem.StringId, true);
            GameEntityMoveable gameEntityMoveable = gameEntity?.GetFirstScriptOfType<GameEntityMoveable>();
            if (gameEntityMoveable != null)
            {
                gameEntityMoveable.InitializeFromBuildPrefabItem(buildPrefabItem, addNewUUID: addNewUUID);
                return gameEntityMoveable;
            }

            // The error text names the prefab id, or the word GameEntity when no id is available.
            string message = buildPrefabItem?.StringId ?? "GameEntity";
            TextHelper.DisplayMessage($"Error: {message} prefab must have DynamicGameEntity script attached to it", false);

            return null;
        }

        /// <summary>
        /// Initialize prefab from build (need to add UUID & Set Property)
        /// </summary>
        public virtual void InitializeFromBuildPrefabItem(SelectItem buildPrefabItem, DynamicGameEntitySaveable entitySaveable = null, bool addNewUUID = false)
        {
            // Without addNewUUID the existing UUID is left as it is.
            if (addNewUUID)
            {
                SetUUID(GlobalHelper.GetNewGuid());
            }
            SetFromBuildPrefabItem(buildPrefabItem);
            // Property is overwritten even when entitySaveable is null, so a build with no saved
            // data leaves the entity without a property.
            Property = entitySaveable?.Property;

            // Target setup runs only when the entity has targets and a saved property exists. That
            // property then receives this entity through OnTargetPrefabInitialize.
            if (HasTargets)
            {
                entitySaveable?.Property?.OnTargetPrefabInitialize(this);
            }
        }

        private void SetFromBuildPrefabItem(SelectItem buildPrefabItem)
        {
            BuildPrefabItem = buildPrefabItem;
            Prefab = buildPrefabItem.StringId;
            IsDebug = buildPrefabItem.IsDebug;
            // When the item has no item object, the name falls back to a TextObject of the prefab
            // id, so the raw StringId is shown.
            NameText = BuildPrefabItem.ItemObject?.Name ?? new TextObject(Prefab);
        }

        public GameEntity GetFirstEntityWithCollider()
        {
            // Returns the root entity if it has a physics body, otherwise whatever the helper
            // finds among the children. Returns null when there is no current entity.
            GameEntity gameEntity = GetCurrentGameEntity();
            if (gameEntity == null)
            {
                return null;
            }

            if (gameEntity.HasPhysicsBody())
            {
                return gameEntity;
            }

            return GlobalHelper.GetFirstEntityWithPhysicsBody(gameEntity.GetChildren());
        }

        public virtual List<BuildMenuButtonVM> GetBuildMenuButtonList(Action<BuildMenuButtonActionData, bool> onBtnClicked)
        {
            // One TextObject is reused for every button. ENTITY_NAME is set once, and only ACTION
            // is swapped, so each label must be rendered with ToString before ACTION changes
            // again.
            TextObject buildMenuText = new TextObject("{=}{ACTION} {ENTITY_NAME}");
            buildMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_move"));
            buildMenuText.SetTextVariable("ENTITY_NAME", NameText);
            BuildMenuButtonVM repositionBtn = new BuildMenuButtonVM(buildMenuText.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.Move), onBtnClicked);
            repositionBtn.SetSprite("General\\Icons\\replace_icon");

            buildMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_transform"));
            BuildMenuButtonVM openTransformMenu = new BuildMenuButtonVM(buildMenuText.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.OpenTransformMenu), onBtnClicked);
            openTransformMenu.SetSprite("SPGeneral\\SPScoreboard\\bottom_expand_button");

            buildMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_duplicate"));
            BuildMenuButtonVM duplicateBtn = new BuildMenuButtonVM(buildMenuText.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.Duplicate), onBtnClicked);
            duplicateBtn.SetSprite("SPGeneral\\GameMenu\\submenu_icon");

            buildMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_remove"));
            BuildMenuButtonVM removeBtn = new BuildMenuButtonVM(buildMenuText.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.Remove), onBtnClicked);
            removeBtn.SetSprite("General\\MenuElements\\Cross");

            buildMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_highlight"));
            BuildMenuButtonVM focusBtn = new BuildMenuButtonVM(buildMenuText.ToString(), new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.Focus), onBtnClicked);
            // The focus icon reflects IsContourEnable at build time, so the list must be rebuilt
            // to show a toggled contour.
            focusBtn.SetSprite(GlobalHelper.GetVisibilityIcon(IsContourEnable));
            
            // Subclasses call this and append to the returned list. The order here is the order in
            // which the buttons are listed.
            return new List<BuildMenuButtonVM> { repositionBtn, openTransformMenu, duplicateBtn, removeBtn, focusBtn };
        }
        public override BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            // Fills the caller's BuildMenuData in place and returns the same object. Buttons are
            // appended to whatever MenuButtonVMs already holds.
            buildMenuData.Title = GetName();
            buildMenuData.MenuButtonVMs.AddRange(GetBuildMenuButtonList(buildMenuData.OnBtnClicked));

            // Tag editing is offered only when mission debug display is on and the entity is
            // flagged as debug.
            if (Settings.DisplayMissionDebug && IsDebug)
            {
                buildMenuData.MenuButtonVMs.Add(new BuildMenuButtonVM("Edit Tags", new BuildMenuButtonActionData(Missions.BuildMisssion.BuildAction.EditTags), buildMenuData.OnBtnClicked));
            }

            return buildMenuData;
        }

        public void EditTags(BuildMenuButtonVM.BuildMenuButtonActionData actionData, Action afterInquiryEdit)
        {
            // The current Tags seed the inquiry, so the user edits the existing value.
            GameEntityEditable.InquiryEditData inquiryEditData = new GameEntityEditable.InquiryEditData
            {
                MenuButtonActionData = actionData,
                Title = "Edit Tags",
                Value = Tags,
                AfterInquiryEdit = afterInquiryEdit
            };
            OpenEditTagsInquiry(inquiryEditData);
        }

        private void OpenEditTagsInquiry(GameEntityEditable.InquiryEditData inquiryEditData)
        {
            // Stored before the inquiry opens because both callbacks read it.
            _inquiryEditData = inquiryEditData;
            // Done passes the typed text to OnInquiryEditTagsDone, and Cancel goes straight to
            // OnInquiryEditTagsClose. The last argument carries the current value into the
            // inquiry.
            InformationManager.ShowTextInquiry(new TextInquiryData(
                inquiryEditData.Title,
                string.Empty, true,
                true,
                GameTexts.FindText("str_done").ToString(),
                GameTexts.FindText("str_cancel").ToString(),
                new Action<string>(OnInquiryEditTagsDone),
                new Action(OnInquiryEditTagsClose),
                false,
                null,
                string.Empty,
                inquiryEditData.Value), true);
        }

        private void OnInquiryEditTagsDone(string result)
        {
            // The typed text replaces Tags as entered, including an empty string, before the
            // shared close handler runs.
            Tags = result;
            OnInquiryEditTagsClose();
        }

        private void OnInquiryEditTagsClose()
        {
            // Runs the caller's continuation on both Done and Cancel. It depends on
            // OpenEditTagsInquiry having set _inquiryEditData first.
            _inquiryEditData.AfterInquiryEdit.Invoke();
        }

        public static DynamicGameEntityXml GetNewDynamicGameEntityXml(DynamicGameEntity dynamicGameEntity, int index = 0, bool isUserData = false)
        {
            // Records the UUID, prefab, current transform, group index (default 0) and tags.
            // isUserData goes to the XML constructor.
            return new DynamicGameEntityXml(isUserData)
            {
                UUID = dynamicGameEntity.UUID,
                Prefab = dynamicGameEntity.Prefab,
                Transform = Transform.GetTransformByGameEntity(dynamicGameEntity.GameEntity),
                IndexGroup = index,
                Tag = new Tag
                {
                    Names = dynamicGameEntity.Tags
                }
            };
        }
    }
}
