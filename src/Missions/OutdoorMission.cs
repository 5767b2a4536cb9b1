/*
 * Drives the outdoor housing mission. The constructor registers an AnimalMission for the current
 * properties and lets every property handler process the scene's location entities. It then runs
 * the base instantiation pipeline, whose overridden hooks first add the moveable prefabs recorded
 * for the exterior scene and then hand the tagged moveable entities to the entity boxes the
 * handlers collected. At the settlement center, mounts of the player's group are recorded on the
 * shared MissionHandler when a new mission starts and respawned from those records on later
 * entries.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Patches;
using SandBox.Objects.Usables;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Missions;

public class OutdoorMission : PropertyMission
{
    private readonly ExteriorScene _exteriorScene;
    /// <summary>
    /// Filled by the property handlers through a ref argument during InitializeLocations and read
    /// later in SyncSceneGameEntities.
    /// </summary>
    private List<GameEntityBox> _entityBoxes = new();

    public OutdoorMission(Mission mission, SettlementNavigation navigation, Location location,
        SettlementHousing settlementHousing) : base(mission, navigation, location, settlementHousing)
    {
        _exteriorScene = SettlementHousing.GetExteriorScene();
        mission.AddMissionBehavior(new AnimalMission(CurrentProperties));
        // Must run before InstantiateDynamicGameEntities. That call reaches
        // AfterDynamicEntitiesInstantiate, which needs _entityBoxes already filled, and
        // BeforeDynamicSaveableInstantiate, which reads the _exteriorScene set above.
        InitializeLocations(mission);
        InstantiateDynamicGameEntities(mission.Scene);
    }

    public override void BeforeDynamicSaveableInstantiate(Scene scene)
    {
        base.BeforeDynamicSaveableInstantiate(scene);
        InstantiateMoveable(scene);
    }

    private void InitializeLocations(Mission mission)
    {
        var existingEntitiesLocation = GetGameEntityLocations(mission.Scene);
        var existingUsablePassage = new List<GameEntity>();
        // Entities tagged "delete_prefab_lic" are gathered only when some handler has a volume box
        // in the scene; otherwise the handlers receive an empty list.
        if (SettlementHousing.PropertyHandlers.Any(p => p.HasVolumeBoxInScene))
            existingUsablePassage = mission.Scene.FindEntitiesWithTag("delete_prefab_lic").ToList();

        foreach (var p in SettlementHousing.PropertyHandlers)
            p.OnMissionInit(mission, BuildMisssion, ref _entityBoxes, ref existingUsablePassage, existingEntitiesLocation);

        ClearInvalidLocation(mission, existingEntitiesLocation);
    }

    private List<GameEntityLocation> GetGameEntityLocations(Scene scene)
    {
        var gameEntities = new List<GameEntityLocation>();
        var entities = new List<GameEntity>();
        scene.GetAllEntitiesWithScriptComponent<GameEntityLocation>(ref entities);
        foreach (var entity in entities)
            if (entity.HasScriptOfType<GameEntityLocation>())
            {
                var gameEntity = entity.GetFirstScriptOfType<GameEntityLocation>();
                gameEntity.IsInstantiateByScene = true;
                gameEntities.Add(gameEntity);
            }

        return gameEntities;
    }

    private void ClearInvalidLocation(Mission mission, List<GameEntityLocation> existingEntitiesLocation)
    {
        // Unless debug display is on, each scene-placed location is cleared after the handlers
        // have used it; in debug mode they stay.
        if (!Settings.DisplayMissionDebug)
            foreach (var entityLocation in existingEntitiesLocation)
                entityLocation.ClearEntityLocation(mission);
    }

    private void InstantiateMoveable(Scene scene)
    {
        if (_exteriorScene.GameEntities.Count > 0)
            for (var i = _exteriorScene.GameEntities.Count - 1; i >= 0; i--)
            {
                var gameEntityXml = _exteriorScene.GameEntities[i];
                var selectItem = ItemsHandler.GetBuildPrefabItemByPrefabName(gameEntityXml.Prefab, true);
                var canInstantiate = false;
                if (selectItem != null)
                {
                    var gameEntityMoveable = GameEntityMoveable.InstantiateByBuildPrefab(scene, selectItem, false);
                    if (gameEntityMoveable != null)
                    {
                        canInstantiate = true;
                        gameEntityMoveable.InitializeFromDynamicGameEntityXml(gameEntityXml);
                        if (gameEntityMoveable.GameEntity.HasScriptOfType<GameEntityGroup>())
                        {
                            var gameEntityGroup = gameEntityMoveable.GameEntity.GetFirstScriptOfType<GameEntityGroup>();
                            // Applies the saved group index to the group's visibility.
                            gameEntityGroup?.SetVisibilityIndex(gameEntityXml.IndexGroup);
                        }

                        SettlementHousing.TryAddMoveable(gameEntityMoveable);
                    }
                }

                if (!canInstantiate)
                    _exteriorScene.GameEntities.RemoveAt(i);
            }
    }

    public override void AfterDynamicEntitiesInstantiate(Scene scene)
    {
        base.AfterDynamicEntitiesInstantiate(scene);
        SyncSceneGameEntities(scene);
    }

    public override void AfterStart()
    {
        base.AfterStart();
        // base.AfterStart has already rebuilt MainAgents, which InitHorsesSpawnInfos reads.
        if (Navigation.IsCurrentLocationCenter()) HandleHorsesSpawn();
    }

    private void HandleHorsesSpawn()
    {
        var missionHandler = HousingBehavior.Instance.MissionHandler;
        // A new mission records the group's mounts; any other state respawns whatever was recorded
        // earlier.
        if (missionHandler.MissionState == MissionHandler.EnumMissionState.NewMission)
        {
            InitHorsesSpawnInfos();
        }
        else
        {
            if (missionHandler.HorsesSpawn.Count > 0)
                SpawnHorses();
        }
    }

    private void InitHorsesSpawnInfos()
    {
        var missionHandler = HousingBehavior.Instance.MissionHandler;
        missionHandler.HorsesSpawn.Clear();
        foreach (var agent in MainAgents)
            if (agent.HasMount)
                missionHandler.HorsesSpawn.Add(new HorseSpawn(agent));
    }

    private void SpawnHorses()
    {
        foreach (var horseSpawn in HousingBehavior.Instance.MissionHandler.HorsesSpawn)
        {
            var horseRosterElement = new ItemRosterElement(horseSpawn.Horse, 1, null);
            var harnessRoster = new ItemRosterElement(horseSpawn.Harness, 1, null);
            // The key is set on the patch's static field for each horse spawned and reset to empty
            // after the loop, so no horse created outside this loop sees a leftover key.
            CreateHorseAgentFromRosterElementsPatch.HorseCreationKey = horseSpawn.HorseCreationKey;
            // Copied to locals because SpawnMonster takes position and direction by ref.
            var position = horseSpawn.Position;
            var direction = horseSpawn.Direction;
            horseSpawn.HorseAgent = Mission.Current.SpawnMonster(horseRosterElement, harnessRoster, ref position, ref direction, -1);
        }

        CreateHorseAgentFromRosterElementsPatch.HorseCreationKey = string.Empty;
    }

    private void UpdateHorsesPosition()
    {
        foreach (var horseSpawn in HousingBehavior.Instance.MissionHandler.HorsesSpawn)
            horseSpawn.UpdatePosition();
    }

    private void SyncSceneGameEntities(Scene scene)
    {
        if (_entityBoxes.Count > 0)
        {
            var moveableEntities = scene.FindEntitiesWithTag("moveable_prefab_lic").ToList();
            foreach (var entityBox in _entityBoxes)
                entityBox.SetMoveableGameEntities(ref moveableEntities);
        }
    }

    protected override void OnEndMission()
    {
        base.OnEndMission();
        // Runs after base cleanup, so each record gets its UpdatePosition call before a later,
        // non-new mission reads it in SpawnHorses.
        UpdateHorsesPosition();
    }
}
