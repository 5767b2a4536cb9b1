// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the mission agent handler (spawning the player, location characters and wandering agents, with mounts) and passages with their use points.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace SandBox.Missions.MissionLogics
{
    public partial class MissionAgentHandler : MissionBehavior
    {
        private readonly Dictionary<LocationCharacter, Agent> _spawnedCharacters = new Dictionary<LocationCharacter, Agent>();

        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Logic;

        private Mission CurrentMission => Mission ?? Mission.Current;

        // Spawns, at a random entity tagged with the character's spawn tag, a location character not yet in the mission.
        public Agent SpawnLocationCharacter(LocationCharacter locationCharacter, bool simulateAgentAfterSpawn)
        {
            // The simulateAgentAfterSpawn argument is never read in this stub, whereas the game's
            // handler acts on it.
            if (locationCharacter == null)
                return null;
            if (_spawnedCharacters.TryGetValue(locationCharacter, out Agent spawned) && CurrentMission?.Agents.Contains(spawned) == true)
                return spawned;
            return SpawnWanderingAgent(locationCharacter, SpawnFrame(locationCharacter.SpawnTag, true), true);
        }

        // Spawns every character of the current campaign mission's location that has no agent yet.
        public void SpawnLocationCharacters()
        {
            Location location = CampaignMission.Current?.Location;
            if (location == null)
                return;
            foreach (LocationCharacter locationCharacter in location.GetCharacterList())
                SpawnLocationCharacter(locationCharacter, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnPlayer(bool civilianEquipment = false, bool noHorses = false, bool noWeapon = false, bool wieldInitialWeapons = false, bool isStealth = false, string spawnTag = "")
        {
            // Only civilianEquipment, noHorses and spawnTag take effect in this stub; noWeapon,
            // wieldInitialWeapons and isStealth are ignored, whereas the game's handler applies
            // them when it spawns the player.
            Hero hero = Hero.MainHero;
            Equipment equipment = hero == null ? new Equipment() : civilianEquipment ? hero.CivilianEquipment : hero.BattleEquipment;
            var agent = new Agent(CharacterObject.PlayerCharacter, equipment, true);
            PlaceAndAdd(agent, SpawnFrame(string.IsNullOrEmpty(spawnTag) ? "sp_player" : spawnTag, false), noHorses);
            if (CurrentMission != null)
                CurrentMission.MainAgent = agent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Agent SpawnWanderingAgent(LocationCharacter locationCharacter, MatrixFrame spawnPointFrame, bool noHorses = true)
        {
            Hero hero = locationCharacter.Character?.HeroObject;
            Equipment equipment = hero == null ? new Equipment() : locationCharacter.UseCivilianEquipment ? hero.CivilianEquipment : hero.BattleEquipment;
            var agent = new Agent(locationCharacter.Character, equipment, true);
            PlaceAndAdd(agent, spawnPointFrame, noHorses);
            _spawnedCharacters[locationCharacter] = agent;
            return agent;
        }

        private void PlaceAndAdd(Agent agent, MatrixFrame frame, bool noHorses)
        {
            Vec3 position = frame.origin;
            Vec2 direction = frame.rotation.f.AsVec2;
            agent.SetInitialFrame(ref position, ref direction);
            agent.AddComponent(new CampaignAgentComponent(agent));
            Mission mission = CurrentMission;
            if (mission == null)
                return;
            mission.AddAgent(agent);
            EquipmentElement horse = agent.SpawnEquipment.Horse;
            if (!noHorses && !horse.IsEmpty)
                mission.SpawnMountFor(agent, horse, agent.SpawnEquipment.GetEquipmentFromSlot(EquipmentIndex.HorseHarness));
        }

        private MatrixFrame SpawnFrame(string tag, bool randomEntity)
        {
            Scene scene = CurrentMission?.Scene;
            if (scene == null || string.IsNullOrEmpty(tag))
                return MatrixFrame.Identity;
            List<GameEntity> entities = scene.FindEntitiesWithTag(tag).ToList();
            if (entities.Count == 0)
                return MatrixFrame.Identity;
            return entities[randomEntity ? MBRandom.RandomInt(0, entities.Count) : 0].GetGlobalFrame();
        }
    }
}

namespace SandBox.Objects
{
    public partial class PassageUsePoint : StandingPoint
    {
        public string ToLocationId { get; set; }
        public Location ToLocation => string.IsNullOrEmpty(ToLocationId) ? null : LocationComplex.Current?.GetLocationWithId(ToLocationId);
    }
}

namespace SandBox.Objects.Usables
{
    public partial class Passage : UsableMachine
    {
        // The passage's use point: among its standing points, or else on its entity's descendants.
        public PassageUsePoint PassageUsePoint => StandingPoints.OfType<PassageUsePoint>().FirstOrDefault() ?? FindUsePoint(GameEntity);
        public Location ToLocation => PassageUsePoint?.ToLocation;

        public override string GetDescriptionText(GameEntity gameEntity = null) => ToLocation?.Name?.ToString() ?? string.Empty;

        public override TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject) => usableGameObject?.ActionMessage ?? TextObject.Empty;

        private static PassageUsePoint FindUsePoint(GameEntity entity)
        {
            if (entity == null)
                return null;
            foreach (GameEntity child in entity.GetChildren())
            {
                PassageUsePoint usePoint = child.GetFirstScriptOfType<PassageUsePoint>() ?? FindUsePoint(child);
                if (usePoint != null)
                    return usePoint;
            }
            return null;
        }
    }
}
