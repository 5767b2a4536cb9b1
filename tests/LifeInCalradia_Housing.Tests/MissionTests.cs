/*
 * Checks how the housing module behaves inside missions. Each test loads the module, starts a
 * campaign and gives the player a property in a settlement. It then fills named scenes through
 * Scene.Contents callbacks, opens a location, and checks what the mission laid out, spawned or
 * allowed. The current campaign, mission, scene contents and Settings are global, so every test
 * that changes a setting restores it and calls EndMissionAndScenes in a finally block. Scene
 * contents are registered before OpenLocation builds the scene. Passages are found by tags shaped
 * like spawn_player_<location id>_<n> and crossed by having the main agent use their
 * PassageUsePoint.
 */
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using SandBox.Objects;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class MissionTests
    {
        /// <summary>
        /// Opening the town center should place two property location entities, a banner and the
        /// house passage, hide only the marker entity inside the yard, respawn the saved chest and
        /// leave the player at sp_player.
        /// </summary>
        [Fact]
        public void EnteringTheTownCenterLaysOutThePropertiesAndSpawnsThePlayersSavedObjects()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyHandler house = EnterWithOwnHouse("town_1");
                var yard = house.GetAllProperty().OfType<PropertyBox>().First();
                yard.GameEntitySaveables.Add(new DynamicGameEntitySaveable { Prefab = "lic_chest", Transform = new Transform(Frame(22, 18)) });
                Scene.Contents["empire_town_a"] = scene =>
                {
                    AddEntity(scene, "sp_player", Frame(0, 0));
                    // Both entities carry the delete_prefab_lic tag but lie on opposite sides. The
                    // assertions expect only the one at (21, 15), next to the player's yard, to be
                    // hidden, and the one at (-21, 15) to stay visible.
                    AddEntity(scene, "delete_prefab_lic", Frame(21, 15), "fence_in_yard");
                    AddEntity(scene, "delete_prefab_lic", Frame(-21, 15), "fence_at_tavern");
                };

                OpenLocation("town_1", "center");

                Scene missionScene = Mission.Current.Scene;
                Assert.Equal(2, missionScene.AllEntities().Count(e => e.HasScriptOfType<GameEntityLocation>()));
                Assert.Contains(house.EntityLocation.EntityBoxes, b => b.HousingLinked == "lic_town_house_1");
                Assert.Contains(missionScene.AllEntities(), e => e.Name == "gonfalon_banner" && e.GlobalPosition == new Vec3(15, 11, 0));
                GameEntity passage = missionScene.FindEntityWithTag("spawn_player_lic_town_house_1_1");
                // The passage is compared through its Root, so the expected (20, 4) is the
                // position of the top entity the tag entity hangs under.
                Assert.Equal(new Vec3(20, 4, 0), passage.Root.GlobalPosition);
                Assert.False(missionScene.GetFirstEntityWithName("fence_in_yard").GetVisibilityExcludeParents());
                Assert.True(missionScene.GetFirstEntityWithName("fence_at_tavern").GetVisibilityExcludeParents());
                GameEntity chest = missionScene.AllEntities().Single(e => e.HasScriptOfType<GameEntityChest>());
                Assert.Equal(new Vec3(22, 18, 0), chest.GlobalPosition);
                // The housing layout doesn't move the player's spawn: the agent still stands on
                // sp_player at the origin.
                Assert.Equal(new Vec3(0, 0, 0), Agent.Main.Position);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// A level 2 house opens the level's interior scene. The player arrives at the
        /// spawn_player_1 entity whose number matches passage _1, then leaves through it and lands
        /// on the town-side passage.
        /// </summary>
        [Fact]
        public void ThePlayerWalksIntoTheirHouseAtTheChosenPassageAndBackOutAtIt()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                var house = (PropertyLocation)EnterWithOwnHouse("town_1").MainProperty;
                house.Level = 2;
                Scene.Contents["empire_town_a"] = scene => AddEntity(scene, "sp_player", Frame(0, 0));
                Scene.Contents["empire_house_a_interior_lic"] = scene =>
                {
                    AddEntity(scene, "sp_player", Frame(0, 0));
                    AddEntity(scene, "spawn_player_1", Frame(3, 1)).AddScriptComponent(new PassageUsePoint(), true);
                    AddEntity(scene, "spawn_player_12", Frame(9, 1)).AddScriptComponent(new PassageUsePoint(), true);
                };
                OpenLocation("town_1", "center");
                Mission.Current.Tick(0.5f);

                Agent.Main.UseGameObject(Mission.Current.Scene.FindEntityWithTag("spawn_player_lic_town_house_1_1").GetFirstScriptOfType<PassageUsePoint>());

                Assert.Equal("empire_house_a_interior_lic", Mission.Current.SceneName);
                Assert.Equal(2, ((OpenedCampaignMission)CampaignMission.Current).UpgradeLevel);
                Assert.Equal("lic_town_house_1", CampaignMission.Current.Location.StringId);
                Assert.Equal(new Vec3(3, 1, 0), Agent.Main.Position);
                Assert.False(Mission.Current.Scene.FindEntityWithTag("spawn_player_12").HasScriptOfType<PassageUsePoint>());
                // After the switch no pending NextLocation is left on the game menu manager.
                Assert.Null(Campaign.Current.GameMenuManager.NextLocation);

                Agent.Main.UseGameObject(Mission.Current.Scene.FindEntityWithTag("spawn_player_1").GetFirstScriptOfType<PassageUsePoint>());

                Assert.Equal("empire_town_a", Mission.Current.SceneName);
                // The return position is read from the passage entity in the freshly loaded town
                // scene, not from a fixed value.
                Assert.Equal(Mission.Current.Scene.FindEntityWithTag("spawn_player_lic_town_house_1_1").GlobalPosition, Agent.Main.Position);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// In a village the module itself opens the location behind the passage and records where
        /// the player came from, leaving both menu manager locations empty.
        /// </summary>
        [Fact]
        public void InAVillageTheModuleOpensThePendingLocationItself()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                EnterWithOwn<PropertyMine>("village_1");
                Scene.Contents["empire_mine_a_interior_lic"] = scene => GameEntity.Instantiate(scene, "mine_rock_lic", Frame(2, 2));
                OpenLocation("village_1", "village_center");

                Agent.Main.UseGameObject(Mission.Current.Scene.FindEntityWithTag("spawn_player_lic_village_mine_1_1").GetFirstScriptOfType<PassageUsePoint>());

                Assert.Equal("empire_mine_a_interior_lic", Mission.Current.SceneName);
                Assert.Equal("village_center", HousingBehavior.Instance.MissionHandler.Navigation.PreviousLocationId);
                Assert.Null(Campaign.Current.GameMenuManager.NextLocation);
                Assert.Null(Campaign.Current.GameMenuManager.PreviousLocation);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// House access depends on ownership and state. Without a house it is refused without being
        /// disabled; with one, the player and a companion get in while a notable doesn't; a Damaged
        /// state makes it disabled with an explanation.
        /// </summary>
        [Fact]
        public void OnlyTheOwnerOfAnIntactHouseEntersAndOnlyValidOccupantsComeIn()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
            var access = new DefaultSettlementAccessModel();
            Location houseLocation = LocationComplex.Current.GetLocationWithId("lic_town_house_1");
            LocationCharacter companion = Character("companion_1"), notable = Character("notable_artisan_1");

            Assert.False(access.CanMainHeroAccessLocation(Settlement.CurrentSettlement, "lic_town_house_1", out bool disabled, out _));
            // disabled false on a refusal means the entry is refused outright rather than shown as
            // unavailable.
            Assert.False(disabled);
            Assert.False(houseLocation.CanAIEnter(companion));

            Property house = EnterWithOwnHouse("town_1").MainProperty;
            Assert.True(access.CanMainHeroAccessLocation(Settlement.CurrentSettlement, "lic_town_house_1", out disabled, out _));
            Assert.True(houseLocation.CanAIEnter(companion));
            Assert.False(houseLocation.CanAIEnter(notable));
            Assert.True(LocationComplex.Current.GetLocationWithId("tavern").CanAIEnter(notable));

            house.AddState(Property.EnumState.Damaged);
            // Adding Damaged to an owned house flips access back to refused, now with disabled set
            // and a reason naming the state.
            Assert.False(access.CanMainHeroAccessLocation(Settlement.CurrentSettlement, "lic_town_house_1", out disabled, out TextObject explanation));
            Assert.True(disabled);
            Assert.Equal("This house is not available: damaged.", explanation.ToString());
        }

        /// <summary>
        /// Inside the house, the setting decides the equipment of both the player and the
        /// companion. No mount spawns indoors, and the companion is found by id and cleared when
        /// the mission ends.
        /// </summary>
        [Fact]
        public void AnIndoorLocationSpawnsItsCharactersInTheSettingsEquipmentAndFindsThemById()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // The setting is global, so its value is kept here and restored in the finally block.
            bool civilianInTown = Settings.CivilianEquipmentInTown;
            try
            {
                Settings.CivilianEquipmentInTown = true;
                EnterWithOwnHouse("town_1");
                Location houseLocation = LocationComplex.Current.GetLocationWithId("lic_town_house_1");
                LocationCharacter companion = new LocationCharacter(Hero.FindFirst(h => h.StringId == "companion_1").CharacterObject, "sp_companion", useCivilianEquipment: false);
                houseLocation.AddCharacter(companion);
                Hero.MainHero.CivilianEquipment[EquipmentIndex.Horse] = new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>("empire_horse"));

                OpenLocation("town_1", "lic_town_house_1");

                Assert.Same(Hero.MainHero.CivilianEquipment, Agent.Main.SpawnEquipment);
                Assert.False(Agent.Main.HasMount);
                Agent companionAgent = Mission.Current.Agents.Single(a => a.Character == companion.Character);
                Assert.Same(companion.Character.HeroObject.CivilianEquipment, companionAgent.SpawnEquipment);
                // The lookup agent is built from a new CharacterObject that only shares the id, so
                // FindCharacter has to match on the id, not on object identity.
                Assert.Same(companion, LocationComplex.Current.FindCharacter(new Agent(new CharacterObject("companion_1"))));
                Mission.Current.Tick(0.5f);
                Mission.Current.EndMission();
                // Ending the mission empties the house location's character list.
                Assert.Empty(houseLocation.GetCharacterList());
            }
            finally
            {
                Settings.CivilianEquipmentInTown = civilianInTown;
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// With ActiveHorseInTown off, a castle spawns the player in civilian equipment and
        /// mounted. A town spawns them in battle equipment and on foot.
        /// </summary>
        [Fact]
        public void ThePlayerSpawnsWithTheEquipmentAndHorseTheSettingsGiveEachSettlementKind()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            bool horseInTown = Settings.ActiveHorseInTown;
            try
            {
                Settings.ActiveHorseInTown = false;
                Hero.MainHero.CivilianEquipment[EquipmentIndex.Horse] = new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>("empire_horse"));
                // The same horse sits in both equipment sets, so only the settlement kind and the
                // setting decide whether a mount spawns.
                Hero.MainHero.BattleEquipment[EquipmentIndex.Horse] = Hero.MainHero.CivilianEquipment.Horse;
                PlayerEncounter.EnterSettlement(SettlementOf("castle_1"));
                OpenLocation("castle_1", "center");
                Assert.Same(Hero.MainHero.CivilianEquipment, Agent.Main.SpawnEquipment);
                Assert.True(Agent.Main.HasMount);
                Mission.Current.EndMission();
                // The castle encounter is closed before the town is entered.
                PlayerEncounter.LeaveSettlement();

                PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
                OpenLocation("town_1", "center");
                Assert.Same(Hero.MainHero.BattleEquipment, Agent.Main.SpawnEquipment);
                Assert.False(Agent.Main.HasMount);
            }
            finally
            {
                Settings.ActiveHorseInTown = horseInTown;
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Entering the mine leaves the village horse behind. On the way back the player is on foot
        /// and a separate horse agent with the same creation key stands where the player first
        /// spawned, (5, 5).
        /// </summary>
        [Fact]
        public void AVillageHorseLeftOutsideIsRespawnedUnderItsKeyOnReturn()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                EnterWithOwn<PropertyMine>("village_1");
                Hero.MainHero.BattleEquipment[EquipmentIndex.Horse] = new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>("empire_horse"));
                Scene.Contents["empire_village_a"] = scene => AddEntity(scene, "sp_player", Frame(5, 5));
                Scene.Contents["empire_mine_a_interior_lic"] = scene =>
                {
                    GameEntity.Instantiate(scene, "mine_rock_lic", Frame(2, 2));
                    AddEntity(scene, "spawn_player_1", Frame(3, 1)).AddScriptComponent(new PassageUsePoint(), true);
                };
                OpenLocation("village_1", "village_center");
                Assert.Same(Hero.MainHero.BattleEquipment, Agent.Main.SpawnEquipment);
                // The key is read from the mount spawned at the village center and is compared
                // after the round trip.
                string horseKey = Agent.Main.MountAgent.HorseCreationKey;

                Agent.Main.UseGameObject(Mission.Current.Scene.FindEntityWithTag("spawn_player_lic_village_mine_1_1").GetFirstScriptOfType<PassageUsePoint>());
                Assert.False(Agent.Main.HasMount);
                Agent.Main.UseGameObject(Mission.Current.Scene.FindEntityWithTag("spawn_player_1").GetFirstScriptOfType<PassageUsePoint>());

                Assert.Equal("empire_village_a", Mission.Current.SceneName);
                Assert.False(Agent.Main.HasMount);
                Agent horse = Mission.Current.Agents.Single(a => !a.IsHuman);
                Assert.Equal(horseKey, horse.HorseCreationKey);
                Assert.Equal(new Vec3(5, 5, 0), horse.Position);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// A location with no housing setup, reached after a house mission, must not keep housing
        /// state: the handler reports an invalid mission, no PropertyMission behavior is added and
        /// the mounted spawn is kept.
        /// </summary>
        [Fact]
        public void AMissionInASceneWithoutHousingLeavesTheGamesSpawnUntouched()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                Hero.MainHero.BattleEquipment[EquipmentIndex.Horse] = new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>("empire_horse"));
                EnterWithOwnHouse("town_1");
                // The house mission runs first so that the arena check shows the handler state
                // being reset rather than never set.
                OpenLocation("town_1", "lic_town_house_1");
                Mission.Current.EndMission();

                OpenLocation("town_1", "arena");

                Assert.False(HousingBehavior.Instance.MissionHandler.IsValidMission);
                Assert.Null(Mission.Current.GetMissionBehavior<PropertyMission>());
                Assert.True(Agent.Main.HasMount);
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        /// <summary>
        /// Looks up the hero by string id; FindFirst returning no hero would make the
        /// CharacterObject access throw.
        /// </summary>
        private static LocationCharacter Character(string heroId) => new LocationCharacter(Hero.FindFirst(h => h.StringId == heroId).CharacterObject);

        private static PropertyHandler EnterWithOwnHouse(string settlementId) => EnterWithOwn<PropertyHouse>(settlementId);

        /// <summary>
        /// Frames have an identity rotation and z = 0, so positions can be compared as Vec3(x, y,
        /// 0).
        /// </summary>
        private static MatrixFrame Frame(float x, float y) => new MatrixFrame(Mat3.Identity, new Vec3(x, y, 0));

        /// <summary>
        /// Entities are found by tag in these tests, and the name is only set where a test looks
        /// one up by name. The frame is applied before the entity is added to the scene.
        /// </summary>
        private static GameEntity AddEntity(Scene scene, string tag, MatrixFrame frame, string name = "")
        {
            var entity = new GameEntity(name);
            entity.AddTag(tag);
            entity.SetFrame(ref frame);
            scene.AddEntity(entity);
            return entity;
        }
    }
}
