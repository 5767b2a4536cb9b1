/*
 * Holds the game state and input helpers the tests share: loading the module once, passing days,
 * entering settlements and opening locations. It also drives build mode with key presses, mouse
 * moves and build menu buttons. All of this acts on static game singletons, which is why parallel
 * test runs are turned off for the whole assembly. Each input tick advances the current mission by
 * 0.1 seconds with the given keys held, so a press is one tick with the key down followed by one
 * without.
 */
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.ViewModels.PrefabVMs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using Xunit;
using BuildAction = LifeInCalradia_Housing.Missions.BuildMisssion.BuildAction;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LifeInCalradia_Housing.Tests
{
    /// <summary>
    /// The game's part shared by the tests: the module is loaded once per test run, as the game loads it once.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Cached after the first load, so later calls reuse it and any state set on it carries
        /// over between tests.
        /// </summary>
        private static Module _module;

        public static Module LoadModule()
        {
            if (_module == null)
            {
                _module = Module.Load("LifeInCalradia_Housing");
                // The root screen is set only on the first load.
                _module.SetInitialModuleScreenAsRoot();
            }
            return _module;
        }

        // The first day passes (each property vacant at the given chance, every one by default), then the player enters the settlement.
        public static Settlement EnterAfterFirstDay(string settlementId = "town_1", int vacantChance = 100)
        {
            // The old chance is saved and restored in finally, so the override covers that one day
            // only, even if passing the day throws.
            int vacant = Settings.HousingVacantPercentChance;
            try
            {
                Settings.HousingVacantPercentChance = vacantChance;
                Campaign.PassDay();
            }
            finally
            {
                Settings.HousingVacantPercentChance = vacant;
            }
            Settlement settlement = SettlementOf(settlementId);
            PlayerEncounter.EnterSettlement(settlement);
            return settlement;
        }

        public static Settlement SettlementOf(string id) => Settlement.All.First(s => s.StringId == id);

        public static CharacterObject Character(string id) => MBObjectManager.Instance.GetObject<CharacterObject>(id);

        public static PropertyHandler EnterWithOwn<T>(string settlementId) where T : Property
        {
            PlayerEncounter.EnterSettlement(SettlementOf(settlementId));
            PropertyHandler house = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.MainProperty is T);
            // The player is made owner directly, without any dialog, and all properties are then
            // synced.
            house.UpdateOwner(Hero.MainHero, false);
            HousingBehavior.Instance.SyncAllProperties();
            return house;
        }

        // The prefab at (x, y) in the property, as build mode leaves it placed and saved.
        public static DynamicGameEntitySaveable Place(Property farm, string prefab, float x, float y)
        {
            // The prefab is instantiated in a new scene only to build its saveable; its script
            // must be a GameEntityMoveable, or the cast throws.
            var entity = (GameEntityMoveable)GameEntity.Instantiate(new Scene(), prefab, new MatrixFrame(Mat3.Identity, new Vec3(x, y, 0))).GetFirstScriptOfType<DynamicGameEntity>();
            entity.InitializeFromBuildPrefabItem(ItemsHandler.GetBuildPrefabItemByPrefabName(prefab, false));
            DynamicGameEntitySaveable saveable = entity.GetDynamicGameEntitySaveable();
            // The saveable is linked to the property and added to its list, the way a placement
            // leaves it.
            saveable.Property = farm;
            saveable.UUID = string.Empty;
            farm.GameEntitySaveables.Add(saveable);
            return saveable;
        }

        public static void OpenLocation(string settlementId, string locationId) =>
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(SettlementOf(settlementId).LocationComplex.GetLocationWithId(locationId));

        public static void PassDays(int days)
        {
            for (int i = 0; i < days; i++)
                Campaign.PassDay();
        }

        public static int Count(string itemId) => MobileParty.MainParty.ItemRoster.Where(e => e.EquipmentElement.Item.StringId == itemId).Sum(e => e.Amount);

        public static T Movie<T>(string movieName) where T : ViewModel =>
            ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).FirstOrDefault(m => m.MovieName == movieName)?.ViewModel as T;

        // Build mode, as the player drives it: the menu key, the mouse over the ground, clicks and the build menu's buttons.
        public static readonly InputKey MenuKey = (InputKey)Settings.InputOpenMenu;

        public static void ClickButton(BuildMenuVM menu, BuildAction action) =>
            menu.ButtonSpriteList.Concat(menu.ButtonTabList).First(b => b.ButtonActionData.BuildAction == action).ExecuteClickProcess();

        public static void ChoosePrefab(string prefab, string category = "Furniture")
        {
            // The menu key and Add New open the prefab menu, where the category must be chosen
            // before its items are listed; the item is marked selected and also sent the selection
            // command before confirming.
            Press(MenuKey);
            ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.AddNew);
            PrefabMenuVM menu = Movie<PrefabMenuVM>("PrefabMenu");
            menu.SelectCategoryVMs.Single(c => c.CategoryTitle == category).ExecuteChooseCategory();
            SelectItemVM item = menu.PrefabItemVMs.First(i => i.SelectItem.StringId == prefab);
            item.IsSelected = true;
            item.ExecuteItemSelected();
            menu.ExecuteCommand("ExecuteConfirm");
        }

        // The prefab of the build menu's category chosen, placed at (x, y) with a click, then placing stops.
        public static void Place(string prefab, float x, float y, string category = "Furniture")
        {
            ChoosePrefab(prefab, category);
            MoveMouse(x, y);
            Click();
            Tick(InputKey.RightMouseButton);
        }

        public static void MoveMouse(float x, float y)
        {
            // Sets the point where the mouse meets the ground, then ticks so the mission reads it.
            Mission.Current.Screen.MouseGroundPosition = new Vec3(x, y, 0);
            Tick();
        }

        public static void Tick(params InputKey[] keysDown) => Mission.Current.Tick(0.1f, keysDown);

        public static void Press(InputKey key)
        {
            // One tick with the key held and one without give a full press and release.
            Tick(key);
            Tick();
        }

        public static void Click() => Press(InputKey.LeftMouseButton);

        public static void EndMissionAndScenes()
        {
            // Mission.Current is null when no mission was opened; scene contents are cleared
            // either way, so the next test starts without leftover scenes.
            Mission.Current?.EndMission();
            Scene.Contents.Clear();
        }
    }
}
