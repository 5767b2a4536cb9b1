/*
 * Base row of an edit dialog. It holds a label, the name of the field the row edits, and which
 * kind of input the row shows. For each of the three enum values, exactly one of the visibility
 * flags is true, so the view can choose the matching control.
 */
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataItemVM : ViewModel
    {
        public enum EnumDataType
        {
            Input,
            Boolean,
            Select
        }

        [DataSourceProperty]
        public string Label { get; set; }

        [DataSourceProperty]
        public EnumDataType DataType { get; set; }

        /// <summary>
        /// Computed on each read from DataType, so there is no separate state to keep in sync.
        /// </summary>
        [DataSourceProperty]
        public bool IsInputVisible { get => DataType == EnumDataType.Input; }

        [DataSourceProperty]
        public bool IsBooleanVisible { get => DataType == EnumDataType.Boolean; }

        [DataSourceProperty]
        public bool IsSelectVisible { get => DataType == EnumDataType.Select; }

        /// <summary>
        /// Calls the virtual GetLabelColor on each read, which lets subclasses such as the input
        /// row switch to the error color.
        /// </summary>
        [DataSourceProperty]
        public Color LabelColor { get => GetLabelColor(); }

        /// <summary>
        /// A public field rather than a bound property, so it identifies the row to code without
        /// being exposed to the view.
        /// </summary>
        public string FieldName;

        public EditDataItemVM(string label, string fieldName, EnumDataType enumDataType)
        {
            Label = label;
            FieldName = fieldName;
            DataType = enumDataType;
        }

        public virtual Color GetLabelColor()
        {
            return GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GOLD);
        }

        public Color GetErrorColor()
        {
            return GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED);
        }
    }
}
