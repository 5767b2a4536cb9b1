/*
 * A selectable entry for one SelectItem, showing its item image, a hint tooltip and an M or S
 * marker. A click calls the owner's callback with the item and the entry's current IsSelected
 * state. This class never toggles IsSelected itself.
 */
using LifeInCalradia_Housing.Models;
using System;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.Library;


namespace LifeInCalradia_Housing.ViewModels
{
    public class SelectItemVM : ViewModel
    {

        [DataSourceProperty]
        public string TopRightText { get; set; } = string.Empty;

        [DataSourceProperty]
        public ImageIdentifierVM ImageIdentifier
        {
            get => this._imageIdentifier;
            set
            {
                if (value != this._imageIdentifier)
                {
                    this._imageIdentifier = value;
                    this.OnPropertyChangedWithValue<ImageIdentifierVM>(value, "ImageIdentifier");
                }
            }
        }

        [DataSourceProperty]
        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    this.OnPropertyChangedWithValue(value, "IsSelected");
                }
            }
        }

        [DataSourceProperty]
        public bool IsEnabled
        {
            get => this._isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    this._isEnabled = value;
                    this.OnPropertyChangedWithValue(value, "IsEnabled");
                }
            }
        }

        [DataSourceProperty]
        public BasicTooltipViewModel? Hint
        {
            get => this._hint;
            set
            {
                if (value != this._hint)
                {
                    this._hint = value;
                    this.OnPropertyChangedWithValue<BasicTooltipViewModel?>(value, "Hint");
                }
            }
        }

        public SelectItem SelectItem;

        /// <summary>
        /// Copied once from the SelectItem, so it no longer matches if SelectItem is reassigned
        /// later.
        /// </summary>
        public int Index;

        private readonly Action<SelectItem, bool> _onItemSelected;

        /// <summary>
        /// A default item-type identifier keeps the bound property non-null until the constructor
        /// builds one from the item object.
        /// </summary>
        private ImageIdentifierVM _imageIdentifier = new ImageIdentifierVM(ImageIdentifierType.Item);

        private BasicTooltipViewModel? _hint = new BasicTooltipViewModel();

        private bool _isSelected;

        private bool _isEnabled;

        public SelectItemVM(SelectItem selectItem, Action<SelectItem, bool> onItemSelected)
        {
            this.SelectItem = selectItem;
            this.Index = selectItem.Index;
            this._onItemSelected = onItemSelected;
            this.ImageIdentifier = new ImageIdentifierVM(this.SelectItem.ItemObject, "");
            // The debug setting enables every entry regardless of CanSelect.
            this.IsEnabled = Settings.FreePlacementDebug || selectItem.CanSelect;
            // Any string id containing "group" (case-sensitive) gets M, and every other id gets S.
            this.TopRightText = selectItem.StringId.Contains("group") ? "M" : "S";
            // The lambda reads SelectItem.Hint when the tooltip is shown, so it reflects whichever
            // item the field holds at that moment.
            this.Hint = new BasicTooltipViewModel(() => this.SelectItem.Hint);
        }

        public void ExecuteItemSelected()
        {
            // Passes IsSelected as it stands at click time; the receiver decides what the click
            // changes.
            this._onItemSelected.Invoke(this.SelectItem, this._isSelected);
        }
    }
}
