/*
 * Builds the crafting items of one subcategory, either by matching each selection item's id
 * against the loaded recipes or directly from a recipe list. Each recipe's workbench type is ORed
 * into the subcategory's flags.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.Crafting;
using System.Collections.Generic;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class CraftSubCategory : CraftCategoryBase
    {
        public List<CraftItem> CraftItems { get; set; } = new();

        public CraftSubCategory() { }
        public CraftSubCategory(SelectSubCategory subCategory) : base(subCategory)
        {
            foreach(var ele in subCategory.Items)
            {
                // Items with no recipe of the same id are skipped. If several recipes share an id,
                // Find takes the first.
                Recipe? recipe = ItemsHandler.Recipes.Find(r => r.ItemStringId == ele.StringId);
                if(recipe != null)
                {
                    CraftItems.Add(new CraftItem(recipe));
                    AddCraftType(recipe.WorkbenchType);
                }
            }
        }
        /// <summary>
        /// This constructor leaves the base fields, such as Title and Index, at their defaults.
        /// </summary>
        public CraftSubCategory(List<Recipe> recipes)
        {
            foreach (Recipe recipe in recipes)
            {
                CraftItems.Add(new CraftItem(recipe));
                AddCraftType(recipe.WorkbenchType);
            }
        }

        public void ResetCrafingCount()
        {
            foreach (var item in CraftItems)
            {
                item.CraftingCount = 0;
            }
        }
    }
}
