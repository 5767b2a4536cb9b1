/*
 * A text-entry row for an edit dialog that can reject input. Each assignment to Value first goes
 * through an optional check function. Any non-empty warning it returns is shown, and the previous
 * value is kept. The label turns to the error color while the value is empty.
 */
using System;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataItemInputVM : EditDataItemVM
    {
        private string _value = string.Empty;

        private bool _isInputObfuscated;

        private bool _isWarningTextVisible;

        /// <summary>
        /// Takes the proposed text and returns a warning. An empty string means the text is
        /// accepted.
        /// </summary>
        private Func<string, string> _funcCheckInputValue;

        private string _warningText = string.Empty;

        [DataSourceProperty]
        public string Value
        {
            get => this._value;
            set
            {
                // With no check function, every value is accepted. A check function that returns
                // null also counts as a rejection, because null differs from string.Empty on the
                // next line.
                this.WarningText = this._funcCheckInputValue == null ? string.Empty : this._funcCheckInputValue(value);
                this.IsWarningTextVisible = this.WarningText != string.Empty;
                // A rejected value is not stored and raises no Value notification, so the field
                // keeps its last accepted text while the warning is shown.
                if (!IsWarningTextVisible)
                {
                    this._value = value;
                    base.OnPropertyChangedWithValue<string>(value, "Value");
                }
            }
        }

        [DataSourceProperty]
        public bool IsInputObfuscated
        {
            // This setter and the two below it raise a notification on every assignment, even when
            // the value is unchanged.
            get => _isInputObfuscated;
            set
            {
                _isInputObfuscated = value;
                base.OnPropertyChangedWithValue(value, "IsInputObfuscated");
            }
        }

        [DataSourceProperty]
        public bool IsWarningTextVisible
        {
            get => this._isWarningTextVisible;
            set
            {
                this._isWarningTextVisible = value;
                base.OnPropertyChangedWithValue(value, "IsWarningTextVisible");
            }
        }

        [DataSourceProperty]
        public string WarningText
        {
            get => this._warningText;
            set
            {
                this._warningText = value;
                base.OnPropertyChangedWithValue<string>(value, "WarningText");
            }
        }


        public EditDataItemInputVM(string label, string fieldName, string defaultValue = "", Func<string, string> funcCheckInputValue = null) : base(label, fieldName, EnumDataType.Input)
        {
            // The check function is assigned only after this line, so the default value is stored
            // without being checked.
            this.Value = defaultValue;
            this._funcCheckInputValue = funcCheckInputValue;
        }

        public override Color GetLabelColor()
        {
            // Because rejected values are never stored, the label shows the error color only while
            // the accepted value is null or empty.
            return string.IsNullOrEmpty(this.Value) ? GetErrorColor() : base.GetLabelColor();
        }
    }
}
