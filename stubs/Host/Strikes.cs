// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: an agent's melee strike with its wielded weapon hitting a
// scene entity (the game's hit of a mission object).
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade;

public partial class Agent
{
    // Host side: the blow lands on an entity; the nearest entity up its parents that holds mission objects gets OnHit on
    // each of them, with this agent, the damage, the impact and the wielded weapon.
    public void Strike(GameEntity hitEntity, Vec3 impactDirection, int damage = 20)
    {
        GameEntity entity = hitEntity;
        while (entity != null && !entity.ScriptComponents.OfType<MissionObject>().Any())
            entity = entity.Parent;
        MissionWeapon weapon = WieldedWeapon;
        foreach (MissionObject missionObject in entity?.ScriptComponents.OfType<MissionObject>().ToList() ?? new List<MissionObject>())
            missionObject.OnHit(this, damage, hitEntity.GlobalPosition, impactDirection, in weapon, null, out _);
    }
}
