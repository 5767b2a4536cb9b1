/*
 * One entry in a category list, standing for either a top-level category or one of its
 * subcategories. It stores both indices and passes them to the owner's callback when chosen. The
 * title comes from the subcategory when one is given.
 */
using LifeInCalradia_Housing.Models;
using System;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class SelectCategoryVM : ViewModel
    {
        [DataSourceProperty]
        public string CategoryTitle { get; set; }

        [DataSourceProperty]
        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if(value != this._isSelected)
                {
                    this._isSelected = value;
                    this.OnPropertyChangedWithValue(value, "IsSelected");
                }
            }
        }

        [DataSourceProperty]
        public bool IsSubCategoryVisible
        {
            get => this._isSubCategoryVisible;
            set
            {
                if (value != this._isSubCategoryVisible)
                {
                    this._isSubCategoryVisible = value;
                    this.OnPropertyChangedWithValue(value, "IsSubCategoryVisible");
                }
            }
        }

        private readonly Action<int, int> _onCategoyChoose;

        /// <summary>
        /// If it is not in the subcategory, this points to this category and the subcategory is Null. 
        /// </summary>
        public readonly int CategoryIndex;

        private readonly int _subCategoryIndex;

        private bool _isSelected;

        private bool _isSubCategoryVisible;

        public SelectCategoryVM(SelectCategoryBase category, SelectCategoryBase subCategory, bool categorySelected, bool subCategorySelected, Action<int, int> onCategoyChoose)  
        {
            this.CategoryIndex = category.Index;
            // Without a subcategory the index falls back to 0, so the callback receives the
            // category index and 0; e.g. category 2 alone reports (2, 0).
            this._subCategoryIndex = subCategory == null ? 0 : subCategory.Index;
            this.CategoryTitle = subCategory == null ?
                $"{category.TitleText}" :
                $"{subCategory.TitleText}";
            // Shown as selected when either the category flag or the subcategory flag is set.
            this.IsSelected = categorySelected | subCategorySelected;
            // Depends only on the parent category having more than one subcategory, whether or not
            // this entry is itself a subcategory.
            this.IsSubCategoryVisible = category.SubCategotiesCount > 1;
            this._onCategoyChoose = onCategoyChoose;
        }

        public void ExecuteChooseCategory()
        {
            this._onCategoyChoose.Invoke(this.CategoryIndex, this._subCategoryIndex);
        }
    }
}
