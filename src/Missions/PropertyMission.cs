/*
 * Serves as the base mission behavior for housing missions on a settlement location. The
 * constructor collects the location's properties, creates a BuildMisssion wired to this class's
 * remove and save callbacks and adds it to the mission. Subclasses then call
 * InstantiateDynamicGameEntities, a three-step pipeline whose first and last steps are virtual
 * hooks they extend. AfterStart sets ambient sound, marks unauthorized agents, gathers the
 * player's group, places it at the recorded spawn point and initializes entity controllers, in
 * that order. Player placement and removal come back through the callbacks, which keep property
 * saveables and inventory counts in step, and mission end clears the moveables cache and lets each
 * property clean up.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using SandBox;
using SandBox.GauntletUI.Missions;
using SandBox.Missions.MissionLogics;
using SandBox.Objects;
using SandBox.Objects.Usables;
using SandBox.View.Missions;
using SandBox.ViewModelCollection.Missions.NameMarker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;

namespace LifeInCalradia_Housing.Missions;

public class PropertyMission : MissionBehavior
{
    /// <summary>
    /// Holds the player and followers. It stays empty until InitMainAgents rebuilds it during
    /// AfterStart, so subclasses can only rely on it after calling base.AfterStart.
    /// </summary>
    public List<Agent> MainAgents = new();
    public readonly SettlementNavigation Navigation;
    /// <summary>
    /// Created only when debug display is on; otherwise it is null, and the debug branches of the
    /// callbacks treat null as failure.
    /// </summary>
    private readonly EditSceneHandler _editSceneHandler;
    public readonly BuildMisssion BuildMisssion;
    public readonly Location Location;
    public readonly SettlementHousing SettlementHousing;
    public readonly List<Property> CurrentProperties;

    public override MissionBehaviorType BehaviorType => MissionBehaviorType.Other;

    public PropertyMission(Mission mission, SettlementNavigation navigation, Location location,
        SettlementHousing settlementHousing)
    {
        Navigation = navigation;
        Location = location;
        SettlementHousing = settlementHousing;
        CurrentProperties = SettlementHousing.GetAllPropertyByLocationId(Location.StringId);
        BuildMisssion = new BuildMisssion(CurrentProperties, OnRemoveDynamicGameEntity, OnSaveDynamicGameEntity);
        if (Settings.DisplayMissionDebug)
            _editSceneHandler = new EditSceneHandler(BuildMisssion, Location, SettlementHousing);
        mission.AddMissionBehavior(BuildMisssion);
        mission.DoesMissionRequireCivilianEquipment = Navigation.IsCivilianMission();
    }

    public void InstantiateDynamicGameEntities(Scene scene)
    {
        BeforeDynamicSaveableInstantiate(scene);
        InstantiateSaveable(scene);
        AfterDynamicEntitiesInstantiate(scene);
    }

    /// <summary>
    /// InitMainAgents must run before CheckAndTeleportAgents, which moves only the agents in
    /// MainAgents.
    /// </summary>
    public override void AfterStart()
    {
        base.AfterStart();
        HandleSoundAmbiant();
        SetUnauthorizedAgents();
        InitMainAgents();
        CheckAndTeleportAgents();
        InitializeAllEntitiesController();
    }

    private void HandleSoundAmbiant()
    {
        // Heading to a center clears the ambient sound. Otherwise a house or a mine gets its
        // interior sound, and any other location keeps the current one.
        if (GlobalHelper.IsLocationCenter(Navigation.NextLocationId))
        {
            Campaign.Current.CurrentMenuContext.SetAmbientSound("");
            return;
        }

        if (GlobalHelper.IsLocationHouse(Location.StringId))
            Campaign.Current.CurrentMenuContext.SetAmbientSound("event:/mission/ambient/reverb/wood_interior");
        else if (GlobalHelper.IsLocationMine(Location.StringId))
            Campaign.Current.CurrentMenuContext.SetAmbientSound("event:/mission/ambient/area/interior/cave");
    }

    private void InitVanillaPassages()
    {
        if (Mission != null)
        {
            var passages = Mission.Scene.FindEntitiesWithTag("npc_passage").FindAllWithType<Passage>();
            foreach (var passage in passages)
                if (passage.ToLocation.StringId is "tavern"
                    || passage.ToLocation.StringId.Contains("house") && !passage.ToLocation.StringId.Contains("lic"))
                {
                    var property = SettlementHousing.GetPropertyByLocationId(passage.ToLocation.StringId);
                    if (property is PropertyLocation propertyLocation)
                    {
                        passage.GameEntity?.CreateAndAddScriptComponent("GameEntityPassage");
                        var gameEntityPassage = passage.GameEntity?.GetFirstScriptOfType<GameEntityPassage>();
                        if (gameEntityPassage != null)
                        {
                            gameEntityPassage.PassageNumber = "1";
                            gameEntityPassage.LocationStringId = passage.ToLocation.StringId;
                            propertyLocation.AddDynamicPassage(gameEntityPassage, false);
                        }
                    }
                }
        }
    }

    private void InitMainAgents()
    {
        MainAgents = new List<Agent>();
        for (var i = 0; i < Mission.Current.Agents.Count; i++)
        {
            var agent = Mission.Current.Agents[i];
            if (GlobalHelper.IsPlayerOrAgentFollower(agent))
                MainAgents.Add(agent);
        }

        CheckAccompanyingCharacter();
    }

    private void CheckAccompanyingCharacter()
    {
        // A null list is treated as empty. Each accompanying character is allowed into every
        // location and is added to this location unless it is already there.
        var accompanyingCharacters =
            PlayerEncounter.LocationEncounter.CharactersAccompanyingPlayer ?? new List<AccompanyingCharacter>();
        foreach (var accompanyingCharacter in accompanyingCharacters)
        {
            accompanyingCharacter.AllowEntranceToLocations(_ => true);
            if (!Location.ContainsCharacter(accompanyingCharacter.LocationCharacter))
                Location.AddCharacter(accompanyingCharacter.LocationCharacter);
        }
    }

    /// <summary>
    /// Subclasses override this to add entities before saved ones are instantiated; calling base
    /// keeps every property's own hook running.
    /// </summary>
    public virtual void BeforeDynamicSaveableInstantiate(Scene scene)
    {
        for (var i = 0; i < CurrentProperties.Count; i++)
            CurrentProperties[i].BeforeDynamicEntitiesInstantiate(scene);
    }

    private void InstantiateSaveable(Scene scene)
    {
        foreach (var property in CurrentProperties)
        {
            // Indices are gathered first and removed afterwards, since removing inside the loop
            // would shift later entries.
            var indexToDelete = new List<int>();
            for (var i = 0; i < property.GameEntitySaveables.Count; i++)
            {
                var dynamicGameEntitySaveable = property.GameEntitySaveables[i];
                if (dynamicGameEntitySaveable != null)
                {
                    var gameEntity = dynamicGameEntitySaveable.Instantiate(scene, property);
                    // An entry is dropped when it is null, or when it reports CanBeInstantiate yet
                    // produced no entity; in every other case it stays in the property's
                    // saveables.
                    if (gameEntity == null && dynamicGameEntitySaveable.CanBeInstantiate)
                    {
                        indexToDelete.Add(i);
                    }
                    else
                    {
                        SettlementHousing.TryAddMoveable(gameEntity);
                    }
                }
                else
                {
                    indexToDelete.Add(i);
                }
            }

            // Removing in descending order keeps the remaining indices valid: for [1, 3], index 3
            // goes first, then index 1.
            indexToDelete.Reverse();
            foreach (var i in indexToDelete)
                property.GameEntitySaveables.RemoveAt(i);
        }
    }

    public virtual void AfterDynamicEntitiesInstantiate(Scene scene)
    {
        for (var i = 0; i < CurrentProperties.Count; i++)
            CurrentProperties[i].AfterDynamicEntitiesInstantiate(scene);
    }

    private void CheckAndTeleportAgents()
    {
        // A null or empty spawn tag leaves the agents where the mission placed them.
        var currentSpawnPoint = HousingBehavior.Instance.MissionHandler.Navigation.GetSpawnCurrentPoint();
        if (string.IsNullOrEmpty(currentSpawnPoint)) return;
        foreach (var agent in MainAgents)
        {
            var spawnEntity = Mission.Current.Scene.FindEntityWithTag(currentSpawnPoint);
            if (spawnEntity != null)
            {
                var rotationMat = spawnEntity.GetGlobalFrame().rotation;
                // Every main agent gets the same frame: the spawn entity's position, facing
                // opposite its forward axis after a 180-degree turn about the up axis.
                rotationMat.RotateAboutUp(GlobalHelper.ConvertToRadians(180f));
                var position = spawnEntity.GlobalPosition;
                var direction = rotationMat.f.AsVec2;
                agent.SetInitialFrame(ref position, ref direction, false);
            }
        }
    }

    private void InitializeAllEntitiesController()
    {
        foreach (var property in CurrentProperties)
            property.InitializeEntitiesConroller();
    }

    private void SetUnauthorizedAgents()
    {
        // Only PropertyBox properties take part.
        foreach (var o in CurrentProperties)
            if (o is PropertyBox propertyBox)
                propertyBox.SetUnauthorizedAgents(Mission.Current.Agents);
    }

    public override void OnMissionTick(float dt)
    {
        base.OnMissionTick(dt);
        foreach (var o in CurrentProperties)
            o.OnMissionTick(dt);
        // Escape force-closes the housing layer while it is open.
        if (Input.IsKeyPressed(InputKey.Escape) && HousingBehavior.Instance.LayerManager.IsLayerOpen)
            HousingBehavior.Instance.LayerManager.ForceClose();
    }

    /// <summary>
    /// Called by BuildMisssion; it returns whether the removal was accepted and runs OnRemove only
    /// in that case.
    /// </summary>
    public virtual bool OnRemoveDynamicGameEntity(DynamicGameEntity dynamicGameEntity)
    {
        var result = false;
        if (dynamicGameEntity.IsDebug)
        {
            _editSceneHandler?.TryRemoveDynamicGameEntity(dynamicGameEntity);
            // In debug mode, success means only that an edit handler exists, not what
            // TryRemoveDynamicGameEntity did.
            result = _editSceneHandler != null;
        }
        else
        {
            // Any stops at the first property that removes the entity. The item then goes back to
            // inventory (+1), matching the -1 taken when a new entity is saved.
            if (CurrentProperties.Any(o => o.RemoveGameEntitySaveable(dynamicGameEntity)))
            {
                dynamicGameEntity.AddOrRemoveItemFromInventory(1);
                result = true;
            }
        }

        if (result) dynamicGameEntity.OnRemove();
        return result;
    }

    public virtual void OnSaveDynamicGameEntity(DynamicGameEntity dynamicGameEntity, bool isNewEntity)
    {
        // The helper prefab is updated before the validity check, so an invalid entity still has
        // its helper prefab added or removed before the save is skipped.
        dynamicGameEntity.AddOrRemoveInvalidHelperPrefab(Mission.Scene);
        if (!dynamicGameEntity.IsValid()) return;
        if (dynamicGameEntity.IsDebug)
        {
            // Without an edit handler, the fallback text is shown.
            var message = _editSceneHandler?.SaveDynamicGameEntityDebug(dynamicGameEntity) ?? "Error with EditSceneMission";
            TextHelper.DisplayMessage(message, false);
        }
        else
        {
            SaveDynamicGameEntity(dynamicGameEntity, isNewEntity);
        }
    }

    private void SaveDynamicGameEntity(DynamicGameEntity entity, bool isNewEntity)
    {
        // The first property whose CanPlaceGameEntity accepts the entity's position takes it.
        var property = CurrentProperties.Find(o => o.CanPlaceGameEntity(entity.GameEntity.GlobalPosition, entity));
        if (property != null)
        {
            // When an entity moves to another property, its saveable is removed from the old
            // property by UUID, so it is stored only once.
            if (entity.Property != null && entity.Property != property)
                entity.Property.GameEntitySaveables.RemoveAll(g => g.UUID == entity.UUID);
            property.AddDynamicGameEntity(entity, isNewEntity);
            if (isNewEntity)
                entity.AddOrRemoveItemFromInventory(-1);
        }
        else if (entity.Property != null)
        {
            var saveable = entity.Property.GameEntitySaveables.Find(g => g.UUID == entity.UUID);
            if (saveable != null)
            {
                var frame = saveable.Transform.GetMatrixFrame();
                entity.GameEntity.SetGlobalFrame(ref frame);
                TextHelper.DisplayQuickInformation(new TextObject("{=61ERU59K}Out of your property boundaries"), "", 5000);
            }
        }
    }

    public void UpdatePassageAndMarker(string locationId, string name)
    {
        UpdatePassagesName(locationId, name);
        UpdateMissionMaker(locationId, name);
    }

    /// <summary>
    /// Reads the view's private _dataSource field by reflection; if the field is missing or holds
    /// another type, nothing changes. The target whose IconType equals locationId is renamed, and
    /// values are refreshed even when no target matches.
    /// </summary>
    private void UpdateMissionMaker(string locationId, string name)
    {
        var missionGauntletNameMarkerView = Mission.GetMissionBehavior<MissionGauntletNameMarkerView>();
        if (missionGauntletNameMarkerView != null)
        {
            var field = typeof(MissionGauntletNameMarkerView).GetField("_dataSource",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (field?.GetValue(missionGauntletNameMarkerView) is MissionNameMarkerVM missionNameMarkerVm)
            {
                var missionNameMarkerTargetVm = missionNameMarkerVm.Targets.FirstOrDefault(t => t.IconType == locationId);
                if (missionNameMarkerTargetVm != null)
                    missionNameMarkerTargetVm.Name = name;
                missionNameMarkerVm.RefreshValues();
            }
        }
    }

    private void UpdatePassagesName(string locationId, string name)
    {
        // Every entity tagged with the location id that carries a PassageUsePoint gets the new
        // action text.
        foreach (var passageEntity in Mission.Scene.FindEntitiesWithTag(locationId))
        {
            var passageUsePoint = passageEntity.GetFirstScriptOfType<PassageUsePoint>();
            if (passageUsePoint != null)
            {
                passageUsePoint.ActionMessage = new TextObject(name);
            }
        }
    }

    public override void OnObjectUsed(Agent userAgent, UsableMissionObject usedObject)
    {
        // Only the main hero's use of a passage use point records the next passage number.
        if (GlobalHelper.IsMainHero(null, userAgent.Character?.StringId) && usedObject is PassageUsePoint passageUsePoint)
            Navigation.SetNextPassageNumber(passageUsePoint);
    }

    public void RemoveFromScene(List<string> lstUUID)
    {
        foreach (var uuid in lstUUID)
        {
            // Each UUID serves as a tag. Only the first entity with that tag is removed, and UUIDs
            // with no entity are skipped.
            var gameEntity = Mission.Scene.FindEntityWithTag(uuid);
            if (gameEntity != null)
                Mission.Scene.RemoveEntity(gameEntity, 0);
        }
    }

    private void CleanUpProperties()
    {
        foreach (var property in CurrentProperties)
            property.OnEndMission();
    }

    protected override void OnEndMission()
    {
        base.OnEndMission();
        // The cache is cleared before the properties run their own end-of-mission cleanup.
        SettlementHousing.MoveablesCache.Clear();
        CleanUpProperties();
        Campaign.Current.CurrentMenuContext.SetAmbientSound("");
    }
}
