/*
 * Base view model for a panel with a confirm button and an optional cancel button. Subclasses
 * supply what ExecuteConfirm and ExecuteCancel do. The base class provides the button labels and
 * the hot-key display items the UI binds to. The labels default to the game's localized
 * "w_confirm" and "w_cancel" texts unless the constructor gets non-empty replacements.
 */
using SandBox.ViewModelCollection.Input;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.ViewModels
{
    public abstract class ConfirmationVM : ViewModel
    {
        private bool _isConfirmDisabled = false;

        public abstract void ExecuteCancel();

        public abstract void ExecuteConfirm();

        [DataSourceProperty]
        public bool IsConfirmDisabled
        {
            get
            {
                return this._isConfirmDisabled;
            }
            set
            {
                // Raises a change notification only when the value actually changes, so repeated
                // assignments of the same value stay quiet.
                if (value != this._isConfirmDisabled)
                {
                    this._isConfirmDisabled = value;
                    base.OnPropertyChangedWithValue(value, "IsConfirmDisabled");
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property, as are CancelText and ShowCancel, so assigning it after
        /// construction raises no change notification.
        /// </summary>
        [DataSourceProperty]
        public string ConfirmText { get; set; } = GameTexts.FindText("w_confirm", null).ToString();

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
        public string CancelText { get; set; } = GameTexts.FindText("w_cancel", null).ToString();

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

        [DataSourceProperty]
        public bool ShowCancel { get; set; }

        /// <summary>
        /// Placeholder items keep the bound key properties non-null. Field initializers run before
        /// the constructor body, so these are replaced there by the real hot-key items, and the
        /// setters then raise notifications.
        /// </summary>
        private InputKeyItemVM _confirmInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject("", null));

        private InputKeyItemVM _cancelInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject("", null));

        /// <summary>
        /// Passing an empty or null text keeps the localized default label. For example, new
        /// X(true, "Buy") shows "Buy" on the confirm button and the default cancel text.
        /// </summary>
        public ConfirmationVM(bool showCancel, string confirmText = "", string cancelText = "")
        {
            ShowCancel = showCancel;

            if (!string.IsNullOrEmpty(confirmText))
            {
                this.ConfirmText = confirmText;
            }

            if (!string.IsNullOrEmpty(cancelText))
            {
                this.CancelText = cancelText;
            }

            // Both keys come from the generic panel category: "Confirm" for confirming and "Exit"
            // for cancelling.
            this.ConfirmInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Confirm"), true);
            this.CancelInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Exit"), true);
            // Refreshes the new key items after assignment so that they show the current key text.
            this.ConfirmInputKey.RefreshValues();
            this.CancelInputKey.RefreshValues();
        }
    }
}
