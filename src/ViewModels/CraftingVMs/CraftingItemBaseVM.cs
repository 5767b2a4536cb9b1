/*
 * View models for crafting queue rows, read by the UI through their [DataSourceProperty] members.
 * CraftingItemBaseVM builds its own CraftItem from the one passed in and derives name, icon,
 * output count and time values from it in UpdateView. CraftingItemVM adds a batch counter with add
 * and remove buttons. Before each add, it checks every ingredient against the item rosters plus
 * the output of matching entries in a finish list shared with its owner. Count changes and
 * selection are reported back through callbacks given to the constructor.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.CraftingVMs
{
    /// <summary>
    /// Exposes one crafting entry for display; every displayed value except Name is recomputed from
    /// CraftingItem whenever UpdateView runs.
    /// </summary>
    public class CraftingItemBaseVM : ViewModel
    {
        /// <summary>
        /// Optional; when null, cancelling does nothing.
        /// </summary>
        private Action<CraftItem> _onCancelCraft;
        /// <summary>
        /// Built from the constructor argument; every value shown by this view model is read from
        /// this instance, and subclasses change counts on it.
        /// </summary>
        public CraftItem CraftingItem;
        private ImageIdentifierVM _imageIdentifier = new ImageIdentifierVM(ImageIdentifierType.Item);
        private int _totalOutputCount;
        private float _currentTime; //crafting time
        private float _maxTime; //crafting time
        private string _craftingTimeText = string.Empty;

        [DataSourceProperty]
        public string Name { get; set; } = string.Empty;

        [DataSourceProperty]
        public ImageIdentifierVM ImageIdentifier
        {
            get => _imageIdentifier;
            set
            {
                if (value != _imageIdentifier)
                {
                    _imageIdentifier = value;
                    OnPropertyChangedWithValue(value, "ImageIdentifier");
                }
            }
        }

        [DataSourceProperty]
        public int TotalOutputCount
        {
            get => _totalOutputCount;
            set
            {
                if (value != _totalOutputCount)
                {
                    _totalOutputCount = value;
                    OnPropertyChangedWithValue(value, "TotalOutputCount");
                }
            }
        }

        [DataSourceProperty]
        public string CraftingTimeText
        {
            get => _craftingTimeText;
            set
            {
                if (value != _craftingTimeText)
                {
                    _craftingTimeText = value;
                    OnPropertyChangedWithValue(value, "CraftingTimeText");
                }
            }
        }

        [DataSourceProperty]
        public float CurrentTime
        {
            get => _currentTime;
            set
            {
                if (value != _currentTime)
                {
                    _currentTime = value;
                    OnPropertyChangedWithValue(value, "CurrentTime");
                }
            }
        }

        [DataSourceProperty]
        public float MaxTime
        {
            get => _maxTime;
            set
            {
                if (value != _maxTime)
                {
                    _maxTime = value;
                    OnPropertyChangedWithValue(value, "MaxTime");
                }
            }
        }

        public CraftingItemBaseVM(CraftItem craftingItem, Action<CraftItem> onCancelCraft = null)
        {
            // Must be assigned first, because the icon, the name and UpdateView all read from it.
            CraftingItem = new CraftItem(craftingItem);
            ImageIdentifier = new ImageIdentifierVM(CraftingItem.ItemObject);
            Name = CraftingItem.ItemObject.Name.ToString();
            _onCancelCraft = onCancelCraft;
            // UpdateView is virtual, so for a CraftingItemVM the override runs here, before the
            // subclass constructor has set its rosters, lists and callbacks; an override may only
            // rely on base state at this point.
            UpdateView();
        }

        /// <summary>
        /// Refreshes output count, time text and the current and maximum time from CraftingItem;
        /// call it after the model changes so the bound values follow.
        /// </summary>
        public virtual void UpdateView()
        {
            TotalOutputCount = CraftingItem.GetTotalOutput();
            // The crafting time is given in hours but shown as minutes and seconds only, so whole
            // hours count as minutes. For example, 1.5 h shows "90 m 0 s".
            TimeSpan time = TimeSpan.FromHours(CraftingItem.GetCurrentCraftingTimeInHours());
            // The cast truncates partial minutes and Seconds drops fractions, so 0.0125 h (45 s)
            // shows "0 m 45 s".
            CraftingTimeText = $"{(int)time.TotalMinutes} m {time.Seconds} s";
            MaxTime = CraftingItem.GetTotalCraftingTime();
            // Reduces to CraftingItem.CurrentCraftingTime: with MaxTime 10 and a current time of
            // 4, this is 10 - (10 - 4) = 4.
            CurrentTime = MaxTime - (MaxTime - CraftingItem.CurrentCraftingTime);
        }

        /// <summary>
        /// Hands the whole CraftItem to the owner so it can identify which entry to cancel.
        /// </summary>
        private void ExecuteCancelCrafting()
        {
            if(_onCancelCraft is not null)
            {
                _onCancelCraft(CraftingItem);
            }
        }
    }

    /// <summary>
    /// Crafting entry with a selectable state and a batch counter whose add button is gated by
    /// ingredient availability.
    /// </summary>
    public class CraftingItemVM : CraftingItemBaseVM
    {
        /// <summary>
        /// Inventories searched for ingredient quantities when deciding whether one more batch
        /// fits.
        /// </summary>
        private List<ItemRoster> _itemRosters;
        /// <summary>
        /// Shared with the owner; TotalOutputCount of an entry here counts as extra stock of that
        /// item.
        /// </summary>
        private readonly MBBindingList<CraftingItemBaseVM> _craftingFinishList;
        private readonly Action<CraftItem> _onItemUpdate;
        private readonly Action<CraftItem, bool> _onItemSelected;
        private bool _isSelected;
        private bool _isEnabled;
        private BasicTooltipViewModel _hint = new BasicTooltipViewModel();
        private bool _isBtnAddDisabled;
        private bool _isBtnRemoveDisabled;
        private int _craftingCount;

        [DataSourceProperty]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChangedWithValue(value, "IsSelected");
                }
            }
        }

        [DataSourceProperty]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChangedWithValue(value, "IsEnabled");
                }
            }
        }

        [DataSourceProperty]
        public BasicTooltipViewModel Hint
        {
            get => _hint;
            set
            {
                if (value != _hint)
                {
                    _hint = value;
                    OnPropertyChangedWithValue(value, "Hint");
                }
            }
        }

        [DataSourceProperty]
        public bool IsBtnAddDisabled
        {
            get => _isBtnAddDisabled;
            set
            {
                if (value != _isBtnAddDisabled)
                {
                    _isBtnAddDisabled = value;
                    OnPropertyChangedWithValue(value, "IsBtnAddDisabled");
                }
            }
        }

        [DataSourceProperty]
        public bool IsBtnRemoveDisabled
        {
            get => _isBtnRemoveDisabled;
            set
            {
                if (value != _isBtnRemoveDisabled)
                {
                    _isBtnRemoveDisabled = value;
                    OnPropertyChangedWithValue(value, "IsBtnRemoveDisabled");
                }
            }
        }

        [DataSourceProperty]
        public int CraftingCount
        {
            get => _craftingCount;
            set
            {
                if (_craftingCount != value)
                {
                    _craftingCount = value;
                    OnPropertyChangedWithValue(value, "CraftingCount");
                }
            }
        }

        public CraftingItemVM(CraftItem craftingItem, List<ItemRoster> itemRosters, MBBindingList<CraftingItemBaseVM> craftingFinishList, Action<CraftItem> onItemUpdate, Action<CraftItem, bool> onItemSelected) : base(craftingItem)
        {
            _itemRosters = itemRosters;
            _craftingFinishList = craftingFinishList;
            _onItemUpdate = onItemUpdate;
            _onItemSelected = onItemSelected;
            IsEnabled = true;
            // At construction the add button only follows IsEnabled; the ingredient check first
            // runs after an add or remove click.
            IsBtnAddDisabled = !IsEnabled;
            IsBtnRemoveDisabled = craftingItem.CraftingCount == 0;
            CraftingCount = craftingItem.CraftingCount;
            // The lambda reads CraftingItem.Hint each time the tooltip is built, so it follows
            // later changes to the item.
            Hint = new BasicTooltipViewModel(() => CraftingItem.Hint);
        }

        /// <summary>
        /// Returns true only if every ingredient covers one more batch; an item with no ingredients
        /// always passes.
        /// </summary>
        private bool CanAddCraftingCount()
        {
            foreach (var ingredient in CraftingItem.Ingredients)
            {
                int total = GlobalHelper.GetTotalAmountOfItem(ingredient.ItemStringId, _itemRosters);
                // Only the first finished entry with a matching ItemStringId is added to the
                // total.
                var finisedItem = _craftingFinishList.FirstOrDefault(c => c.CraftingItem.ItemStringId == ingredient.ItemStringId);
                if (finisedItem is not null)
                {
                    total += finisedItem.TotalOutputCount;
                }

                // Needs enough for CraftingCount + 1 batches. For example, 3 per craft with 2
                // queued needs at least 9.
                if (!(total >= ingredient.Count * (CraftingItem.CraftingCount + 1)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Increments only when affordable, then re-checks so the add button turns off once the
        /// next batch cannot be covered. For example, with 3 per craft, 9 in stock and 2 queued,
        /// the add goes to 3 and the re-check then needs 12, so the button turns off.
        /// </summary>
        private void OnBtnAddCraftingClicked()
        {
            if (CanAddCraftingCount())
            {
                CraftingItem.AddToCount();
                CraftingCount = CraftingItem.CraftingCount;
                // Lets the owner react to the new count, for example by re-evaluating other
                // entries that share ingredients.
                ExecuteItemUpdate();
            }

            IsBtnAddDisabled = !CanAddCraftingCount();
            IsBtnRemoveDisabled = CraftingItem.CraftingCount == 0;
        }

        /// <summary>
        /// Refuses to drop below zero or to change an entry whose state is Processing.
        /// </summary>
        private void OnBtnRemoveCraftingClicked()
        {
            if (CraftingItem.CraftingCount > 0 && CraftingItem.State != CraftItem.EnumCraftingState.Processing)
            {
                CraftingItem.RemoveToCount();
                CraftingCount = CraftingItem.CraftingCount;
                ExecuteItemUpdate();
            }

            // Both button states are recomputed even when nothing was removed.
            IsBtnRemoveDisabled = CraftingItem.CraftingCount == 0;
            IsBtnAddDisabled = !CanAddCraftingCount();
        }

        /// <summary>
        /// Clears the count on the model and on the bound property; button states and the owner
        /// callback are left untouched.
        /// </summary>
        public void ResetCount()
        {
            CraftingItem.CraftingCount = 0;
            CraftingCount = 0;
        }

        public override void UpdateView()
        {
            base.UpdateView();
            // Keeps the bound counter in step after the base refresh reads the model.
            CraftingCount = CraftingItem.CraftingCount;
        }

        private void ExecuteItemUpdate()
        {
            _onItemUpdate(CraftingItem);
        }

        private void ExecuteItemSelected()
        {
            // Reports the selection flag as currently stored, together with the item.
            _onItemSelected(CraftingItem, _isSelected);
        }
    }
}
