/*
 * Binds one axis of a shared TransformData vector to a text input with step buttons, the axis
 * being picked by the field name X, Y or Z. The constructor rounds the shared vector and copies
 * the axis into the text through Refresh. Typed text that parses as a float, and each add or
 * remove click, writes back into the vector and calls OnValueChanged on the transform data.
 */
using LifeInCalradia_Housing.Helpers;
using System;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataItemInputTransformVM : EditDataItemVM  
    {
        [DataSourceProperty]
        public string Value
        {
            get => this._value;
            set
            {
                if (value != this._value)
                {
                    // Text that does not parse as a float is dropped silently, so the field keeps
                    // its previous text and the vector is untouched.
                    if (float.TryParse(value, out float parsedValue))
                    {
                        this._floatValue = parsedValue;
                        this._value = value;
                        this.OnPropertyChangedWithValue<string>(value, "Value");
                        this.UpdateVec();
                        this._transformData.OnValueChanged();
                    }
                }
            }
        }

        private readonly TransformMenuVM.TransformData _transformData;

        private string _value = string.Empty;

        private float _floatValue;

        public EditDataItemInputTransformVM(string label, string fieldName, TransformMenuVM.TransformData transformData) : 
            base(label, fieldName, EnumDataType.Input)
        {
            this._transformData = transformData;
            this._transformData.Vec = GlobalHelper.RoundVec3(_transformData.Vec);
            this.Refresh();
        }
        /// <summary>
        /// Steps the value, writes it to the vector, then routes it through the Value setter, which
        /// notifies the transform data; e.g. 1.2 plus a step of 0.1 gives 1.3000001, rounded to
        /// 1.3.
        /// </summary>
        public void OnBtnAddClicked()
        {
            this._floatValue += _transformData.Step;
            this.UpdateVec();
            this.UpdateInput();
        }

        public void OnBtnRemoveClicked()
        {
            this._floatValue -= _transformData.Step;
            this.UpdateVec();
            this.UpdateInput();
        }

        private void UpdateInput()
        {
            this.Value = $"{this._floatValue}";
        }

        private void UpdateVec()  
        {
            // Rounding to three decimals keeps float drift from repeated steps out of both the
            // vector and the displayed text.
            this._floatValue = (float)Math.Round(_floatValue, 3);
            // Any field name other than X, Y or Z leaves the vector unchanged.
            switch (this.FieldName)
            {
                case "X":
                    this._transformData.Vec.x = this._floatValue;
                    break;
                case "Y":
                    this._transformData.Vec.y = this._floatValue;
                    break;
                case "Z":
                    this._transformData.Vec.z = this._floatValue;
                    break;
            }
        }

        private void Refresh()  
        {
            switch (this.FieldName)
            {
                case "X":
                    this._floatValue = _transformData.Vec.x;
                    break;
                case "Y":
                    this._floatValue = _transformData.Vec.y;
                    break;
                case "Z":
                    this._floatValue = _transformData.Vec.z;
                    break;
            }
            this.Value = $"{this._floatValue}";
        }
    }
}
