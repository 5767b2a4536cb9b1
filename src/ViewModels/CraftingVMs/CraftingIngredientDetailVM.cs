/*
 * Shows one recipe ingredient as the amount held against the amount needed, colored light green
 * when there is enough and light red otherwise. The held amount is the item's total across all
 * given rosters plus the output count of a matching entry in the shared finished list, so finished
 * output not yet taken counts toward the ingredient. UpdateCount has to be called again whenever
 * the crafting count, the rosters or the finished list change.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.CraftingVMs
{
    public class CraftingIngredientDetailVM : ViewModel
    {
        public CraftingIngredientDetailVM(CraftItem craftItem, RecipeIngredient ingredient, List<ItemRoster> itemRosters, MBBindingList<CraftingItemBaseVM> craftingFinishList)
        {
            _craftItem = craftItem;
            _ingredient = ingredient;
            _itemRosters = itemRosters;
            _craftingFinishList = craftingFinishList;
            // Name and image are read from the ingredient's item once; only the counts and the
            // color change afterwards.
            Name = _ingredient.ItemObject.Name.ToString();
            ImageIdentifier = new ImageIdentifierVM(_ingredient.ItemObject);
            UpdateCount();
        }

        public void UpdateCount()
        {
            // Need is the per-unit count times the queued crafting count, or one batch when
            // nothing is queued: 3 per unit with CraftingCount 4 gives 12, and CraftingCount 0
            // gives 3.
            _needCount = _craftItem.CraftingCount > 0 ? _ingredient.Count * _craftItem.CraftingCount : _ingredient.Count;
            NeedCountText = $" / {_needCount}";
            TotalPlayerCount = GlobalHelper.GetTotalAmountOfItem(_ingredient.ItemStringId, _itemRosters);
            // Only the first finished entry with the same item id is added.
            CraftingItemBaseVM finishItem = _craftingFinishList.FirstOrDefault(c => c.CraftingItem.ItemStringId == _ingredient.ItemStringId);
            if (finishItem != null)
            {
                TotalPlayerCount += finishItem.TotalOutputCount;
            }
            // Holding exactly the needed amount already counts as enough.
            StateColor = TotalPlayerCount >= _needCount ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN) : GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED);
        }


        [DataSourceProperty]
        public Color StateColor { get; set; }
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
        public string NeedCountText { get; set; } = string.Empty;

        private int _needCount;
        private CraftItem _craftItem;
        private RecipeIngredient _ingredient;
        [DataSourceProperty]
        public string Name { get; set; } = string.Empty;

        [DataSourceProperty]
        public int TotalPlayerCount { get; set; }

        private List<ItemRoster> _itemRosters;
        private MBBindingList<CraftingItemBaseVM> _craftingFinishList;
        private ImageIdentifierVM _imageIdentifier = new ImageIdentifierVM(ImageIdentifierType.Item);
    }
}
