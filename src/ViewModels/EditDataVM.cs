/*
 * View model for an "edit values" dialog built from a list of row view models. The caller passes
 * the rows and two callbacks. On confirm, the same list is handed back so that the caller can read
 * each row's FieldName and edited value. Cancel only invokes the cancel callback. Button labels
 * and key hints use the game's localized texts and the generic panel hot keys.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.ViewModelCollection.Input;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataVM : ViewModel
    {
        /// <summary>
        /// Replaced by the constructor with the caller's list. Later changes made through the rows
        /// are visible to whoever keeps a reference to that same list.
        /// </summary>
        private MBBindingList<EditDataItemVM> _editDataItemVMs = new MBBindingList<EditDataItemVM>();

        private readonly Action<MBBindingList<EditDataItemVM>> _onEditConfirm;

        private readonly Action _onEditCancel;

        [DataSourceProperty]
        public string MainTitle { get; set; }

        [DataSourceProperty]
        public MBBindingList<EditDataItemVM> EditDataItemVMs
        {
            get
            {
                return this._editDataItemVMs;
            }
            set
            {
                // Assigning the same list reference again raises no notification. Change
                // notifications for added or removed rows come from the binding list itself.
                if (value != this._editDataItemVMs)
                {
                    this._editDataItemVMs = value;
                    base.OnPropertyChangedWithValue<MBBindingList<EditDataItemVM>>(value, "EditDataItemVMs");
                }
            }
        }

        // Event to hide or show the confirm button
        private bool isConfirmDisabled = false;
        [DataSourceProperty]
        public bool IsConfirmDisabled
        {
            get
            {
                return this.isConfirmDisabled;
            }
            set
            {
                if (value != this.isConfirmDisabled)
                {
                    this.isConfirmDisabled = value;
                    base.OnPropertyChangedWithValue(value, "IsConfirmDisabled");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor. As an auto-property, it raises no notification if assigned
        /// later.
        /// </summary>
        [DataSourceProperty]
        public string ConfirmText { get; set; }

        [DataSourceProperty]
        public InputKeyItemVM ConfirmInputKey
        {
            get
            {
                return this._confirmInputKey;
            }
            set
            {
                if (value != this._confirmInputKey)
                {
                    this._confirmInputKey = value;
                    base.OnPropertyChangedWithValue<InputKeyItemVM>(value, "ConfirmInputKey");
                }
            }
        }

        [DataSourceProperty]
        public string CancelText { get; set; }

        [DataSourceProperty]
        public InputKeyItemVM CancelInputKey
        {
            get
            {
                return this._cancelInputKey;
            }
            set
            {
                if (value != this._cancelInputKey)
                {
                    this._cancelInputKey = value;
                    base.OnPropertyChangedWithValue<InputKeyItemVM>(value, "CancelInputKey");
                }
            }
        }

        /// <summary>
        /// Placeholders so that the bound key properties are never null before the constructor sets
        /// the real hot-key items.
        /// </summary>
        private InputKeyItemVM _confirmInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject("", null), false);

        private InputKeyItemVM _cancelInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject("", null), false);

        /// <summary>
        /// Neither callback is checked for null, so a null callback throws only when its button is
        /// used.
        /// </summary>
        public EditDataVM(MBBindingList<EditDataItemVM> editDataItemVMs, Action<MBBindingList<EditDataItemVM>> onEditConfirm, Action onEditCancel, string mainTitle = "")
        {
            // An empty or missing title falls back to the literal "Edit values".
            MainTitle = string.IsNullOrEmpty(mainTitle) ? "Edit values" : mainTitle;
            EditDataItemVMs = editDataItemVMs;
            _onEditConfirm = onEditConfirm;
            _onEditCancel = onEditCancel;

            ConfirmText = GameTexts.FindText("w_confirm", null).ToString();
            CancelText = GameTexts.FindText("w_cancel", null).ToString();
            ConfirmInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Confirm"), true);
            CancelInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Exit"), true);
        }

        /// <summary>
        /// Hands back the whole list, including any row whose input is still empty. Whether confirm
        /// is blocked is up to whoever sets IsConfirmDisabled.
        /// </summary>
        private void ExecuteConfirm()
        {
            this._onEditConfirm(this.EditDataItemVMs);
        }

        /// <summary>
        /// Calls the cancel callback. Closing the dialog is left to that callback.
        /// </summary>
        public void ExecuteCancel()
        {
            this._onEditCancel();
        }
    }
}
