/*
 * Turns a selection category into a crafting category. Each selection subcategory becomes a
 * crafting subcategory, and the category's workbench flags are the union of its subcategories'
 * flags. Reset sets the crafting count of every item in every subcategory to zero.
 */
using System.Collections.Generic;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class CraftCategory : CraftCategoryBase
    {
        public List<CraftSubCategory> CraftSubCategories { get; set; } = new();

        public CraftCategory() { }
        public CraftCategory(SelectCategory selectCategory) : base(selectCategory)
        {
            foreach (var subCategory in selectCategory.SubCategories)
            {
                CraftSubCategory craftSubCategory = new CraftSubCategory(subCategory);
                CraftSubCategories.Add(craftSubCategory);
                AddCraftType(craftSubCategory.WorkbenchType);
            }
        }
        /// <summary>
        /// This only adds bits and never clears any, so a subcategory removed from the list still
        /// leaves its flags set.
        /// </summary>
        public void UpdateCraftType()
        {
            foreach (CraftSubCategory craftSubCategory in CraftSubCategories) 
            { 
                AddCraftType(craftSubCategory.WorkbenchType);
            }
        }
        public void Reset()
        {
            foreach (CraftSubCategory craftSubCategory in CraftSubCategories)
            {
                craftSubCategory.ResetCrafingCount();
            }
        }
    }
}
