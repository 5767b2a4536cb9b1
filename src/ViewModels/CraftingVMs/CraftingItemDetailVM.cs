/*
 * Detail panel for one craftable item, holding one ingredient row per recipe ingredient. Every row
 * shares the item, rosters and finished list given to the constructor, so UpdateView can refresh
 * all rows' needed and held counts in place without rebuilding them.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.CraftingVMs
{
    public class CraftingItemDetailVM : CraftingItemBaseVM
    {
        public CraftingItemDetailVM(CraftItem craftItem, List<ItemRoster> itemRosters, MBBindingList<CraftingItemBaseVM> craftingFinishList) : base(craftItem)
        {
            foreach (RecipeIngredient ingredient in craftItem.Ingredients)
            {
                CraftingIngredientDetailVMs.Add(new CraftingIngredientDetailVM(craftItem, ingredient, itemRosters, craftingFinishList));
            }
        }

        public override void UpdateView()
        {
            base.UpdateView();
            // When nothing has been produced yet, the output shown falls back to the recipe's
            // per-batch output count.
            if (TotalOutputCount == 0)
            {
                TotalOutputCount = CraftingItem.OutputCount;
            }
            // Each row rereads the item's current crafting count, so its need total follows the
            // latest queue size.
            foreach (CraftingIngredientDetailVM craftingIngredientDetailVM in CraftingIngredientDetailVMs)
            {
                craftingIngredientDetailVM.UpdateCount();
            }
        }

        [DataSourceProperty]
        public MBBindingList<CraftingIngredientDetailVM> CraftingIngredientDetailVMs
        {
            get => _craftingIngredientDetailVMs;
            set
            {
                if (value != _craftingIngredientDetailVMs)
                {
                    _craftingIngredientDetailVMs = value;
                    OnPropertyChangedWithValue(value, "CraftingIngredientDetailVMs");
                }
            }
        }

        private MBBindingList<CraftingIngredientDetailVM> _craftingIngredientDetailVMs = new MBBindingList<CraftingIngredientDetailVM>();
    }
}
