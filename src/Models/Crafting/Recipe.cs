/*
 * Describes a craftable item as loaded by XmlSerializer: the output item id, a list of ingredient
 * ids with counts, the output count, the crafting time and a numeric workbench type. After
 * deserialization, Recipe.Initialize must run before the item objects are used. It resolves each
 * ingredient through RecipeIngredient.Initialize, then looks up the output item through
 * ItemsHandler. It then overwrites that item's Value with the summed value of the ingredients.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LifeInCalradia_Housing.Handlers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace LifeInCalradia_Housing.Models.Crafting
{
    [Serializable]
    public class Recipe
    {
        /// <summary>
        /// Cook and WorkbenchWood take 1 and 2 implicitly, while Forge is pinned to 4, so a stored
        /// workbench_type of 3 casts to a value with no name.
        /// </summary>
        public enum EnumWorkbenchType
        {
            None = 0,
            Cook,
            WorkbenchWood,
            Forge = 4,
        }


        public Recipe() { }

        /// <summary>
        /// The Ingredients list is shared by reference, so editing the copy's ingredients edits the
        /// source recipe too; CanCraft and Hint are not copied and keep their defaults.
        /// </summary>
        public Recipe(Recipe recipe)
        {
            ItemStringId = recipe.ItemStringId;
            ItemObject = recipe.ItemObject;
            OutputCount = recipe.OutputCount;
            CraftingTime = recipe.CraftingTime;
            IntWorkbenchType = recipe.IntWorkbenchType;
            Ingredients = recipe.Ingredients;
        }


        [XmlAttribute("id")]
        public string ItemStringId { get; set; } = string.Empty;

        [XmlArray("Ingredients")]
        [XmlArrayItem("Ingredient")]
        public List<RecipeIngredient> Ingredients { get; set; } = new();

        [XmlAttribute(AttributeName = "output_count", DataType = "int")]
        public int OutputCount { get; set; } = 0;

        [XmlAttribute(AttributeName = "craft_time", DataType = "double")]
        public double CraftingTime { get; set; } = 0.0;

        [XmlAttribute(AttributeName = "workbench_type", DataType = "int")]
        public int IntWorkbenchType { get; set; } = 0;

        /// <summary>
        /// Cast without a range check, so any stored integer passes through unchanged.
        /// </summary>
        public EnumWorkbenchType WorkbenchType => (EnumWorkbenchType) IntWorkbenchType;



        [XmlIgnore]
        public ItemObject ItemObject = DefaultItems.Trash;

        [XmlIgnore]
        public bool CanCraft = false;

        [XmlIgnore]
        public string Hint = string.Empty;



        /// <summary>
        /// Ingredients whose lookup gives null add nothing to the total. For example, an ingredient
        /// of value 10 with count 3 plus one of value 5 with count 2 gives 40, which becomes the
        /// output item's Value. Value is written by reflection, and the write is skipped if the
        /// property is not found.
        /// </summary>
        public void Initialize()
        {
            ItemObject = ItemsHandler.GetItemObject(ItemStringId);
            var value = 0;
            foreach (var ingredient in Ingredients)
            {
                ingredient.Initialize();
                if (ingredient.ItemObject != null)
                    value += ingredient.ItemObject.Value * ingredient.Count;
            }
            if (ItemObject != null)
            {
                var propertyInfo = typeof(ItemObject).GetProperty("Value");
                propertyInfo?.SetValue(ItemObject, value);
            }
        }
    }


    [Serializable]
    public class RecipeIngredient
    {
        [XmlAttribute("id")]
        public string ItemStringId { get; set; } = string.Empty;

        [XmlAttribute(AttributeName = "count", DataType = "int")]
        public int Count { get; set; } = 0;

        [XmlIgnore]
        public ItemObject ItemObject = DefaultItems.Trash;


        public RecipeIngredient() { }


        /// <summary>
        /// Replaces the Trash default with the item found for ItemStringId; Recipe.Initialize calls
        /// this for each ingredient.
        /// </summary>
        public void Initialize()
        {
            ItemObject = ItemsHandler.GetItemObject(ItemStringId);
        }
    }
}
