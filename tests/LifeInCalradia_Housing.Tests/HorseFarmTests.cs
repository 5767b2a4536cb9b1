/*
 * Exercises the animal husbandry property in two ways. Campaign tests call Campaign.PassDay and
 * check saveables. Mission tests open village_center, drive the banner's build menu, the husbandry
 * menu and the housing info, then tick the mission and check the animal agents. OwnFarm gives the
 * player the village_1 farm and places a shelter, feeder and training post at fixed spots, and the
 * position assertions depend on those spots. AddHorse puts animals straight into the property,
 * while the first test adds one from the party through the menu. Together the tests cover taking
 * horses back, hiring and removing trainers, feeding, starving, breeding, training, aging,
 * movement in the scene, mounting and killing.
 */
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Controllers;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.ViewModels.AnimalVMs;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.ViewModels.InfoVMs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class HorseFarmTests
    {
        /// <summary>
        /// Adding a female through the menu allows up to two selections. The chosen Imperial Horse
        /// becomes an adult female animal whose agent appears at the shelter spot (-1.5, 32).
        /// Renaming is validated by the inquiry's TextCondition, and "Add to inventory" removes the
        /// animal and adds the item back.
        /// </summary>
        [Fact]
        public void HorsesFromThePartyBecomeAdultAnimalsThatCanBeRenamedAndTakenBack()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = VisitFarm();
                AnimalHusbandryMenuVM menu = OpenMenu();

                menu.ManageButtonVMs.Single(b => b.LabelText == "Add Female").ExecuteClickProcess();
                var choice = MBInformationManager.PendingMultiSelectionInquiry;
                Assert.Equal(2, choice.MaxSelectableOptionCount);
                choice.AffirmativeAction(choice.InquiryElements.Where(e => e.Title == "Imperial Horse").ToList());

                AnimalSaveable mare = Assert.Single(farm.GetAllAnimalSaveable());
                Assert.True(mare.IsAdult && mare.IsFemale);
                // The party keeps one empire_horse after one has moved to the farm; taking the
                // animal back raises the count to two.
                Assert.Equal(1, Count("empire_horse"));
                Assert.Contains(Mission.Current.Agents, a => !a.IsHuman && a.Position == new Vec3(-1.5f, 32, 0));

                Click(menu.SelectAnimalVMs[0].ManageButtonVMs, "Change name");
                var rename = InformationManager.PendingTextInquiry;
                // Each of these names is rejected by the first item of TextCondition: a two-letter
                // name, a twenty-six-letter name and one containing '|'.
                Assert.All(new[] { "ab", new string('a', 26), "Be|la" }, n => Assert.False(rename.TextCondition(n).Item1));
                rename.AffirmativeAction("Bella");
                Assert.Equal("Bella", mare.Name);
                // Renaming also updates the name of the animal's agent already in the mission.
                Assert.Contains(Mission.Current.Agents, a => a.Name == "Bella");

                Click(menu.SelectAnimalVMs[0].ManageButtonVMs, "Add to inventory");
                Assert.Empty(farm.GetAllAnimalSaveable());
                Assert.Equal(2, Count("empire_horse"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// A gravid mare stays on the farm until a confirmation is accepted. The foal, forced from
        /// Adult to Baby, also needs a confirmation and comes back as sumpter_horse. The horse aged
        /// one step with HandleNextAge comes back as old_horse without any inquiry.
        /// </summary>
        [Fact]
        public void TakingBackAPregnantHorseAsksFirstAndYoungOrOldOnesComeBackAsTheirOwnItems()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm();
                AnimalSaveable mare = AddHorse(farm, true), foal = AddHorse(farm, false), old = AddHorse(farm, false);
                mare.AddCooldown(AnimalSaveable.EnumAttribut.Gravid);
                // The foal is aged one step and then set from Adult to Baby by hand.
                foal.HandleNextAge();
                foal.RemoveState(AnimalSaveable.EnumState.Adult);
                foal.AddState(AnimalSaveable.EnumState.Baby);
                old.HandleNextAge();
                OpenVillage();
                AnimalHusbandryMenuVM menu = OpenMenu();

                Click(menu.SelectAnimalVMs.First(s => s.SelectItem.ObjectRef == mare).ManageButtonVMs, "Add to inventory");
                // The click alone leaves the pregnant mare on the farm while the inquiry is
                // pending.
                Assert.Contains(mare, farm.GetAllAnimalSaveable());
                InformationManager.PendingInquiry.AffirmativeAction();
                Assert.DoesNotContain(mare, farm.GetAllAnimalSaveable());

                Click(menu.SelectAnimalVMs.First(s => s.SelectItem.ObjectRef == foal).ManageButtonVMs, "Add to inventory");
                InformationManager.PendingInquiry.AffirmativeAction();
                Click(menu.SelectAnimalVMs.First(s => s.SelectItem.ObjectRef == old).ManageButtonVMs, "Add to inventory");

                Assert.Empty(farm.GetAllAnimalSaveable());
                Assert.Equal(1, Count("sumpter_horse"));
                Assert.Equal(1, Count("old_horse"));
                Assert.Equal(3, Count("empire_horse"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// A second training post is placed, so the farm has two and allows at most two trainers.
        /// Removing the only trainer asks for confirmation, clears the horse's Training cooldown
        /// and removes the employee controllers. With two trainers hired, the HorseTrainer choice
        /// is disabled.
        /// </summary>
        [Fact]
        public void VillagersAreHiredAsTrainersOnePerTrainingPostAndRemovingTheLastOneAsksFirstAndStopsTraining()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm();
                Place(farm, "lic_training_horse", -5, 35);
                AnimalSaveable horse = AddHorse(farm, false);
                OpenVillage();
                // One 130-second tick puts the visit past the two-minute mark that the comment
                // below depends on.
                Mission.Current.Tick(130f);
                AnimalHusbandryMenuVM menu = OpenMenu();

                Hire(menu, Employee.EnumRole.HorseTrainer, "villager_empire");
                Employee trainer = Assert.Single(farm.Employees);
                Assert.Equal(Employee.EnumRole.HorseTrainer, trainer.Role);
                // Hiring also creates an employee controller for the villager in the trainer role,
                // with an owner set.
                Assert.NotNull(farm.ControllerHandler.GetEmployeeController("villager_empire", Employee.EnumRole.HorseTrainer).Owner);

                // Training started more than two minutes into the visit: the horse heads for a training post.
                Click(menu.SelectAnimalVMs[0].ManageButtonVMs, "Tiers training");
                // Training is only confirmed by the comparison popup's ExecuteConfirm, and the
                // half-second tick lets the horse's controller pick its target.
                Movie<ItemComprisonContainerVM>("PopupItemsComparison").ExecuteConfirm();
                Mission.Current.Tick(0.5f);
                Assert.True(horse.HasCooldown(AnimalSaveable.EnumAttribut.Training));
                Assert.Equal(MissionTarget.EnumTargetType.AnimalTraining, farm.ControllerHandler.GetEntityController(Mission.Current.Agents.Single(a => !a.IsHuman)).FinalTarget.TargetType);
                // The second employee button starts the removal: first the role is chosen, then a
                // confirmation, then the villager.
                menu.EmployeeButtonVMs[1].ExecuteClickProcess();
                Choose(Employee.EnumRole.HorseTrainer);
                // The trainer is still employed while the confirmation is pending.
                Assert.Single(farm.Employees);
                InformationManager.PendingInquiry.AffirmativeAction();
                Choose("villager_empire");

                Assert.Empty(farm.Employees);
                Assert.False(horse.HasCooldown(AnimalSaveable.EnumAttribut.Training));
                Assert.False(farm.ControllerHandler.HasController && farm.ControllerHandler.GetAllEmployeeController().Any());

                Hire(menu, Employee.EnumRole.HorseTrainer, "villager_empire");
                Hire(menu, Employee.EnumRole.HorseTrainer, "villager_empire");
                Assert.Equal(2, farm.GetEmployees(Employee.EnumRole.HorseTrainer).Count);
                menu.EmployeeButtonVMs[0].ExecuteClickProcess();
                // Both posts are taken, so the HorseTrainer element of the add inquiry is present
                // but disabled.
                Assert.False(MBInformationManager.PendingMultiSelectionInquiry.InquiryElements.Single(e => e.Identifier.Equals(Employee.EnumRole.HorseTrainer)).IsEnabled);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Using the feeder at (4, 28) fills it to 100 from the party's grain, leaving 20, and a
        /// second use only reports it full. A feeder placed in build mode takes 10 grain, which
        /// come back along with the feeder item when it is removed. The map's Refill raises the
        /// other feeder from 35 to 95 for 6 grain, so each grain added 10.
        /// </summary>
        [Fact]
        public void FeedersAreFilledFromThePartysGrainByHandOrFromTheMapAndANewOneGivesItsFillBackWhenRemoved()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm();
                // A second feeder kept at a partial fill of 35 is the one the map's Refill is
                // checked on.
                var other = (GameEntityConsumerSaveable)Place(farm, "lic_feeder_horse", 8, 28);
                other.RemainingCount = 35f;
                OpenVillage();
                GameEntityConsumerSaveable fill = farm.GetAllConsumerSaveable().First();
                // The feeder script is chosen by its global position, the spot where OwnFarm
                // placed the first feeder.
                Feeder feeder = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Feeder>()).First(f => f?.GameEntity.GlobalPosition == new Vec3(4, 28, 0));

                UseFeeder(feeder);
                Assert.Equal(100f, fill.RemainingCount);
                Assert.Equal(20, Count("grain"));
                UseFeeder(feeder);
                Assert.Equal(20, Count("grain"));
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information == "Feeder is full.");

                int feedersCarried = Count("lic_feeder_horse");
                Place("lic_feeder_horse", 5, 24, "Animal husbandry");
                Feeder placed = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Feeder>()).First(f => f?.GameEntity.GlobalPosition == new Vec3(5, 24, 0));
                UseFeeder(placed);
                Assert.Equal(10, Count("grain"));
                // Removal goes through OutdoorMission, passing the GameEntityConsumer script on
                // the feeder's parent entity.
                Mission.Current.GetMissionBehavior<OutdoorMission>().OnRemoveDynamicGameEntity(placed.GameEntity.Parent.GetFirstScriptOfType<GameEntityConsumer>());
                Assert.Equal(20, Count("grain"));
                Assert.Equal(feedersCarried, Count("lic_feeder_horse"));
                // The mission is ended before the game menu is used; the finally block calls
                // EndMissionAndScenes again.
                EndMissionAndScenes();

                HousingInfo().PropertiesDescription.SelectMany(d => d.ActionButtonVMs).Single(b => b.LabelText == "Refill").ExecuteClickProcess();
                Assert.Equal(95f, other.RemainingCount);
                Assert.Equal(14, Count("grain"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// With two horses on the farm, one campaign day lowers a fill of 100 by 10.
        /// </summary>
        [Fact]
        public void EachDayTheHorsesEatFromTheFeeders()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            AddHorse(farm, true);
            AddHorse(farm, false);
            GameEntityConsumerSaveable fill = farm.GetAllConsumerSaveable().Single();
            fill.RemainingCount = 100f;

            Campaign.PassDay();

            Assert.Equal(90f, fill.RemainingCount);
        }

        /// <summary>
        /// During the day a stockbreeder refills the feeder to 100. The 3 grain in the chest are
        /// used first, the rest costs the player 70 gold, and no Starve cooldown is added.
        /// </summary>
        [Fact]
        public void AnEmployeeRefillsEmptyFeedersFromTheChestsAndBuysTheRestWithThePlayersGold()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            AddHorse(farm, true);
            farm.Employees.Add(new Employee("villager_empire", Employee.EnumRole.Stockbreeder));
            GameEntityChestSaveable chest = (GameEntityChestSaveable)Place(farm, "lic_chest", 5, 35);
            chest.ItemRoster.AddToCounts(Item("grain"), 3);
            int gold = Hero.MainHero.Gold;

            Campaign.PassDay();

            Assert.Equal(100f, farm.GetAllConsumerSaveable().Single().RemainingCount);
            // No entry with a positive amount is left in the chest.
            Assert.Equal(0, chest.ItemRoster.Count(e => e.Amount > 0));
            Assert.Equal(gold - 70, Hero.MainHero.Gold);
            Assert.False(farm.GetAllAnimalSaveable().Single().HasCooldown(AnimalSaveable.EnumAttribut.Starve));
        }

        /// <summary>
        /// One day without food or a stockbreeder adds a Starve cooldown. After the horse's
        /// StarveDays more days the animal is removed and the death message is shown.
        /// </summary>
        [Fact]
        public void WithoutFoodOrEmployeeTheHorsesStarveAndDieAfterTheStarvingTime()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            AnimalSaveable horse = AddHorse(farm, false);

            Campaign.PassDay();
            Assert.True(horse.HasCooldown(AnimalSaveable.EnumAttribut.Starve));
            PassDays(horse.AnimalData.StarveDays);

            Assert.Empty(farm.GetAllAnimalSaveable());
            Assert.Contains(InformationManager.DisplayedMessages, m => m.Information.Contains("died from starving"));
        }

        /// <summary>
        /// Feed prevents starving while days pass, up to 200 of them, until the mare becomes
        /// gravid. The stallion then carries a Mating cooldown, and a fetus appears among the
        /// animals listed with false. It becomes a baby with the mare as its mother once the Gravid
        /// cooldown's days have passed.
        /// </summary>
        [Fact]
        public void AnAdultPairMatesOnTheWeeklyTickAndTheMareFoalsAFoalThatGrowsUp()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            AnimalSaveable mare = AddHorse(farm, true), stallion = AddHorse(farm, false);
            Feed(farm);

            for (int day = 0; day < 200 && !mare.HasCooldown(AnimalSaveable.EnumAttribut.Gravid); day++)
                Campaign.PassDay();
            Assert.True(stallion.HasCooldown(AnimalSaveable.EnumAttribut.Mating));
            AnimalSaveable foal = Assert.Single(farm.GetAllAnimalSaveable(false), a => a.HasState(AnimalSaveable.EnumState.Fetus));

            PassDays(mare.GetCooldown(AnimalSaveable.EnumAttribut.Gravid).Count);
            Assert.True(foal.IsBaby);
            Assert.True(foal.HasMother(mare));

            // Time is moved forward directly rather than day by day; AdultAge is multiplied by
            // DaysInYear, so it counts in years here.
            CampaignTime.Now = CampaignTime.Days((float)CampaignTime.Now.ToDays + foal.AnimalData.AdultAge * CampaignTime.DaysInYear);
            Campaign.PassDay();
            Assert.True(foal.IsAdult);
        }

        /// <summary>
        /// With a trainer, the horse's id becomes t2_empire_horse once the Training cooldown's days
        /// have passed. The horse then gets a positive OldAge, becomes old once that many days have
        /// been skipped, and is removed with an old-age message after OldAgeBeforeDeath more days.
        /// </summary>
        [Fact]
        public void TrainingEndsInTheNextTierAndAnAdultGrowsOldAndDiesOfOldAge()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            AnimalSaveable horse = AddHorse(farm, false);
            farm.Employees.Add(new Employee("villager_empire", Employee.EnumRole.HorseTrainer));
            horse.AddCooldown(AnimalSaveable.EnumAttribut.Training);
            Feed(farm);

            PassDays(horse.GetCooldown(AnimalSaveable.EnumAttribut.Training).Count);
            Assert.Equal("t2_empire_horse", horse.StringId);

            Campaign.PassDay();
            Assert.True(horse.IsAdult && horse.OldAge > 0f);
            // Unlike AdultAge in the breeding test, OldAge is added as a number of days.
            CampaignTime.Now = CampaignTime.Days((float)CampaignTime.Now.ToDays + horse.OldAge);
            Campaign.PassDay();
            Assert.True(horse.IsOld);
            PassDays(horse.AnimalData.OldAgeBeforeDeath);

            Assert.Empty(farm.GetAllAnimalSaveable());
            Assert.Contains(InformationManager.DisplayedMessages, m => m.Information.Contains("old age death"));
        }

        /// <summary>
        /// 2400 half-second ticks, twenty minutes of mission time, must bring the mare to an eat
        /// spot and back to her start. They must also bring the trainer to (-4, 28). Once the
        /// feeder she eats at is removed, 600 more ticks must bring her back to the shelter spot.
        /// </summary>
        [Fact]
        public void InTheSceneHorsesWalkBetweenShelterAndFeederTraineesTrainAndTrainersWalkBetweenTheirPosts()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm();
                AddHorse(farm, true);
                AddHorse(farm, false).AddCooldown(AnimalSaveable.EnumAttribut.Training);
                farm.Employees.Add(new Employee("villager_empire", Employee.EnumRole.HorseTrainer));
                OpenVillage();

                // The trainee and the trainer are recognised by the spawn spots the training post
                // gives them.
                Agent trainee = Mission.Current.Agents.Single(a => a.Position == new Vec3(-4, 30, 0));
                Agent mare = Mission.Current.Agents.Single(a => !a.IsHuman && a != trainee);
                Agent trainer = Mission.Current.Agents.Single(a => a.Position == new Vec3(-2, 28, 0));
                Vec3 home = mare.Position;
                var mareAt = new HashSet<Vec3>();
                var trainerAt = new HashSet<Vec3>();
                for (int i = 0; i < 2400; i++)
                {
                    Mission.Current.Tick(0.5f);
                    mareAt.Add(mare.Position);
                    trainerAt.Add(trainer.Position);
                }

                Assert.Contains(mareAt, p => p == new Vec3(3, 29, 0) || p == new Vec3(5, 29, 0));
                // The mare must have stood at her starting spot and on more than ten distinct
                // positions; the HashSet keeps each position once.
                Assert.True(mareAt.Count(p => p == home) >= 1 && mareAt.Count > 10);
                Assert.Contains(new Vec3(-4, 28, 0), trainerAt);

                // The feeder the mare eats at is taken away: she goes back to her shelter.
                var mareController = farm.ControllerHandler.GetEntityController(mare);
                // Ticks until the mare is eating at an AnimalEat target, so the feeder is removed
                // while she is using it; the 2400-tick cap keeps the loop finite.
                for (int i = 0; i < 2400 && !(mareController.State == EnumState.Eat && mareController.FinalTarget.TargetType == MissionTarget.EnumTargetType.AnimalEat); i++)
                    Mission.Current.Tick(0.5f);
                Mission.Current.GetMissionBehavior<OutdoorMission>().OnRemoveDynamicGameEntity(Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<GameEntityConsumer>()).Single(c => c != null));
                for (int i = 0; i < 600; i++)
                    Mission.Current.Tick(0.5f);
                Assert.Equal(new Vec3(-1.5f, 32, 0), mare.Position);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// The village scene gets a path of two waypoints. The farm is taken over and built during
        /// the visit, and the mare's successive movement targets are then recorded to check which
        /// waypoint she leaves from.
        /// </summary>
        [Fact]
        public void OnAFarmBoughtInTheVillageTheHorsesTakeTheScenesWaypointsNearestFirst()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                var waypoints = new[] { new Vec3(0, 31, 0), new Vec3(2, 30, 0) };
                // The scene content must be registered before the visit opens, so that the
                // waypoints exist in the scene.
                Scene.Contents["empire_village_a"] = scene => AddWaypoints(scene, waypoints);
                PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
                PropertyHandler handler = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.GetProperty<PropertyBoxAnimalHusbandry>() != null);
                OpenVillage();
                // Ownership is given after the mission opens, so the shelter and feeder are placed
                // through build mode during this visit.
                handler.UpdateOwner(Hero.MainHero, false);
                HousingBehavior.Instance.SyncAllProperties();
                Place("lic_shelter_horse", 0, 32, "Animal husbandry");
                Place("lic_feeder_horse", 4, 28, "Animal husbandry");
                AddHorse(handler.GetProperty<PropertyBoxAnimalHusbandry>(), true);
                Agent mare = Mission.Current.Agents.Single(a => !a.IsHuman);

                var mareTo = new List<Vec3>();
                for (int i = 0; i < 1200; i++)
                {
                    Mission.Current.Tick(0.5f);
                    // Only changes of target are recorded, so mareTo holds no two equal
                    // neighbours; mareTo[^1] is its last entry.
                    if (mare.ScriptedPosition?.GetGroundVec3() is Vec3 to && (mareTo.Count == 0 || mareTo[^1] != to))
                        mareTo.Add(to);
                }

                // Between the shelter (-1.5, 32) and the feeder (3 or 5, 29) the last waypoint is the one nearer the end.
                var lastWaypoints = Enumerable.Range(1, mareTo.Count - 1).Where(i => waypoints.Contains(mareTo[i - 1]) && !waypoints.Contains(mareTo[i])).ToList();
                Assert.NotEmpty(lastWaypoints);
                // A target with y 29 is a feeder eat spot and must be reached from (2, 30); any
                // other target must be reached from (0, 31).
                Assert.All(lastWaypoints, i => Assert.Equal(waypoints[mareTo[i].y == 29 ? 1 : 0], mareTo[i - 1]));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// While the player is mounted the controller state is MountByPlayer and no scripted
        /// position is set, and dismounting returns it to Waiting. A 200-damage hit kills the
        /// horse: hides reach the party, and the animal, its agent and its controller all go, with
        /// a message.
        /// </summary>
        [Fact]
        public void AMountedHorseStopsWalkingUntilDismountedAndAKilledOneDropsItsItemAndLeaves()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm();
                AnimalSaveable saveable = AddHorse(farm, false);
                OpenVillage();
                Agent horse = Mission.Current.Agents.Single(a => !a.IsHuman);
                var controller = (AnimalController)farm.ControllerHandler.GetEntityController(horse);

                Agent.Main.Mount(horse);
                Assert.Equal(EnumState.MountByPlayer, controller.State);
                Assert.Null(horse.ScriptedPosition);
                Agent.Main.Dismount();
                Assert.Equal(EnumState.Waiting, controller.State);

                Mission.Current.HitAgent(horse, Agent.Main, 200f);
                Assert.Contains(MobileParty.MainParty.ItemRoster, e => e.EquipmentElement.Item.StringId == "hides");
                Assert.Empty(farm.GetAllAnimalSaveable());
                Assert.DoesNotContain(horse, Mission.Current.Agents);
                Assert.Null(farm.ControllerHandler.GetEntityController(horse));
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information.Contains("has been killed by"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Reopening the village after a visit must not register the farm's feeder or training post
        /// a second time.
        /// </summary>
        [Fact]
        public void TheFarmsFeedersAndTrainingSpotsAreCountedOncePerVisit()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = VisitFarm();
                EndMissionAndScenes();
                OpenVillage();

                Assert.Single(farm.HusbandryHandler.GetAllConsumer());
                Assert.Single(farm.HusbandryHandler.GetAllTraining());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        private static PropertyBoxAnimalHusbandry VisitFarm()
        {
            PropertyBoxAnimalHusbandry farm = OwnFarm();
            OpenVillage();
            return farm;
        }

        // The player's farm with a shelter (spots at -1.5/1.5, 32), a feeder (eat spots 3/5, 29) and a training post
        // (horse at -4, 30, trainer at -4, 28 and -2, 28), as build mode leaves them placed and saved.
        private static PropertyBoxAnimalHusbandry OwnFarm()
        {
            // The property is looked up through the current settlement's handlers, so the
            // settlement must be entered first.
            PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
            PropertyHandler handler = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.GetProperty<PropertyBoxAnimalHusbandry>() != null);
            // The owner is changed and the properties are synced before anything is placed on the
            // farm.
            handler.UpdateOwner(Hero.MainHero, false);
            HousingBehavior.Instance.SyncAllProperties();
            var farm = handler.GetProperty<PropertyBoxAnimalHusbandry>();
            Place(farm, "lic_shelter_horse", 0, 32);
            Place(farm, "lic_feeder_horse", 4, 28);
            Place(farm, "lic_training_horse", -4, 28);
            return farm;
        }

        /// <summary>
        /// Creates an empire_horse animal from the horse data of the given sex and adds it straight
        /// to the farm, without going through the menu.
        /// </summary>
        private static AnimalSaveable AddHorse(PropertyBoxAnimalHusbandry farm, bool female)
        {
            var horse = new AnimalSaveable(AnimalData.GetAnimalData(AnimalSaveable.EnumAnimalType.Horse, female), "empire_horse", true);
            farm.AddNewAnimal(horse);
            return horse;
        }

        /// <summary>
        /// A stockbreeder and a full feeder keep starvation out of the long day-passing tests;
        /// Single needs the one feeder OwnFarm placed.
        /// </summary>
        private static void Feed(PropertyBoxAnimalHusbandry farm)
        {
            farm.Employees.Add(new Employee("village_woman_empire", Employee.EnumRole.Stockbreeder));
            farm.GetAllConsumerSaveable().Single().RefillMax();
        }

        private static void OpenVillage() => OpenLocation("village_1", "village_center");

        // A path of the village scene beside the farm: a scene object whose children are waypoints (check points).
        private static void AddWaypoints(Scene scene, Vec3[] points)
        {
            var path = new GameEntity("path");
            path.AddTag("moveable_prefab_lic");
            path.AddTag(DynamicGameEntity.MISSION_TARGET_TAG);
            // The path is framed at the first point and each waypoint relative to it, so every
            // waypoint's global position equals its given point.
            var pathFrame = new MatrixFrame(Mat3.Identity, points[0]);
            path.SetFrame(ref pathFrame);
            scene.AddEntity(path);
            foreach (Vec3 point in points)
            {
                var waypoint = new GameEntity("waypoint");
                var frame = new MatrixFrame(Mat3.Identity, point - points[0]);
                waypoint.SetFrame(ref frame);
                path.AddChild(waypoint);
                // Each waypoint carries a MissionTarget of type CheckPoint, which the horses' path
                // is expected to use.
                waypoint.AddScriptComponent(new MissionTarget { TargetType = MissionTarget.EnumTargetType.CheckPoint }, true);
            }
        }

        // The player uses the farm's banner and clicks its manage button.
        private static AnimalHusbandryMenuVM OpenMenu()
        {
            // The farm's banner is told apart by its position; Single fails if no banner, or more
            // than one, stands there.
            PropertyBannerInfo banner = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<PropertyBannerInfo>())
                .Single(b => b != null && b.GameEntity.GlobalPosition == new Vec3(-7, 23, 0));
            Agent.Main.UseGameObject(banner.StandingPoints[0]);
            Mission.Current.Tick(0.1f);
            var buildMenu = Movie<BuildMenuVM>("BuildMenu");
            // First picks the ManageAnimalHusbandry button from either button list, then returns
            // the husbandry menu that the click opens.
            buildMenu.ButtonSpriteList.Concat(buildMenu.ButtonTabList).First(b => b.ButtonActionData.BuildAction == BuildAction.ManageAnimalHusbandry).ExecuteClickProcess();
            return Movie<AnimalHusbandryMenuVM>("AnimalHusbandryMenu");
        }

        private static HousingInfoVM HousingInfo()
        {
            // Works from the campaign's game menu, so the caller must have ended the mission
            // first.
            Campaign.Current.GameMenuManager.ChooseOption("housing_infos");
            return Movie<HousingInfoVM>("HousingInfo");
        }

        /// <summary>
        /// Clicks the one button with this label; Single fails if none or several match.
        /// </summary>
        private static void Click(IEnumerable<ManageButtonVM> buttons, string label) => buttons.Single(b => b.LabelText == label).ExecuteClickProcess();

        /// <summary>
        /// The first employee button opens two inquiries in a row: the role, then the villager to
        /// hire.
        /// </summary>
        private static void Hire(AnimalHusbandryMenuVM menu, Employee.EnumRole role, string villagerId)
        {
            menu.EmployeeButtonVMs[0].ExecuteClickProcess();
            Choose(role);
            Choose(villagerId);
        }

        /// <summary>
        /// Passes only enabled elements whose identifier equals the argument, so choosing a
        /// disabled option sends an empty list.
        /// </summary>
        private static void Choose(object identifier)
        {
            var inquiry = MBInformationManager.PendingMultiSelectionInquiry;
            inquiry.AffirmativeAction(inquiry.InquiryElements.Where(e => e.IsEnabled && e.Identifier.Equals(identifier)).ToList());
        }

        /// <summary>
        /// Uses the feeder's first standing point and ticks once so the use takes effect.
        /// </summary>
        private static void UseFeeder(Feeder feeder)
        {
            Agent.Main.UseGameObject(feeder.StandingPoints[0]);
            Mission.Current.Tick(0.1f);
        }


        private static ItemObject Item(string id) => ItemsHandler.GetItemObject(id);
    }
}
