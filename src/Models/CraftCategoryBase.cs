/*
 * Adds a workbench-type flag set to the shared selection category data.
 */
using LifeInCalradia_Housing.Models.Crafting;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class CraftCategoryBase : SelectCategoryBase
    {
        public Recipe.EnumWorkbenchType WorkbenchType = Recipe.EnumWorkbenchType.None;
        public CraftCategoryBase() { }
        /// <summary>
        /// WorkbenchType starts at None here, and callers add types afterwards with AddCraftType.
        /// </summary>
        public CraftCategoryBase(SelectCategoryBase categoryBase) : base(categoryBase) { }

        public void AddCraftType(Recipe.EnumWorkbenchType workbenchType)
        {
            // Uses bitwise OR, so adding a type that is already present changes nothing.
            WorkbenchType |= workbenchType;
        }
    }
}
