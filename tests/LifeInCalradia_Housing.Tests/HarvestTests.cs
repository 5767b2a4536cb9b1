/*
 * Runs a loaded module through campaign scenarios for fields, forests and mines. In these
 * scenarios a pitchfork strike makes a plot, a seed is chosen from a multi-selection inquiry, days
 * pass until crops ripen, and trees and rocks are struck for hardwood and ore. Each test enters
 * village_1, opens a mission at a location and acts through the main agent: it sets the wielded
 * weapon and action, uses a standing point or calls Strike, then calls Tick so the mission
 * behaviours react. The helpers judge results by comparing scene entities and party item counts
 * before and after an action. Every finally block calls EndMissionAndScenes, and the forest test
 * also restores the shared random generator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class HarvestTests
    {
        /// <summary>
        /// Scene whose content BuyMineAccess replaces, so the mine visit always contains one entity
        /// tagged MineRock.TAG at (2, 2, 0).
        /// </summary>
        private const string MineScene = "empire_mine_a_interior_lic";

        /// <summary>
        /// A strike at (31, 1) lands inside the bought field, so MakePlot returns exactly one new
        /// Plant. Using it offers the party's seeds, and picking cabbage spends one seed and adds a
        /// growing plant saveable with a cooldown of 7.
        /// </summary>
        [Fact]
        public void APitchforkStrikeInTheOwnedFieldMakesAPlotThatPlantsAChosenSeed()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                // Buy enters village_1 first, which is what lets OpenVillage resolve
                // village_center in that settlement's location complex.
                PropertyBox field = Buy<PropertyBox>(p => p.IsField);
                OpenVillage("village_center");
                int seeds = Count("seed_cabbage");

                Plant plot = MakePlot(31, 1);
                // One tick after using the standing point is what leaves the seed choice pending
                // in MBInformationManager.
                Agent.Main.UseGameObject(plot.StandingPoints[0]);
                Tick();

                MultiSelectionInquiryData inquiry = MBInformationManager.PendingMultiSelectionInquiry;
                // The assertion also fixes the order of the offered elements: cabbage first, then
                // wheat.
                Assert.Equal(new[] { "seed_cabbage", "seed_wheat" }, inquiry.InquiryElements.Select(e => ((ItemRosterElement)e.Identifier).EquipmentElement.Item.StringId));
                // Take(1) passes only the first element, the cabbage, to the inquiry's action.
                inquiry.AffirmativeAction(inquiry.InquiryElements.Take(1).ToList());
                Assert.Equal(seeds - 1, Count("seed_cabbage"));
                GameEntityPlantSaveable planted = field.GameEntitySaveables.OfType<GameEntityPlantSaveable>().Single();
                Assert.True(planted.IsGrowing());
                Assert.Equal(7, planted.Cooldown);
                // After sowing, the plot's standing point is free again, so the agent is not left
                // using it.
                Assert.False(plot.StandingPoints[0].HasUser);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Traces the seven-day cooldown from sowing. After 2 days both sprouts carry the _1 stage
        /// name, after 6 days they still grow, and on day 7 both are ready to harvest. Cabbage is
        /// picked by hand for 2 to 4 items. Wheat needs one strike per sheaf, and only the sickle
        /// turns a sheaf into grain.
        /// </summary>
        [Fact]
        public void CropsRipenDayByDayAndAreHarvestedByHandOrWithTheirTool()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBox field = Buy<PropertyBox>(p => p.IsField);
                OpenVillage("village_center");
                Sow(MakePlot(31, 1), "seed_cabbage");
                Sow(MakePlot(33, 1), "seed_wheat");
                // The mission is ended before days pass, so the next OpenVillage builds the plant
                // entities again from the saved state.
                Mission.Current.EndMission();
                // Later steps index this list, so they rely on crops[0] being the cabbage and
                // crops[1] the wheat, in sowing order.
                var crops = field.GameEntitySaveables.OfType<GameEntityPlantSaveable>().ToList();
                PassDays(2);
                OpenVillage("village_center");
                // OrderBy makes the comparison independent of the order in which the scene lists
                // its entities.
                Assert.Equal(new[] { "lic_plant_cabbage_1", "lic_plant_wheat_1" }, Mission.Current.Scene.AllEntities().Select(e => e.Name).Where(n => n.StartsWith("lic_plant_")).OrderBy(n => n));
                Mission.Current.EndMission();
                PassDays(4);
                Assert.All(crops, c => Assert.True(c.IsGrowing()));
                Campaign.PassDay();
                Assert.All(crops, c => Assert.True(c.IsHarvest()));

                OpenVillage("village_center");
                int cabbages = Count("cabbage"), grain = Count("grain");
                // The cabbage plot was made at x 31 and the wheat at x 33, so x < 32 picks the
                // cabbage.
                Plant cabbagePlot = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Plant>()).First(p => p != null && p.GameEntity.GlobalPosition.x < 32);
                Agent.Main.UseGameObject(cabbagePlot.StandingPoints[0]);
                Tick();
                Assert.InRange(Count("cabbage") - cabbages, 2, 4);
                // A hand harvest returns the cabbage saveable to Plant.EnumState.None, leaving the
                // plot empty.
                Assert.Equal((int)Plant.EnumState.None, crops[0].State);

                GameEntity wheat = Mission.Current.Scene.AllEntities().Single(e => e.HasScriptOfType<HarvestablePlant>());
                int sheaves = crops[1].RemainingCount;
                Strike(wheat, "peasant_sickle_1_t1");
                Assert.Equal(grain + 1, Count("grain"));
                Strike(wheat, "peasant_hatchet_1_t1");
                Assert.Equal(grain + 1, Count("grain"));
                // Worked count: the sickle took one sheaf for one grain and the hatchet took one
                // sheaf for nothing. RemainingCount therefore fell by 2 while grain rose by only
                // 1.
                Assert.Equal(sheaves - 2, crops[1].RemainingCount);
                StrikeUntil(wheat, "peasant_sickle_1_t1", () => crops[1].IsWaitingNextHarvest());
                // Every sheaf was struck off, but the one lost to the hatchet gave no grain, so
                // the total gain is sheaves - 1.
                Assert.Equal(grain + sheaves - 1, Count("grain"));
                // A null Scene means the exhausted wheat entity has been removed from the mission
                // scene.
                Assert.Null(wheat.Scene);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Without access, the first hardwood only shows an "Illegal harvest!" message, the second
        /// lowers the headman's relation by one, and by the third the tree's physics is switched
        /// off. Buying access from the banner then costs GetAccessPrice gold and sets
        /// CanTemporaryAccess until the day of the week returns to 0.
        /// </summary>
        [Fact]
        public void ForestTreesGiveHardwoodCuttingWithoutAccessCostsRelationAndTheBannerSellsAWeeksAccess()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // The shared generator is kept so the finally block can put it back after the fixed
            // seed below.
            Random random = GlobalHelper.Instance.Random;
            try
            {
                // A fixed seed makes which trees can be harvested, and how many strikes each
                // takes, repeat from run to run.
                GlobalHelper.Instance.Random = new Random(7);
                Settlement village = SettlementOf("village_1");
                PlayerEncounter.EnterSettlement(village);
                // Handler reads CurrentSettlementHousing, so it only works after EnterSettlement.
                PropertyForest forest = Handler<PropertyForest>().MainProperty as PropertyForest;
                Hero headman = village.Notables.Single();
                OpenVillage("village_center");

                Assert.IsType<GameEntityBoxForest>(forest.EntityBox);
                Assert.Equal(15, forest.TreeSaveables.Count);
                // Picks the first tree whose harvestable saveable is a
                // GameEntityHarvestableEmptySaveable that reports CanBeHarvest.
                HarvestableForestTree tree = Trees().First(t => t.HarvestableSaveable is GameEntityHarvestableEmptySaveable { CanBeHarvest: true });
                int relation = (int)headman.GetRelationWithPlayer(), wood = Count("hardwood");
                StrikeUntil(tree.GameEntity, "peasant_hatchet_1_t1", () => Count("hardwood") == wood + 1);
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information.StartsWith("Illegal harvest!"));
                Assert.Equal(relation, (int)headman.GetRelationWithPlayer());
                StrikeUntil(tree.GameEntity, "peasant_hatchet_1_t1", () => Count("hardwood") == wood + 2);
                Assert.Equal(relation - 1, (int)headman.GetRelationWithPlayer());
                StrikeUntil(tree.GameEntity, "peasant_hatchet_1_t1", () => Count("hardwood") == wood + 3);
                Assert.False(tree.GameEntity.GetPhysicsState());

                int gold = Hero.MainHero.Gold, price = forest.GetAccessPrice();
                GameEntity banner = forest.EntityBox.GameEntity.GetChildren().Single(c => c.Name == PropertyBanner.BANNER_NAME);
                Agent.Main.UseGameObject(banner.GetFirstScriptOfType<PropertyBannerInfo>().StandingPoints[0]);
                Tick();
                // Single over both button lists together demands exactly one BuyAccess button
                // across them.
                Movie<BuildMenuVM>("BuildMenu").ButtonSpriteList.Concat(Movie<BuildMenuVM>("BuildMenu").ButtonTabList)
                    .Single(b => b.ButtonActionData.BuildAction == Missions.BuildMisssion.BuildAction.BuyAccess).ExecuteClickProcess();
                // The gold is checked only after this confirmation is accepted.
                InformationManager.PendingInquiry.AffirmativeAction();
                Assert.Equal(gold - price, Hero.MainHero.Gold);
                Assert.True(forest.CanTemporaryAccess);
                Mission.Current.EndMission();
                // After the visit the forest holds 14 saveables, against the 15 TreeSaveables
                // counted on entry.
                Assert.Equal(14, forest.GameEntitySaveables.Count);

                // The loop always passes at least one day and stops on the first day whose
                // GetDayOfWeek is 0.
                do
                    Campaign.PassDay();
                while (CampaignTime.Now.GetDayOfWeek != 0);
                Assert.False(forest.HasState(Property.EnumState.TemporaryAccess));
            }
            finally
            {
                GlobalHelper.Instance.Random = random;
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Each ore under ores_group is hidden once it is taken. After five ores the rock swaps
        /// undestroyed_prefab for destroyed_prefab. The reduced count is written both to the
        /// saveable and to the property's OreCount, and the same saveable instance is reused on the
        /// next visit.
        /// </summary>
        [Fact]
        public void PickaxeStrikesTakeOresFromTheMineRocksAndTheRestIsKeptForTheNextVisit()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyMine mine = BuyMineAccess();
                OpenVillage("lic_village_mine_1");
                var rock = (GameEntityHarvestableSaveable)mine.GameEntitySaveables.Single();
                int ores = rock.RemainingCount, iron = Count("iron_ore");
                // BuyMineAccess placed the tagged entity; the rock itself is that entity's first
                // child.
                GameEntity rockEntity = Mission.Current.Scene.FindEntityWithTag(MineRock.TAG).GetChild(0);
                GameEntity[] oreEntities = Child(rockEntity, "ores_group").GetChildren().ToArray();

                StrikeUntil(oreEntities[0], "peasant_pickaxe_1_t1", () => Count("iron_ore") == iron + 1);
                Assert.False(oreEntities[0].GetVisibilityExcludeParents());
                Assert.True(oreEntities[1].GetVisibilityExcludeParents());
                // Striking goes on until five ores in all have been collected, not only the one
                // under oreEntities[4].
                StrikeUntil(oreEntities[4], "peasant_pickaxe_1_t1", () => Count("iron_ore") == iron + 5);
                Assert.False(Child(rockEntity, "undestroyed_prefab").GetVisibilityExcludeParents());
                Assert.True(Child(rockEntity, "destroyed_prefab").GetVisibilityExcludeParents());
                Mission.Current.EndMission();

                Assert.Equal(ores - 5, rock.RemainingCount);
                Assert.Equal(ores - 5, mine.SaveableProperties.GetValue<int>("OreCount"));
                OpenVillage("lic_village_mine_1");
                Assert.Same(rock, mine.GameEntitySaveables.Single());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Four attempts each differ in one condition and none makes a plot: no owned field, a
        /// point outside the field, a pitchfork release with no direction, and a downward release
        /// with the sickle.
        /// </summary>
        [Fact]
        public void OnlyAFinishedDownwardPitchforkStrikeInsideAnOwnedFieldMakesAPlot()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                // The settlement is entered without any purchase, so the strike happens outside an
                // owned field.
                PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
                OpenVillage("village_center");
                Assert.Null(MakePlot(31, 1));
                Mission.Current.EndMission();

                Buy<PropertyBox>(p => p.IsField);
                OpenVillage("village_center");
                Assert.Null(MakePlot(50, 50));
                // Repeats MakePlot step by step, with UsageDirection.None in place of AttackDown.
                Mission.Current.Screen.MouseGroundPosition = new Vec3(31, 1, 0);
                Agent.Main.WieldedWeapon = Weapon("peasant_pitchfork_1_t1");
                Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.ReleaseMelee, Agent.UsageDirection.None);
                Tick();
                Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.Guard, Agent.UsageDirection.None);
                Tick();
                // Repeats the strike with AttackDown, but with the sickle in place of the
                // pitchfork.
                Agent.Main.WieldedWeapon = Weapon("peasant_sickle_1_t1");
                Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.ReleaseMelee, Agent.UsageDirection.AttackDown);
                Tick();
                Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.Guard, Agent.UsageDirection.None);
                Tick();
                Assert.Empty(Plots());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// While wheat is still growing, a sickle strike leaves its RemainingCount unchanged. A
        /// hatchet strike removes one sheaf and shows the ineffective message.
        /// </summary>
        [Fact]
        public void AGrowingToolCropIgnoresItsToolAndAWrongToolOnlyWastesIt()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBox field = Buy<PropertyBox>(p => p.IsField);
                OpenVillage("village_center");
                Sow(MakePlot(31, 1), "seed_wheat");
                GameEntityPlantSaveable wheat = field.GameEntitySaveables.OfType<GameEntityPlantSaveable>().Single();
                GameEntity sprout = Mission.Current.Scene.AllEntities().Single(e => e.Name == "lic_plant_wheat_1");
                int sheaves = wheat.RemainingCount;

                Strike(sprout, "peasant_sickle_1_t1");
                Assert.Equal(sheaves, wheat.RemainingCount);
                Strike(sprout, "peasant_hatchet_1_t1");
                Assert.Equal(sheaves - 1, wheat.RemainingCount);
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information == "It doesn't seem very effective.");
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Tree positions must match to within 0.01 between two visits. Hatchet strikes never
        /// reduce the rock's ore. A rock set to zero opens already destroyed, and a pickaxe strike
        /// on it shows "Nothing left". Moving the forest box to a height of 5 must neither hang the
        /// visit nor leave trees in the scene.
        /// </summary>
        [Fact]
        public void AForestKeepsItsTreesAcrossVisitsAndAMineRockOnlyAnswersAPickaxe()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyMine mine = BuyMineAccess();
                PropertyForest forest = Handler<PropertyForest>().MainProperty as PropertyForest;
                OpenVillage("village_center");
                // The positions are read during the first visit and compared with those read
                // during the second.
                var places = Places();
                Mission.Current.EndMission();
                OpenVillage("village_center");
                Assert.Equal(15, places.Length);
                // Places sorts by x, so Zip pairs each tree with itself across the two visits.
                Assert.All(places.Zip(Places()), p => Assert.True((p.First - p.Second).Length < 0.01f));
                Mission.Current.EndMission();

                OpenVillage("lic_village_mine_1");
                var rock = (GameEntityHarvestableSaveable)mine.GameEntitySaveables.Single();
                int ores = rock.RemainingCount;
                GameEntity rockEntity = Mission.Current.Scene.FindEntityWithTag(MineRock.TAG).GetChild(0);
                // Twenty hatchet strikes are expected to take nothing, because the rock only
                // yields to a pickaxe.
                for (int i = 0; i < 20; i++)
                    Strike(rockEntity, "peasant_hatchet_1_t1");
                Assert.Equal(ores, rock.RemainingCount);
                Mission.Current.EndMission();

                // The count is changed between visits, so the next scene build must show the rock
                // destroyed.
                rock.RemainingCount = 0;
                OpenVillage("lic_village_mine_1");
                rockEntity = Mission.Current.Scene.FindEntityWithTag(MineRock.TAG).GetChild(0);
                Assert.True(Child(rockEntity, "destroyed_prefab").GetVisibilityExcludeParents());
                int iron = Count("iron_ore");
                Strike(rockEntity, "peasant_pickaxe_1_t1");
                Assert.Equal(iron, Count("iron_ore"));
                Assert.Equal("Nothing left", InformationManager.DisplayedMessages.Last().Information);
                Mission.Current.EndMission();

                // A forest box raised above its location's origin has no spot at that height for a tree: the visit still opens.
                module.StartCampaign();
                PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
                // The exterior scene is looked up through Settlement.CurrentSettlement, so this
                // edit must follow EnterSettlement and come before the visit that places the
                // trees.
                HousingBehavior.Instance.DynamicSceneHandler.GetExteriorSceneBySettlement(Settlement.CurrentSettlement).DynamicLocations
                    .Single(l => l.Name == "lic_village_forest_1").DynamicBoxXmls.Single().BoxTransform.PositionString = "-30, 0, 5";
                // Running the visit on a worker task with a 20-second Wait turns a hang into a
                // failed assertion; a task that times out keeps running.
                Assert.True(Task.Run(() => OpenVillage("village_center")).Wait(TimeSpan.FromSeconds(20)));
                Assert.Empty(Trees());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Returns the first handler of the current settlement whose main property is a T; First
        /// throws if there is none.
        /// </summary>
        private static PropertyHandler Handler<T>() =>
            HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.MainProperty is T);

        /// <summary>
        /// Enters village_1, takes the first handler whose main property is a T accepted by match,
        /// and applies the Buy option before returning that property.
        /// </summary>
        private static T Buy<T>(Func<T, bool> match) where T : Property
        {
            PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
            PropertyHandler handler = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.MainProperty is T p && match(p));
            handler.HandleChangeState(PropertyDialogsOption.EnumOption.Buy);
            return (T)handler.MainProperty;
        }

        /// <summary>
        /// Uses the BuyAccess option rather than Buy. The MineScene content is registered here, so
        /// it must happen before the mine location is opened for the rock to exist.
        /// </summary>
        private static PropertyMine BuyMineAccess()
        {
            PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
            PropertyHandler handler = Handler<PropertyMine>();
            handler.HandleChangeState(PropertyDialogsOption.EnumOption.BuyAccess);
            Scene.Contents[MineScene] = scene => GameEntity.Instantiate(scene, MineRock.TAG, new MatrixFrame(Mat3.Identity, new Vec3(2, 2, 0)));
            return (PropertyMine)handler.MainProperty;
        }

        /// <summary>
        /// Opens a mission for the location in the current settlement, then ticks once so the
        /// callers start from an updated mission.
        /// </summary>
        private static void OpenVillage(string locationId)
        {
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId(locationId));
            Tick();
        }

        /// <summary>
        /// Snapshots the plots, aims the mouse at (x, y, 0), then releases a downward pitchfork
        /// strike and returns to guard, ticking after each step. It returns the one new Plant, or
        /// null if none appeared; SingleOrDefault throws if two appear.
        /// </summary>
        private static Plant MakePlot(float x, float y)
        {
            var before = Plots();
            Mission.Current.Screen.MouseGroundPosition = new Vec3(x, y, 0);
            Agent.Main.WieldedWeapon = Weapon("peasant_pitchfork_1_t1");
            Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.ReleaseMelee, Agent.UsageDirection.AttackDown);
            Tick();
            Agent.Main.SetCurrentAction(1, Agent.ActionCodeType.Guard, Agent.UsageDirection.None);
            Tick();
            return Plots().Except(before).SingleOrDefault();
        }

        /// <summary>
        /// Uses the plot and passes only the inquiry elements whose item id is seedId; with no
        /// match the action receives an empty list.
        /// </summary>
        private static void Sow(Plant plot, string seedId)
        {
            Agent.Main.UseGameObject(plot.StandingPoints[0]);
            Tick();
            MultiSelectionInquiryData inquiry = MBInformationManager.PendingMultiSelectionInquiry;
            inquiry.AffirmativeAction(inquiry.InquiryElements.Where(e => ((ItemRosterElement)e.Identifier).EquipmentElement.Item.StringId == seedId).ToList());
        }

        private static Plant[] Plots() => Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Plant>()).Where(p => p != null).ToArray();

        private static HarvestableForestTree[] Trees() =>
            Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<HarvestableForestTree>()).Where(t => t != null).ToArray();

        /// <summary>
        /// Sorted by x so two calls list the same trees in the same order.
        /// </summary>
        private static Vec3[] Places() => Trees().Select(t => t.GameEntity.GlobalPosition).OrderBy(p => p.x).ToArray();

        /// <summary>
        /// Equips the tool and strikes the target, always in the direction (0, 1, 0).
        /// </summary>
        private static void Strike(GameEntity target, string toolId)
        {
            Agent.Main.WieldedWeapon = Weapon(toolId);
            Agent.Main.Strike(target, new Vec3(0, 1, 0));
        }

        /// <summary>
        /// Checks done before each strike and strikes at most 100 times. The final assertion fails
        /// the test if done never became true.
        /// </summary>
        private static void StrikeUntil(GameEntity target, string toolId, Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Strike(target, toolId);
            Assert.True(done());
        }

        private static GameEntity Child(GameEntity entity, string name) => entity.GetChildren().Single(c => c.Name == name);

        private static MissionWeapon Weapon(string itemId) => new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>(itemId));

        /// <summary>
        /// Every mission tick in these helpers advances time by 0.1 seconds.
        /// </summary>
        private static void Tick() => Mission.Current.Tick(0.1f);
    }
}
