/*
 * Subcategory tab that passes category, subcategory, selection flags and callback straight to
 * SelectCategoryVM, and also keeps the subcategory's craft item list in a private field.
 */
using LifeInCalradia_Housing.Models;
using System;
using System.Collections.Generic;

namespace LifeInCalradia_Housing.ViewModels.CraftingVMs
{
    public class CraftingSubCategoryVM : SelectCategoryVM
    {
        public CraftingSubCategoryVM(SelectCategoryBase category, SelectCategoryBase subCategory, bool categorySelected, bool subCategorySelected, Action<int, int> onCategoyChoose, List<CraftItem> craftItems) : base(category, subCategory, categorySelected, subCategorySelected, onCategoyChoose)
        {
            _craftItems = craftItems;
        }

        private List<CraftItem> _craftItems;
    }
}
