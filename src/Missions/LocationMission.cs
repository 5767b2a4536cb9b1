/*
 * Runs a property's location mission, that is, an interior scene. On construction, it points the
 * scene's player spawn passages back to the settlement center and strips those whose tag matches
 * no passage number of the property. It then runs the base class's saved-entity instantiation.
 * After the base start sequence, it spawns the location's characters if any lack an agent. It
 * removes rain or snow once rendering starts and empties the location's character list when the
 * mission ends.
 */
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using SandBox.Missions.MissionLogics;
using SandBox.Objects;
using SandBox.Objects.Usables;
using System.Linq;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Missions;

public partial class LocationMission : PropertyMission
{
    public LocationMission(Mission mission, SettlementNavigation navigation, Location location,
        SettlementHousing settlementHousing) : base(mission, navigation, location, settlementHousing)
    {
        InitPassageToLocationId(mission.Scene, navigation.IsVillage);
        InstantiateDynamicGameEntities(mission.Scene);
    }

    /// <summary>
    /// Entities are walked from last to first. Every PassageUsePoint found is sent to
    /// "village_center" in villages and to "center" otherwise, whether or not its entity is
    /// stripped afterwards. Stripping is only considered when the location resolves to a
    /// PropertyLocation and a tag is found. Example: with passage numbers 1 and 2, a tag
    /// "spawn_player_2" is kept, while "spawn_player" or "spawn_player_3" has its root cleared.
    /// </summary>
    private void InitPassageToLocationId(Scene scene, bool isVillage)
    {
        var LICPassages = scene.FindEntitiesWithTagExpression("spawn_player(_\\d+)*");
        var propertyLocation = SettlementHousing.GetPropertyByLocationId(Location.StringId) as PropertyLocation;
        for (var i = LICPassages.Count() - 1; i >= 0; i--)
        {
            var entity = LICPassages.ElementAt(i);
            if (entity.HasScriptOfType<PassageUsePoint>())
            {
                var tag = entity.Tags.FirstOrDefault(t => t.Contains("spawn_player"));
                var passageUsePoint = entity.GetFirstScriptOfType<PassageUsePoint>();
                if (passageUsePoint != null)
                {
                    passageUsePoint.ToLocationId = isVillage ? "village_center" : "center";
                    if (propertyLocation != null && !string.IsNullOrEmpty(tag))
                    {
                        // The tag must end with the passage number; passages with no matching
                        // number lose all components of their root.
                        var isValidEntity = propertyLocation.PassageDatas.FindIndex(p => tag.EndsWith("_" + p.PassageNumber)) != -1;
                        if (!isValidEntity)
                            entity.Root.ClearEntityComponents(true, true, true);
                    }
                }
            }
        }
    }

    public override void AfterStart()
    {
        base.AfterStart();
        HandleSpawnCharacter();
    }

    public override void OnRenderingStarted()
    {
        base.OnRenderingStarted();
        RemoveWeatherEffect();
    }

    /// <summary>
    /// At most one entity is removed: the first one named as rain, or the snow one when no rain
    /// entity exists.
    /// </summary>
    private void RemoveWeatherEffect()
    {
        var weatherEntity = Mission.Scene.GetFirstEntityWithName("rain_prefab_entity") ??
                            Mission.Scene.GetFirstEntityWithName("snow_prefab_entity");
        if (weatherEntity != null)
            Mission.Scene.RemoveEntity(weatherEntity, 0);
    }

    /// <summary>
    /// When the mission has no MissionAgentHandler, nothing is spawned.
    /// </summary>
    private void HandleSpawnCharacter()
    {
        var missionAgentHandler = Mission.Current.GetMissionBehavior<MissionAgentHandler>();
        if (HasSpawnCharacterToLocation())
            missionAgentHandler?.SpawnLocationCharacters();
    }

    /// <summary>
    /// Characters are matched to agents by id, as FindCharacterPatch does, so a character whose id
    /// already has an agent counts as spawned.
    /// </summary>
    private bool HasSpawnCharacterToLocation()
    {
        // True when at least one character on the location's list has no agent with the same id;
        // an empty list gives false, so no spawn is requested.
        return Location.GetCharacterList().Any(c => Mission.Agents.All(a => a.Character?.StringId != c.Character?.StringId));
    }

    protected override void OnEndMission()
    {
        base.OnEndMission();
        Location.RemoveAllCharacters();
    }
}
