/*
 * Tests the crafting workbench end to end inside a mission. Each test sets the roster to exact
 * ingredient counts and places a crafting prefab in a player-owned town house. It then opens the
 * house location and has the main agent use the workbench, which brings up the CraftingMenu view
 * model. The tests press that menu's buttons through ExecuteCommand and advance the mission clock
 * with this class's own Tick. Along the way they check the roster, the queue of processing batches
 * and the list of finished batches. Every test ends the mission and clears scenes in finally,
 * because the module is loaded once and shared.
 */
using System.Linq;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.ViewModels.CraftingVMs;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class CraftingTests
    {
        [Fact]
        public void QueuedBatchesTakeTheirIngredientsOnStartFinishOnTheMissionClockAndAreTakenIntoTheRoster()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                // With five hardwood and none of either product, the roster counts after each step
                // show what each batch took and what it made.
                CraftingMenuVM menu = UseWorkbench("lic_workbench_wood", ("hardwood", 5), ("lic_chair", 0), ("lic_decoration_vase", 0));
                // Single also requires that this workbench offer exactly one category, which must
                // be chosen before its items are listed.
                menu.SelectCategoryVMs.Single().ExecuteChooseCategory();
                Click(Item(menu, "lic_chair"), "OnBtnAddCraftingClicked", 2);
                Click(Item(menu, "lic_decoration_vase"), "OnBtnAddCraftingClicked", 1);
                // Each add click raises that item's batch count by one, and the queue keeps the
                // order in which the items were first added.
                Assert.Equal(new[] { 2, 1 }, menu.ProcessingCraftingItemVMs.Select(c => c.CraftingItem.CraftingCount));

                // Starting takes the first batch's ingredients at once: 5 hardwood drop to 1, so
                // the two chairs used 4, and the chair's counter returns to 0 as its batch moves
                // into processing.
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                Assert.Equal(1, Count("hardwood"));
                Assert.Equal("Stop", menu.StartStopCraftingText);
                Assert.Equal(0, Item(menu, "lic_chair").CraftingCount);
                // The chair batch is still running after 119 seconds and done by 121; when it
                // finishes, the vase batch starts and takes the last hardwood.
                Tick(119);
                Assert.Empty(menu.FinishCraftingItemVMs);
                Tick(2);
                Assert.Equal("lic_chair", menu.FinishCraftingItemVMs.Single().CraftingItem.ItemStringId);
                Assert.Equal(0, Count("hardwood"));
                Assert.Equal(CraftItem.EnumCraftingState.Processing, menu.ProcessingCraftingItemVMs.Single().CraftingItem.State);
                // The vase batch finishes within the next 61 seconds, which empties the processing
                // queue.
                Tick(61);
                Assert.Empty(menu.ProcessingCraftingItemVMs);

                // Taking all moves every finished batch's output into the party roster.
                menu.ExecuteCommand("ExecuteTakeAll");
                Assert.Empty(menu.FinishCraftingItemVMs);
                Assert.Equal(2, Count("lic_chair"));
                Assert.Equal(1, Count("lic_decoration_vase"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void PausingStopsTheClockCancellingRefundsTheRunningBatchAndLeavingReturnsOutputsAndIngredients()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                CraftingMenuVM menu = UseWorkbench("lic_stove_cooking", ("grain", 6), ("cabbage", 2));
                Click(Item(menu, "bread"), "OnBtnAddCraftingClicked", 1);
                Click(Item(menu, "cabbage_soup"), "OnBtnAddCraftingClicked", 1);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                // After 30 running seconds the toggle pauses, and the 100 seconds ticked while
                // paused must not count.
                Tick(30);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                Assert.Equal("Start", menu.StartStopCraftingText);
                Tick(100);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                // Grain stands at 4, so the bread batch took 2, and it took them only once across
                // the pause and the resume.
                Assert.Equal(4, Count("grain"));
                // Bread is not finished 55 running seconds in but is by 65, which shows the paused
                // 100 seconds were skipped. Its output count is 2, and the soup batch then starts
                // and takes both cabbages.
                Tick(25);
                Assert.Empty(menu.FinishCraftingItemVMs);
                Tick(10);
                Assert.Equal(2, menu.FinishCraftingItemVMs.Single().TotalOutputCount);
                Assert.Equal(0, Count("cabbage"));

                // Cancelling the running soup batch gives its two cabbages back.
                menu.ProcessingCraftingItemVMs.Single().ExecuteCommand("ExecuteCancelCrafting");
                Assert.Equal(2, Count("cabbage"));
                // A new bread batch takes 2 more grain when it starts; a second one queued behind
                // it is then cancelled, and the running batch stays in Processing.
                Click(Item(menu, "bread"), "OnBtnAddCraftingClicked", 1);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                Assert.Equal(2, Count("grain"));
                Click(Item(menu, "bread"), "OnBtnAddCraftingClicked", 1);
                menu.ProcessingCraftingItemVMs.Last().ExecuteCommand("ExecuteCancelCrafting");
                Assert.Equal(CraftItem.EnumCraftingState.Processing, menu.ProcessingCraftingItemVMs.Single().CraftingItem.State);
                Tick(10);
                // Ending the mission while bread is still running returns its grain and the
                // finished bread: grain goes back to 4 and bread reaches 2.
                Mission.Current.EndMission();

                Assert.Equal(4, Count("grain"));
                Assert.Equal(2, Count("bread"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void ACraftedItemIsWorthTheSumOfItsIngredients()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                CraftingMenuVM menu = UseWorkbench("lic_forge_anvil", ("iron", 3), ("hardwood", 1));
                Click(Item(menu, "lic_stove_cooking"), "OnBtnAddCraftingClicked", 1);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                // The stove batch is finished by 241 seconds, and taking all moves it into the
                // roster.
                Tick(241);
                menu.ExecuteCommand("ExecuteTakeAll");

                ItemRosterElement stove = MobileParty.MainParty.ItemRoster.Single(e => e.EquipmentElement.Item.StringId == "lic_stove_cooking");
                // The crafted stove's item value is compared with the sum written out for its
                // three iron and one hardwood.
                Assert.Equal(3 * 100 + 20, stove.EquipmentElement.Item.Value);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void AnotherBatchIsQueuedOnlyWhileTheRosterHoldsItsWholeIngredients()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                CraftingMenuVM menu = UseWorkbench("lic_workbench_wood", ("hardwood", 7));
                CraftingItemVM door = Item(menu, "lic_door");
                // Seven hardwood cover only two doors, so the third click changes nothing, the add
                // button is disabled and the remove button stays enabled.
                Click(door, "OnBtnAddCraftingClicked", 3);
                Assert.Equal(2, door.CraftingCount);
                Assert.True(door.IsBtnAddDisabled);
                Assert.False(door.IsBtnRemoveDisabled);
                // Lowering the count frees the ingredients again, which re-enables adding.
                Click(door, "OnBtnRemoveCraftingClicked", 1);
                Assert.False(door.IsBtnAddDisabled);
                Click(door, "OnBtnAddCraftingClicked", 1);

                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                // Two doors take 6 hardwood when started, leaving 1.
                Assert.Equal(1, Count("hardwood"));
                // Topping the roster up to 60 hardwood allows 60 vases, because the limit is
                // counted from the roster after the doors' take.
                MobileParty.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("hardwood"), 59);
                Click(Item(menu, "lic_decoration_vase"), "OnBtnAddCraftingClicked", 60);
                // The queued vase batch shows 60 minutes for 60 vases, one minute each, and the
                // text gives minutes and seconds.
                Assert.Equal("60 m 0 s", menu.ProcessingCraftingItemVMs.Last().CraftingTimeText);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void LoweringABatchToNoneDropsItFromTheQueueAndTheQueueOutlivesClosingTheMenu()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                CraftingMenuVM menu = UseWorkbench("lic_workbench_wood", ("hardwood", 6));
                Click(Item(menu, "lic_chair"), "OnBtnAddCraftingClicked", 1);
                // A batch lowered to zero leaves the queue instead of staying at a count of 0.
                Click(Item(menu, "lic_chair"), "OnBtnRemoveCraftingClicked", 1);
                Assert.Empty(menu.ProcessingCraftingItemVMs);
                Click(Item(menu, "lic_table"), "OnBtnAddCraftingClicked", 1);
                Click(Item(menu, "lic_chair"), "OnBtnAddCraftingClicked", 1);
                // Cancelling the last chair batch, which has not started, leaves only the table.
                menu.ProcessingCraftingItemVMs.Last().ExecuteCommand("ExecuteCancelCrafting");
                Assert.Equal("lic_table", menu.ProcessingCraftingItemVMs.Single().CraftingItem.ItemStringId);
                menu.ExecuteCommand("ExecuteToggleStartCrafting");
                // Confirm closes the menu and makes the agent stop using the workbench, yet the
                // started batch keeps running on the mission clock.
                menu.ExecuteCommand("ExecuteConfirm");
                Assert.Null(Movie());
                Assert.Null(Agent.Main.CurrentlyUsedGameObject);

                // After 121 seconds the table is done: reopening the workbench shows it finished,
                // and 6 hardwood less the table's 4 leave 2.
                Tick(121);
                menu = UseWorkbench();
                Assert.Equal("lic_table", menu.FinishCraftingItemVMs.Single().CraftingItem.ItemStringId);
                Assert.Equal(2, Count("hardwood"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        private static CraftingMenuVM UseWorkbench(string prefab, params (string id, int count)[] roster)
        {
            // Adds the difference from the current count, which may be negative, so the roster
            // ends at exactly the given count whatever an earlier test left behind.
            foreach ((string id, int count) in roster)
                MobileParty.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>(id), count - Count(id));
            PropertyHandler house = EnterWithOwn<PropertyHouse>("town_1");
            // The workbench is added to the house at (2, 3, 0) with an identity rotation before
            // the location's mission opens.
            house.MainProperty.GameEntitySaveables.Add(new DynamicGameEntitySaveable { Prefab = prefab, Transform = new Transform(new MatrixFrame(Mat3.Identity, new Vec3(2, 3, 0))) });
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("lic_town_house_1"));
            return UseWorkbench();
        }

        private static CraftingMenuVM UseWorkbench()
        {
            // Single requires exactly one crafting machine in the scene and exactly one standing
            // point on it; a second workbench makes it throw.
            CraftingMachine workbench = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<CraftingMachine>()).Single(m => m != null);
            Agent.Main.UseGameObject(workbench.StandingPoints.Single());
            // One short tick lets the use take effect and the menu movie open before it is looked
            // up.
            Tick(0.1f);
            return Movie();
        }

        private static CraftingMenuVM Movie() =>
            ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).FirstOrDefault(m => m.MovieName == "CraftingMenu")?.ViewModel as CraftingMenuVM;

        private static CraftingItemVM Item(CraftingMenuVM menu, string id) => menu.CraftingItemVMs.Single(i => i.CraftingItem.ItemStringId == id);

        private static void Click(ViewModel button, string command, int times)
        {
            for (int i = 0; i < times; i++)
                button.ExecuteCommand(command);
        }

        private static void Tick(float seconds)
        {
            // Steps in whole seconds with a shorter last step: 2.5 runs 1, 1 and 0.5, while 0 runs
            // no tick at all.
            for (; seconds > 0f; seconds -= 1f)
                Mission.Current.Tick(System.Math.Min(1f, seconds));
        }
    }
}
