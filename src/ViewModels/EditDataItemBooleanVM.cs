/*
 * A boolean edit field: the constructor tags the base item as Boolean and seeds the bound
 * ValueAsBoolean with the supplied default.
 */
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataItemBooleanVM : EditDataItemVM
    {
        [DataSourceProperty]
        public bool ValueAsBoolean { get; set; }
        public EditDataItemBooleanVM(string label, string fieldName, bool defaultValue) : 
            base(label, fieldName, EnumDataType.Boolean)
        {
            this.ValueAsBoolean = defaultValue;
        }
    }
}
