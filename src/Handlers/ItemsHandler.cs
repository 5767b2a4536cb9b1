/*
 * Loads the mod's item data into static lists and dictionaries, then answers lookups from them.
 * Initialize has to run first and in this order: the goods cache, then build prefabs from the menu
 * XML, then seeds, recipes and animal data, and last the craft categories. The craft categories
 * need both Recipes and PrefabCategories to be loaded already. The static request methods read
 * this shared state. The economy methods build fresh item rosters with random counts.
 */
using Helpers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using LifeInCalradia_Housing.Models.Farming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using AnimalSaveable = LifeInCalradia_Housing.Models.Animals.AnimalSaveable;

namespace LifeInCalradia_Housing.Handlers
{
    public class ItemsHandler
    {
        public ItemsHandler() { }
        /// <summary>
        /// Running this again rebuilds everything: the goods cache, prefab items, cooldowns and
        /// craft categories are cleared, and seeds, recipes and animal data are replaced.
        /// </summary>
        public void Initialize()
        {
            InitItemObjectDict();
            InitPrefabItems();
            InitSeeds();
            InitRecipes();
            InitAnimals();
            InitCraftCategories();
        }

        /// <summary>
        /// Only Goods-type items are cached up front, keyed by StringId, and the first item seen
        /// with a given id wins. Other item types are fetched later, one at a time, by
        /// GetItemObject.
        /// </summary>
        private void InitItemObjectDict()
        {
            DictItemObjects.Clear();
            IEnumerable<ItemObject> itemObjects = Items.All.Where(i => i.ItemType == ItemObject.ItemTypeEnum.Goods);
            foreach (ItemObject itemObject in itemObjects)
            {
                if (!DictItemObjects.ContainsKey(itemObject.StringId))
                {
                    DictItemObjects.Add(itemObject.StringId, itemObject);
                }
            }
        }

        /// <summary>
        /// Replaces Seeds with the list read from the module's farming XML, then calls Initialize
        /// on each seed once for this load.
        /// </summary>
        private void InitSeeds()
        {
            Seeds = GlobalHelper.Deserialize<Seed>("Seeds", "Farming/seeds.xml");
            foreach (Seed seed in Seeds)
            {
                seed.Initialize();
            }
        }
        private void InitRecipes()
        {
            Recipes = GlobalHelper.Deserialize<Recipe>("Recipes", "Crafting/recipes.xml");
            foreach (Recipe recipe in Recipes)
            {
                recipe.Initialize();
            }
        }
        /// <summary>
        /// The cooldown table is rebuilt before the animal data is read, and Initialise is called
        /// on each AnimalData afterwards.
        /// </summary>
        private void InitAnimals()
        {
            InitDictAnimalCooldown();
            AnimalDatas = GlobalHelper.Deserialize<AnimalData>("AnimalDatas", "Farming/animals.xml");
            foreach (AnimalData animalData in AnimalDatas)
            {
                animalData.Initialise();
            }
        }

        /// <summary>
        /// Clearing first stops Add from throwing on duplicate keys when Initialize runs again.
        /// Only Horse gets an entry, so indexing the table with any other animal type throws
        /// KeyNotFoundException.
        /// </summary>
        private void InitDictAnimalCooldown()
        {
            DictAnimalCooldown.Clear();
            DictAnimalCooldown.Add(AnimalSaveable.EnumAnimalType.Horse, new Dictionary<AnimalSaveable.EnumAttribut, int>());
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.AdultAge, 8);
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.OldAgeBeforeDeath, 5);
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.MatingMale, 7);
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.MatingFemale, 14);
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.Gravid, 75);
            DictAnimalCooldown[AnimalSaveable.EnumAnimalType.Horse].Add(AnimalSaveable.EnumAttribut.Training, 14);
        }

        #region BuildPrefab
        /// <summary>
        /// If deserialization fails, the exception text is shown as an in-game message and an empty
        /// list is returned. The catch takes every Exception, so the reader is still closed
        /// afterwards.
        /// </summary>
        private List<SelectCategory> GetBuildPrefabCategoriesListFromXml()
        {
            List<SelectCategory> list = new();
            XmlSerializer xmlSerializer = new(typeof(SelectCategories));
            TextReader textReader = new StreamReader(GlobalHelper.GetModuleDataFilePath("Menus/build_prefab_menu.xml"));
            try
            {
                SelectCategories categories = (SelectCategories)xmlSerializer.Deserialize(textReader);
                list = categories.Categories;
            }
            catch (Exception e)
            {
                InformationManager.DisplayMessage(new InformationMessage(e.ToString()));
            }
            textReader.Close();
            return list;
        }

        /// <summary>
        /// Numbers each category, subcategory and item by its position in its own list, and caches
        /// the subcategory count. It also flattens all items from every category into PrefabItems.
        /// Each item takes its ItemObject and hint text from GetItemObject, so an unknown id gets
        /// the Trash item and its name. Each item also inherits IsDebug from its category.
        /// </summary>
        private void InitPrefabItems()
        {
            PrefabCategories = GetBuildPrefabCategoriesListFromXml();
            PrefabItems.Clear();
            for (int i = 0; i < PrefabCategories.Count; i++)
            {
                SelectCategory category = PrefabCategories[i];
                category.Index = i;
                category.SubCategotiesCount = category.SubCategories.Count;
                for (int j = 0; j < category.SubCategories.Count; j++)
                {
                    SelectSubCategory subCategory = category.SubCategories[j];
                    subCategory.Index = j;
                    for (int k = 0; k < subCategory.Items.Count; k++)
                    {
                        SelectItem prefab = subCategory.Items[k];
                        prefab.Index = k;
                        ItemObject itemObject = GetItemObject(prefab.StringId);
                        prefab.ItemObject = itemObject;
                        prefab.Hint = itemObject.Name.ToString();
                        // Reference comparison: a prefab is added only if this exact instance is
                        // not already listed. Entries from a previous load were cleared above.
                        int index = PrefabItems.FindIndex(p => p == prefab);
                        prefab.IsDebug = category.IsDebug;
                        if (index == -1)
                        {
                            PrefabItems.Add(prefab);
                        }
                    }
                }
            }
        }
        #endregion BuildPrefab

        #region Crafting

        /// <summary>
        /// Food always takes index 0 and holds every Cook recipe in one subcategory. Each non-debug
        /// prefab category follows, numbered without gaps. For example, prefab categories [A, debug
        /// B, C] give Food 0, A 1 and C 2.
        /// </summary>
        private void InitCraftCategories()
        {
            CraftCategories.Clear();
            List<Recipe> recipesCook = Recipes.FindAll(r => r.WorkbenchType == Recipe.EnumWorkbenchType.Cook);
            CraftCategory craftCategoryFood = new()
            {
                Title = "{=kDCMiAXO}Food",
                Index = 0,
                CraftSubCategories = new() { new CraftSubCategory(recipesCook) },
                SubCategotiesCount = 1
            };
            craftCategoryFood.UpdateCraftType();
            CraftCategories.Add(craftCategoryFood);
            int index = 1;
            foreach (SelectCategory prefabCategory in PrefabCategories)
            {
                if (!prefabCategory.IsDebug)
                {
                    CraftCategories.Add(new CraftCategory(prefabCategory) { Index = index, SubCategotiesCount = prefabCategory.SubCategotiesCount });
                    index++;
                }
            }
        }
        #endregion

        #region Requests
        /// <summary>
        /// Checks the cache first, then MBObjectManager, and caches a hit for next time. A miss is
        /// not cached, so each later call queries the manager again. The result is never null,
        /// because a missing id returns DefaultItems.Trash. A null stringId makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static ItemObject GetItemObject(string stringId)
        {
            DictItemObjects.TryGetValue(stringId, out ItemObject itemObject);
            if (itemObject is null)
            {
                itemObject = MBObjectManager.Instance.GetObject<ItemObject>(stringId);
                if (itemObject is not null)
                {
                    DictItemObjects.Add(stringId, itemObject);
                }
            }
            return itemObject ?? DefaultItems.Trash;
        }

        #region Crafiting
        /// <summary>
        /// Returns a new list, so callers can filter it without changing CraftCategories.
        /// </summary>
        public static List<CraftCategory> GetCraftCategoriesByType(Recipe.EnumWorkbenchType workbenchType)
        {
            return CraftCategories.FindAll(c => c.WorkbenchType == workbenchType);
        }
        #endregion

        #region BuildPrefab
        /// <summary>
        /// With isDebug false, the first prefab with this name matches whatever its debug flag is.
        /// With isDebug true, only a debug prefab matches. Returns null when nothing matches.
        /// </summary>
        public static SelectItem GetBuildPrefabItemByPrefabName(string prefabName, bool isDebug = false)
        {
            return PrefabItems.Find(p => p.StringId == prefabName && (!isDebug || p.IsDebug == isDebug));
        }
        #endregion

        #region Economy

        /// <summary>
        /// Adds every seed's harvest item and every Cook item, each with a random count from
        /// Random.Next(5, 15). An item found in both sources gets both counts added together.
        /// </summary>
        public static ItemRoster GetItemRosterFood()
        {
            ItemRoster itemRoster = new();
            foreach (Seed seed in Seeds)
            {
                if (seed.ItemHarvest is not null)
                {
                    itemRoster.AddToCounts(seed.ItemHarvest, GlobalHelper.Instance.Random.Next(5, 15));
                }
            }
            foreach (ItemRosterElement item in GetItemRosterByWorkbenchType(Recipe.EnumWorkbenchType.Cook))
            {
                itemRoster.AddToCounts(item.EquipmentElement, GlobalHelper.Instance.Random.Next(5, 15));
            }
            return itemRoster;
        }
        /// <summary>
        /// A tool id missing from the game comes back as Trash, and the comparison skips it so
        /// Trash never enters the roster.
        /// </summary>
        public static ItemRoster GetItemRosterFarming()
        {
            ItemRoster itemRoster = new();
            foreach (Seed seed in Seeds)
            {
                if (seed.ItemSeed is not null)
                {
                    itemRoster.AddToCounts(seed.ItemSeed, GlobalHelper.Instance.Random.Next(5, 15));
                }
            }
            string[] tools = new string[]
            {
                "peasant_pickaxe_1_t1",
                "peasant_pitchfork_1_t1",
                "peasant_pitchfork_2_t1",
            };
            foreach (string tool in tools)
            {
                ItemObject itemObject = GetItemObject(tool);
                if (itemObject != DefaultItems.Trash)
                {
                    itemRoster.AddToCounts(itemObject, GlobalHelper.Instance.Random.Next(1, 3));
                }
            }
            return itemRoster;
        }

        /// <summary>
        /// Goes only through non-debug categories of the given workbench type and skips craft items
        /// without an ItemObject. FindIndexOfItem keeps the first occurrence, so an item listed in
        /// several subcategories gets a single random count.
        /// </summary>
        public static ItemRoster GetItemRosterByWorkbenchType(Recipe.EnumWorkbenchType workbenchType)
        {
            ItemRoster itemRoster = new();
            var categories = GetCraftCategoriesByType(workbenchType).FindAll(c => !c.IsDebug);
            foreach (var category in categories)
            {
                foreach (CraftSubCategory sub in category.CraftSubCategories)
                {
                    foreach (CraftItem craftItem in sub.CraftItems)
                    {
                        if (craftItem.ItemObject is not null)
                        {
                            if (itemRoster.FindIndexOfItem(craftItem.ItemObject) == -1)
                            {
                                itemRoster.AddToCounts(craftItem.ItemObject, GlobalHelper.Instance.Random.Next(5, 15));
                            }
                        }
                    }
                }
            }
            return itemRoster;
        }

        #endregion
        #endregion

        #region Properties 
        public static List<Seed> Seeds { get; private set; } = new List<Seed>();
        public static List<Recipe> Recipes { get; private set; } = new List<Recipe>();

        /// <summary>
        /// Kept private, and read only through GetCraftCategoriesByType.
        /// </summary>
        private static List<CraftCategory> CraftCategories { get; set; } = new List<CraftCategory>();
        public static List<SelectCategory> PrefabCategories { get; set; } = new List<SelectCategory>();
        public static List<SelectItem> PrefabItems { get; set; } = new List<SelectItem>();


        public static List<AnimalData> AnimalDatas { get; set; } = new List<AnimalData>();

        /// <summary>
        /// Maps animal type to a table of attribute to integer cooldown. It is filled only by
        /// InitDictAnimalCooldown.
        /// </summary>
        public static Dictionary<AnimalSaveable.EnumAnimalType, Dictionary<AnimalSaveable.EnumAttribut, int>> DictAnimalCooldown { get; set; } = new Dictionary<AnimalSaveable.EnumAnimalType, Dictionary<AnimalSaveable.EnumAttribut, int>>();

        /// <summary>
        /// Cache of string id to ItemObject. It is seeded with goods at Initialize and grows
        /// whenever GetItemObject finds an item through MBObjectManager.
        /// </summary>
        private static Dictionary<string, ItemObject> DictItemObjects { get; set; } = new Dictionary<string, ItemObject>();
        #endregion
    }
}
