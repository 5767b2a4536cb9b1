/*
 * Crafting window for one workbench: a category row, a subcategory row, the items of the chosen
 * subcategory, a detail panel for one selected item, and the processing and finished lists taken
 * from the crafting handler. Choosing a category rebuilds the chain category, subcategory, items,
 * each builder assigning the next level's bound list as a side effect. The constructor subscribes
 * to the handler's processing event and ExecuteConfirm unsubscribes, saves the current selection
 * for this menu type and calls the completion callback. Queued counts live on the shared CraftItem
 * models and are synced from the processing list by RefreshCraftingList.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection.Input;

namespace LifeInCalradia_Housing.ViewModels.CraftingVMs
{
    public class CraftingMenuVM : ViewModel
    {
        /// <summary>
        /// Remembered category and subcategory for this menu type, updated as tabs are picked and
        /// written back on confirm.
        /// </summary>
        private MenuHandler.MenuSelectItem _menuSelect;
        private readonly List<CraftCategory> _categories;
        private readonly List<ItemRoster> _itemRosters;
        private readonly CraftingHandler _craftingHandler;
        private readonly Action _onCompleted;
        public CraftingMenuVM(CraftingHandler craftingHandler, List<ItemRoster> itemRosters, Action onCompleted)
        {
            _menuSelect = MenuHandler.GetMenuSelectByType(craftingHandler.GetMenuSelectType());
            _categories = ItemsHandler.GetCraftCategoriesByType(craftingHandler.WorkbenchType);
            _craftingHandler = craftingHandler;
            // Paired with the removal in ExecuteConfirm.
            _craftingHandler.OnProcessingUpdate += OnProcessingUpdate;
            // These are the handler's own list instances, so entries added or removed by either
            // side show in both.
            ProcessingCraftingItemVMs = craftingHandler.CraftingList;
            FinishCraftingItemVMs = craftingHandler.CraftingFinishList;
            _itemRosters = itemRosters;
            _onCompleted = onCompleted;
            MainTitle = new TextObject("{=uP5PLTiU}Select element").ToString();
            IsConfirmDisabled = true;
            ConfirmText = GameTexts.FindText("w_close").ToString();
            ConfirmInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Confirm"), true);
            // With no categories for this workbench type the window closes itself at once, before
            // any list is built; GetSelectCategoryVMs needs at least one category because it falls
            // back to _categories[0].
            if (_categories.Count == 0)
            {
                ExecuteConfirm();
            }
            else
            {
                IsNodDetailTextVisible = true;
                // At this point no item views exist yet, so this only updates the CraftItem
                // models; the item views are built afterwards from those same models.
                RefreshCraftingList();
                UpdateStartStopText(_craftingHandler.IsProcessing);
                // Opens on the last remembered category and subcategory.
                SelectCategoryVMs = GetSelectCategoryVMs(_menuSelect.CategoryIndex, _menuSelect.SubCategoryIndex);
            }
        }

        [DataSourceProperty]
        public MBBindingList<SelectCategoryVM> SelectCategoryVMs
        {
            get => _selectCategoryVMs;
            set
            {
                if (value != _selectCategoryVMs)
                {
                    _selectCategoryVMs = value;
                    OnPropertyChangedWithValue(value, "SelectCategoryVMs");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<CraftingSubCategoryVM> CraftingSubCategoryVMs
        {
            get => _craftingSubCategoryVMs;
            set
            {
                if (value != _craftingSubCategoryVMs)
                {
                    _craftingSubCategoryVMs = value;
                    OnPropertyChangedWithValue(value, "CraftingSubCategoryVMs");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<CraftingItemVM> CraftingItemVMs
        {
            get => _craftingItemVMs;
            set
            {
                if (value != _craftingItemVMs)
                {
                    _craftingItemVMs = value;
                    OnPropertyChangedWithValue(value, "CraftingItemVMs");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<CraftingItemDetailVM> CraftingItemDetailVMs
        {
            get => _craftingItemDetailVMs;
            set
            {
                if (value != _craftingItemDetailVMs)
                {
                    _craftingItemDetailVMs = value;
                    OnPropertyChangedWithValue(value, "CraftingItemDetailVMs");
                }
            }
        }

        [DataSourceProperty]
        public bool IsNodDetailTextVisible
        {
            get => _isNodDetailTextVisible;
            set
            {
                if (value != _isNodDetailTextVisible)
                {
                    _isNodDetailTextVisible = value;
                    OnPropertyChangedWithValue(value, "IsNodDetailTextVisible");
                }
            }
        }

        [DataSourceProperty]
        public string NoDetailText { get; set; } = new TextObject("{=9UDHWBDx}Select an element to see more details").ToString();

        [DataSourceProperty]
        public string CraftDetailTitle { get; set; } = new TextObject("{=qq97rJMA}Craft Details").ToString();

        [DataSourceProperty]
        public MBBindingList<CraftingItemBaseVM> ProcessingCraftingItemVMs
        {
            get => _processingCraftingItemVMs;
            set
            {
                if (value != _processingCraftingItemVMs)
                {
                    _processingCraftingItemVMs = value;
                    OnPropertyChangedWithValue(value, "ProcessingCraftingItemVMs");
                }
            }
        }

        [DataSourceProperty]
        public int DetailHeight
        {
            get => _detailHeight;
            set
            {
                if (value != _detailHeight)
                {
                    _detailHeight = value;
                    OnPropertyChangedWithValue(value, "DetailHeight");
                }
            }
        }

        [DataSourceProperty]
        public string CraftingListTitle { get; set; } = new TextObject("{=XogweFYK}Input").ToString();

        [DataSourceProperty]
        public string StartStopCraftingText
        {
            get => _startStopCraftingText;
            set
            {
                if (value != _startStopCraftingText)
                {
                    _startStopCraftingText = value;
                    OnPropertyChangedWithValue(value, "StartStopCraftingText");
                }
            }
        }

        [DataSourceProperty]
        public string FinishTitle { get; set; } = new TextObject("{=4R9cuHTq}Output").ToString();

        [DataSourceProperty]
        public MBBindingList<CraftingItemBaseVM> FinishCraftingItemVMs
        {
            get => _finishCraftingItemVMs;
            set
            {
                if (value != _finishCraftingItemVMs)
                {
                    _finishCraftingItemVMs = value;
                    OnPropertyChangedWithValue(value, "FinishCraftingItemVMs");
                }
            }
        }

        [DataSourceProperty]
        public string TakeAllText { get; set; } = new TextObject("{=9wlfAdZm}Take All").ToString();


        #region Confirm
        [DataSourceProperty]
        public bool IsConfirmDisabled
        {
            get => _isConfirmDisabled;
            set
            {
                if (value != _isConfirmDisabled)
                {
                    _isConfirmDisabled = value;
                    OnPropertyChangedWithValue(value, "IsConfirmDisabled");
                }
            }
        }
        [DataSourceProperty]
        public string ConfirmText { get; set; }
        [DataSourceProperty]
        public InputKeyItemVM ConfirmInputKey
        {
            get => _confirmInputKey;
            set
            {
                if (value != _confirmInputKey)
                {
                    _confirmInputKey = value;
                    OnPropertyChangedWithValue(value, "ConfirmInputKey");
                }
            }
        }
        #endregion

        /// <summary>
        /// Unsubscribes first so no further processing updates reach this view, then stores the
        /// menu selection and hands control back. Also reached from the constructor when there are
        /// no categories.
        /// </summary>
        public void ExecuteConfirm()
        {
            _craftingHandler.OnProcessingUpdate -= OnProcessingUpdate;
            MenuHandler.SetMenuSelectByType(_craftingHandler.GetMenuSelectType(), _menuSelect);
            _onCompleted();
        }

        [DataSourceProperty]
        public string MainTitle { get; set; } = string.Empty;

        [DataSourceProperty]
        public string WindowBrush { get; set; } = "Frame1Brush";

        private MBBindingList<SelectCategoryVM> _selectCategoryVMs = new MBBindingList<SelectCategoryVM>();
        private MBBindingList<CraftingSubCategoryVM> _craftingSubCategoryVMs = new MBBindingList<CraftingSubCategoryVM>();
        private MBBindingList<CraftingItemVM> _craftingItemVMs = new MBBindingList<CraftingItemVM>();
        private MBBindingList<CraftingItemDetailVM> _craftingItemDetailVMs = new MBBindingList<CraftingItemDetailVM>();

        private MBBindingList<CraftingItemBaseVM> _processingCraftingItemVMs = new MBBindingList<CraftingItemBaseVM>();
        private string _startStopCraftingText = string.Empty;
        private MBBindingList<CraftingItemBaseVM> _finishCraftingItemVMs = new MBBindingList<CraftingItemBaseVM>();
        private InputKeyItemVM _confirmInputKey = InputKeyItemVM.CreateFromForcedID("0", new TaleWorlds.Localization.TextObject(), false);
        private bool _isNodDetailTextVisible;
        private int _detailHeight;
        private bool _isConfirmDisabled;

        /// <summary>
        /// Builds the category tabs and, as a side effect, the subcategory and item lists for the
        /// chosen category. An unknown categoryIndex falls back to the first category: asking for 7
        /// when the categories have indexes 0 to 3 selects 0. A subCategoryIndex of -1 becomes 0,
        /// and both final choices are stored in _menuSelect.
        /// </summary>
        public MBBindingList<SelectCategoryVM> GetSelectCategoryVMs(int categoryIndex, int subCategoryIndex = -1)
        {
            MBBindingList<SelectCategoryVM> selectCategoryVMs = new MBBindingList<SelectCategoryVM>();
            categoryIndex = _categories.FindIndex(c => c.Index == categoryIndex) != -1 ? categoryIndex : _categories[0].Index;
            _menuSelect.CategoryIndex = categoryIndex;
            CraftCategory selectCategory = null;
            foreach (CraftCategory category in _categories)
            {
                if (category.Index == categoryIndex)
                {
                    selectCategory = category;
                }
                // Tabs are built with no subcategory and all share the OnCategorySelected
                // callback.
                selectCategoryVMs.Add(new SelectCategoryVM(category, null, categoryIndex == category.Index, false, OnCategorySelected));
            }
            _menuSelect.SubCategoryIndex = subCategoryIndex == -1 ? 0 : subCategoryIndex;
            if (selectCategory != null)
            {
                CraftingSubCategoryVMs = GetCraftingSubCategoryVMs(selectCategory, _menuSelect.SubCategoryIndex);
            }
            return selectCategoryVMs;
        }

        /// <summary>
        /// Builds the subcategory tabs and, if subCategoryIndex matches a subcategory's Index value
        /// (not its position), replaces CraftingItemVMs with that subcategory's items; with no
        /// match the item list keeps its previous contents.
        /// </summary>
        public MBBindingList<CraftingSubCategoryVM> GetCraftingSubCategoryVMs(CraftCategory category, int subCategoryIndex)
        {
            MBBindingList<CraftingSubCategoryVM> subCategoryVMs = new MBBindingList<CraftingSubCategoryVM>();
            CraftSubCategory selectSubCategory = null;
            foreach (CraftSubCategory subCategory in category.CraftSubCategories)
            {
                if (subCategoryIndex == subCategory.Index)
                {
                    selectSubCategory = subCategory;
                }
                subCategoryVMs.Add(new CraftingSubCategoryVM(category, subCategory, false, subCategory.Index == subCategoryIndex, OnCategorySelected, subCategory.CraftItems));
            }
            if (selectSubCategory != null)
            {
                CraftingItemVMs = GetCraftingItemVMs(category, selectSubCategory);
            }
            return subCategoryVMs;
        }

        /// <summary>
        /// Each item view gets the rosters, the shared finished list and two callbacks:
        /// OnCraftItemUpdate for count changes and OnCraftItemSelect for selection.
        /// </summary>
        private MBBindingList<CraftingItemVM> GetCraftingItemVMs(CraftCategory selectCategory, CraftSubCategory subCategory)
        {
            MBBindingList<CraftingItemVM> itemVMs = new MBBindingList<CraftingItemVM>();

            foreach (CraftItem craftItem in subCategory.CraftItems)
            {
                itemVMs.Add(new CraftingItemVM(craftItem, _itemRosters, FinishCraftingItemVMs, OnCraftItemUpdate, OnCraftItemSelect));
            }

            return itemVMs;
        }

        /// <summary>
        /// Rebuilds the whole chain from the tabs down, so a click on either row rebuilds the item
        /// views.
        /// </summary>
        private void OnCategorySelected(int categoryIndex, int subCategoryIndex)
        {
            SelectCategoryVMs = GetSelectCategoryVMs(categoryIndex, subCategoryIndex);
        }

        /// <summary>
        /// The processing list is updated before the item is shown in the detail panel, so the new
        /// detail view reads the new count.
        /// </summary>
        private void OnCraftItemUpdate(CraftItem craftItem)
        {
            UpdateProcessingList(craftItem);
            OnCraftItemSelect(craftItem, true);
        }

        /// <summary>
        /// Given to each processing entry so a cancel there goes straight to the handler.
        /// </summary>
        private void OnCraftItemCancel(CraftItem craftItem)
        {
            _craftingHandler.CancelCrafting(craftItem);
        }

        /// <summary>
        /// Looks for a processing entry of the same item whose state is None. No entry and a count
        /// above zero adds one; an entry and a count of zero removes it; an entry otherwise takes
        /// the new count and refreshes. No entry with a count of zero does nothing. Raising a
        /// queued item from 2 to 5 updates its entry to 5 rather than adding a second.
        /// </summary>
        private void UpdateProcessingList(CraftItem craftItem)
        {
            int index = ProcessingCraftingItemVMs.FindIndex(c => c.CraftingItem.ItemStringId == craftItem.ItemStringId && c.CraftingItem.State == CraftItem.EnumCraftingState.None);
            if (index == -1)
            {
                if (craftItem.CraftingCount > 0)
                {
                    ProcessingCraftingItemVMs.Add(new CraftingItemBaseVM(craftItem, OnCraftItemCancel));
                }
            }
            else
            {
                if (craftItem.CraftingCount == 0)
                {
                    ProcessingCraftingItemVMs.RemoveAt(index);
                }
                else
                {
                    CraftingItemBaseVM processingItem = ProcessingCraftingItemVMs[index];
                    processingItem.CraftingItem.UpdateCount(craftItem.CraftingCount);
                    processingItem.UpdateView();
                }
            }
        }

        /// <summary>
        /// One row per ingredient plus one, at 100 each: 3 ingredients give (3 + 1) * 100 = 400.
        /// Only the first detail entry counts; an empty panel gives 0.
        /// </summary>
        private void UpdateDetailHeight()
        {
            if (CraftingItemDetailVMs.Count > 0)
            {
                DetailHeight = (CraftingItemDetailVMs[0].CraftingItem.Ingredients.Count + 1) * 100;
            }
            else
            {
                DetailHeight = 0;
            }
        }

        /// <summary>
        /// Selecting replaces the panel with a fresh detail view for the item and highlights it by
        /// item id, clearing every other highlight; deselecting empties the panel and leaves
        /// highlights as they are. The no-detail hint shows exactly when the panel is empty.
        /// </summary>
        private void OnCraftItemSelect(CraftItem craftItem, bool isSelect)
        {
            CraftingItemDetailVMs = isSelect ? new MBBindingList<CraftingItemDetailVM> { new CraftingItemDetailVM(craftItem, _itemRosters, FinishCraftingItemVMs) } : new MBBindingList<CraftingItemDetailVM>();
            if (isSelect)
            {
                foreach (CraftingItemVM itemVM in CraftingItemVMs)
                {
                    itemVM.IsSelected = itemVM.CraftingItem.ItemStringId == craftItem.ItemStringId;
                }
            }
            IsNodDetailTextVisible = CraftingItemDetailVMs.Count == 0;
            UpdateDetailHeight();
        }

        /// <summary>
        /// Handler callback: updates the button label and resyncs counts from the processing list.
        /// </summary>
        private void OnProcessingUpdate(bool isPocessing)
        {
            UpdateStartStopText(isPocessing);
            RefreshCraftingList();
        }

        private void UpdateStartStopText(bool isPocessing)
        {
            StartStopCraftingText = isPocessing ? new TextObject("{=Ei6BHpj9}Stop").ToString() : new TextObject("{=lRJlmFXh}Start").ToString();
        }

        /// <summary>
        /// Counts are resynced only if the handler reports processing after the toggle.
        /// </summary>
        private void ExecuteToggleStartCrafting()
        {
            _craftingHandler.ToggleStart();
            if (_craftingHandler.IsProcessing)
            {
                RefreshCraftingList();
            }
        }

        private void ExecuteTakeAll()
        {
            _craftingHandler.TakeAllFinish();
        }

        /// <summary>
        /// Copies queued counts from the processing list onto every CraftItem model of every
        /// category and onto the matching item views currently shown. Each item gets the count of
        /// the first processing entry with its id in state None, or 0. If the processing list is
        /// empty, each category is reset instead and every shown item view resets its count. With
        /// an entry for item X at count 3, X's model and view get 3 and every other item gets 0.
        /// </summary>
        private void RefreshCraftingList()
        {
            foreach (CraftCategory category in _categories)
            {
                // This check does not change inside the loop, so either every category is reset or
                // every category is synced.
                if (ProcessingCraftingItemVMs.Count == 0)
                {
                    category.Reset();
                }
                else
                {
                    foreach (CraftSubCategory subCategory in category.CraftSubCategories)
                    {
                        foreach (CraftItem craftItem in subCategory.CraftItems)
                        {
                            int processingIndex = ProcessingCraftingItemVMs.FindIndex(c => c.CraftingItem.State == CraftItem.EnumCraftingState.None && c.CraftingItem.ItemStringId == craftItem.ItemStringId);
                            int count = 0;
                            if (processingIndex != -1)
                            {
                                count = ProcessingCraftingItemVMs[processingIndex].CraftingItem.CraftingCount;
                            }
                            craftItem.CraftingCount = count;
                            CraftingItemVM craftingItemVM = CraftingItemVMs.FirstOrDefault(c => c.CraftingItem.ItemStringId == craftItem.ItemStringId);
                            if (craftingItemVM != null)
                            {
                                craftingItemVM.CraftingItem.CraftingCount = count;
                                craftingItemVM.UpdateView();
                            }

                        }
                    }
                }
            }
            if (ProcessingCraftingItemVMs.Count == 0)
            {
                foreach (CraftingItemVM craftingItemVM in CraftingItemVMs)
                {
                    craftingItemVM.ResetCount();
                }
            }
        }
    }
}
