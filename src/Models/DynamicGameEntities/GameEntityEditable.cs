/*
 * Lets a placed entity's fields be edited from the build menu, either through a text inquiry for
 * one custom value or through a batch of edit data items. Edit stores the request and opens a text
 * box prefilled from the named field. On confirm, the text is written into that field by
 * reflection before the caller's callback runs. AfterEditDataConfirm matches each edit item to a
 * field of the same name and hands it to a virtual setter chosen by item kind. It finishes with
 * AfterAllEditData, so subclasses can react once.
 */
using System.Collections.Generic;
using System.Reflection;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityEditable : GameEntityMoveable
    {
        /// <summary>
        /// Subclasses return true to get a Tags input from GetEditDataItem.
        /// </summary>
        public virtual bool HasTags => false;

        public override BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            // Outside debug display, the incoming data is returned unchanged.
            return Settings.DisplayMissionDebug ? base.GetBuildMenuData(buildMenuData) : buildMenuData;
        }

        public List<BuildMenuButtonVM> GetEditCustomValueBuildMenuButtonList(System.Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked)
        {
            var buildMenuButtonVMs = new List<BuildMenuButtonVM>();
            var text = new TextObject("{=Judbskmp}Edit");
            // The button carries empty child and property names.
            buildMenuButtonVMs.Add(new BuildMenuButtonVM(text.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildMisssion.BuildAction.OpenEditData, "", ""),
                onBtnClicked));
            return buildMenuButtonVMs;
        }

        public virtual MBBindingList<EditDataItemVM> GetEditDataItem()
        {
            if (HasTags)
            {
                return new MBBindingList<EditDataItemVM>
                {
                    new EditDataItemInputVM("Tags", "Tags", Tags, CheckTagsValues)
                };
            }

            return new MBBindingList<EditDataItemVM>();
        }

        /// <summary>
        /// Returns an error message, or an empty string when the value is accepted. Empty input
        /// passes, "a;b" passes and "a;b;" is rejected.
        /// </summary>
        private string CheckTagsValues(string tags)
        {
            if (string.IsNullOrEmpty(tags)) return string.Empty;
            if (tags.Substring(tags.Length - 1) == ";") return "Should not end with ';'";
            return string.Empty;
        }

        private string GetCustomValue(string propertyName)
        {
            // Looks the field up by name on the runtime type, public or not; an unknown name or a
            // field holding null gives an empty string.
            FieldInfo fieldInfo = GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return fieldInfo == null ? string.Empty : fieldInfo.GetValue(this)?.ToString() ?? string.Empty;
        }

        public string GetValueToEdit(BuildMisssion.BuildAction buildAction, string childToEdit, string propertyName)
        {
            // An empty child name targets the root entity. Otherwise the named sub-child must
            // exist, or an empty string is returned.
            var gameEntity = childToEdit == string.Empty ? GameEntity : GlobalHelper.GetSubChildByName(childToEdit, GameEntity.GetChildren());
            if (gameEntity == null)
            {
                return string.Empty;
            }

            // Only EditCustomValue reads a value, and it reads this component's field, not the
            // child's.
            return buildAction switch
            {
                BuildMisssion.BuildAction.EditCustomValue => GetCustomValue(propertyName),
                _ => string.Empty
            };
        }

        private void SetCustomValue(string result, string propertyName)
        {
            // The text is assigned as it is, so the field must take a string; an unknown name is
            // ignored.
            FieldInfo field = GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                field.SetValue(this, result);
            }
        }

        private void SetValueEdit(string result, BuildMisssion.BuildAction buildAction, string childToEdit, string propertyName)
        {
            var gameEntity = childToEdit == string.Empty ? GameEntity : GlobalHelper.GetSubChildByName(childToEdit, GameEntity.GetChildren());
            if (gameEntity == null)
            {
                return;
            }

            switch (buildAction)
            {
                case BuildMisssion.BuildAction.EditCustomValue:
                    SetCustomValue(result, propertyName);
                    break;
            }
        }

        /// <summary>
        /// Carries one pending edit from the moment the inquiry opens until its callbacks run.
        /// </summary>
        internal struct InquiryEditData
        {
            public BuildMenuButtonVM.BuildMenuButtonActionData MenuButtonActionData;
            public string Title;
            public string Value;
            public System.Action AfterInquiryEdit;            
        }

        /// <summary>
        /// Only one edit is pending at a time; opening another replaces it.
        /// </summary>
        private InquiryEditData _inquiryEditData;
        
        public void Edit(BuildMenuButtonVM.BuildMenuButtonActionData actionData, System.Action afterInquiryEdit)
        {
            InquiryEditData inquiryEditData = new InquiryEditData()
            {
                MenuButtonActionData = actionData,
                Title = GetInquiryTitle(actionData.BuildAction, actionData.PropertyName),
                Value = GetValueToEdit(actionData.BuildAction, actionData.ChildName, actionData.PropertyName),
                AfterInquiryEdit = afterInquiryEdit
            };
            // The inquiry opens prefilled with the current value.
            OpenEditInquiry(inquiryEditData);
        }

        private string GetInquiryTitle(BuildMisssion.BuildAction buildAction, string propertyName)
        {
            var text = new TextObject("{=bbJgIsf7}Edit {PROPERTY}");
            switch (buildAction)
            {
                case BuildMisssion.BuildAction.EditCustomValue:
                    text.SetTextVariable("PROPERTY", propertyName);
                    break;
                default:
                    text.SetTextVariable("PROPERTY", new TextObject("{=0sDp3CIg}value"));
                    break;
            }
            return text.ToString();
        }

        private void OpenEditInquiry(InquiryEditData inquiryEditData)
        {
            // Stored before the inquiry is shown because both callbacks read it.
            _inquiryEditData = inquiryEditData;
           InformationManager.ShowTextInquiry(
                new TextInquiryData(inquiryEditData.Title, string.Empty, true, true, GameTexts.FindText("str_done").ToString(),
                    GameTexts.FindText("str_cancel").ToString(), OnInquiryEditDone, OnInquiryEditClose, false, null, string.Empty, inquiryEditData.Value), true, false);
        }

        private void OnInquiryEditDone(string result)
        {
            // An empty answer leaves the field as it was but still runs the close callback.
            if (!string.IsNullOrEmpty(result))
            {
                SetValueEdit(result, _inquiryEditData.MenuButtonActionData.BuildAction, _inquiryEditData.MenuButtonActionData.ChildName, _inquiryEditData.MenuButtonActionData.PropertyName);
            }
            OnInquiryEditClose();
        }

        private void OnInquiryEditClose()
        {
            // Runs on both confirm and cancel.
            _inquiryEditData.AfterInquiryEdit.Invoke();
        }

        public virtual void AfterAllEditData()
        {
        }

        /// <summary>
        /// Virtual setters let subclasses convert the edited value before storing it; these base
        /// versions assign it as it is.
        /// </summary>
        public virtual void SetInputData(EditDataItemInputVM input, FieldInfo fieldInfo)
        {
            fieldInfo.SetValue(this, input.Value);
        }

        public virtual void SetSelectData(EditDataItemSelectVM select, FieldInfo fieldInfo)
        {
            fieldInfo.SetValue(this, select.Value);
        }

        public virtual void SetBooleanData(EditDataItemBooleanVM boolean, FieldInfo fieldInfo)
        {
            fieldInfo.SetValue(this, boolean.ValueAsBoolean);
        }


        public void AfterEditDataConfirm(MBBindingList<EditDataItemVM> editDataItems)
        {
            foreach (EditDataItemVM editDataItem in editDataItems)
            {
                // Items whose FieldName matches no field are skipped.
                FieldInfo fieldInfo = GetType().GetField(editDataItem.FieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fieldInfo != null)
                {
                    // Item kinds other than these three are ignored.
                    switch (editDataItem)
                    {
                        case EditDataItemInputVM input:
                            SetInputData(input, fieldInfo);
                            break;
                        case EditDataItemSelectVM select:
                            SetSelectData(select, fieldInfo);
                            break;
                        case EditDataItemBooleanVM boolean:
                            SetBooleanData(boolean, fieldInfo);
                            break;
                    }
                }
            }
            // Called once after all items, even when none applied.
            AfterAllEditData();
        }
    }
}
