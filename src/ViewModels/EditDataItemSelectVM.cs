/*
 * Wraps a game SelectorVM as a selection edit field and mirrors the chosen item's text into the
 * public Value string. The selector's change callback keeps Value current, and an empty Value
 * switches the label to the error color.
 */
using System.Collections.Generic;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class EditDataItemSelectVM : EditDataItemVM
    {
        [DataSourceProperty]
        public SelectorVM<SelectorItemVM> Selector
        {
            get => this._selector;
            set
            {
                if (value != this._selector)
                {
                    this._selector = value;
                    this.OnPropertyChangedWithValue<SelectorVM<SelectorItemVM>>(value, "Selector");
                }
            }
        }

        /// <summary>
        /// Initial selector with a no-op callback, so the bound property is non-null until the
        /// constructor replaces it.
        /// </summary>
        private SelectorVM<SelectorItemVM> _selector = new SelectorVM<SelectorItemVM>(0, (TaleWorlds.Core.ViewModelCollection.Selector.SelectorVM<TaleWorlds.Core.ViewModelCollection.Selector.SelectorItemVM> selector) =>
        {
        });

        public string Value = string.Empty;

        public EditDataItemSelectVM(string label, string fieldName, List<string> selectItem, int defaultValueIdx  = 0) : 
            base(label, fieldName, EnumDataType.Select)
        {
                this.Selector = new SelectorVM<SelectorItemVM>(
                    selectItem, defaultValueIdx,
                    new System.Action<SelectorVM<SelectorItemVM>>(this.OnSelectChange)
                );
        }

        public override Color GetLabelColor()
        {
            // A null or empty Value marks the field as not filled in.
            return (string.IsNullOrEmpty(Value)) ? GetErrorColor() : base.GetLabelColor();
        }

        private void OnSelectChange(SelectorVM<SelectorItemVM> selectorVM)
        {
            // A null selection leaves Value as it was rather than clearing it.
            if (selectorVM.SelectedItem != null)
            {
                Value = selectorVM.SelectedItem.StringItem;
            }
        }
    }
}
