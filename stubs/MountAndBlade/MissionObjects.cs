// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: mission objects (synched visibility, usable objects with users, machines with standing points, AI base), volume boxes, light cycles, entity extensions.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade;

public partial interface IFocusable
{
}

public partial class SynchedMissionObject
{
    /// <summary>
    /// In this stub only the local entity's visibility changes; in the game, a server also sends
    /// the new visibility to its clients.
    /// </summary>
    public void SetVisibleSynched(bool value, bool forceChildrenVisible = false)
    {
        if (GameEntity == null)
            return;
        GameEntity.SetVisibilityExcludeParents(value);
        if (forceChildrenVisible)
            SetChildrenVisible(GameEntity, value);
    }

    private static void SetChildrenVisible(GameEntity entity, bool value)
    {
        foreach (GameEntity child in entity.GetChildren())
        {
            child.SetVisibilityExcludeParents(value);
            SetChildrenVisible(child, value);
        }
    }
}

public abstract partial class UsableMissionObject : IFocusable
{
    protected UsableMissionObject()
    {
    }

    protected UsableMissionObject(bool isPrivate) => IsPrivate = isPrivate;

    public bool IsPrivate { get; }
    public TextObject ActionMessage { get; set; }
    public Agent UserAgent { get; internal set; }
    public bool HasUser => UserAgent != null;
    public bool IsDeactivated { get; set; }
    public bool IsVisible => GameEntity?.GetVisibilityExcludeParents() ?? true;
    protected internal bool LockUserFrames { get; set; } = true;
    protected internal bool LockUserPositions { get; set; } = true;
}

public abstract partial class UsableMachine
{
    public List<StandingPoint> StandingPoints { get; } = new List<StandingPoint>();
    public bool MakeVisibilityCheck { get; set; } = true;
    public bool IsDeactivated { get; private set; }

    // The machine's standing points are the StandingPoint scripts on its entity's descendants.
    protected internal override void OnInit()
    {
        base.OnInit();
        StandingPoints.Clear();
        if (GameEntity != null)
            CollectStandingPoints(GameEntity);
    }

    private void CollectStandingPoints(GameEntity entity)
    {
        foreach (GameEntity child in entity.GetChildren())
        {
            StandingPoints.AddRange(child.ScriptComponents.OfType<StandingPoint>());
            CollectStandingPoints(child);
        }
    }

    public void Activate()
    {
        IsDeactivated = false;
        foreach (StandingPoint standingPoint in StandingPoints)
            standingPoint.IsDeactivated = false;
    }

    public void Deactivate()
    {
        IsDeactivated = true;
        foreach (StandingPoint standingPoint in StandingPoints)
        {
            standingPoint.UserAgent?.StopUsingGameObject(false);
            standingPoint.IsDeactivated = true;
        }
    }
}

public partial class UsableMachineAIBase
{
    public UsableMachineAIBase(UsableMachine usableMachine) => UsableMachine = usableMachine;

    public UsableMachine UsableMachine { get; }
}

public partial class VolumeBox : MissionObject
{
    // True when the point lies inside the entity's local box, taken through its global frame (rotation, scale, origin).
    public bool IsPointIn(Vec3 point)
    {
        if (GameEntity == null)
            return false;
        Vec3 local = GameEntity.GetGlobalFrame().TransformToLocal(point);
        Vec3 min = GameEntity.LocalBoxMin, max = GameEntity.LocalBoxMax;
        return local.x >= min.x && local.x <= max.x && local.y >= min.y && local.y <= max.y && local.z >= min.z && local.z <= max.z;
    }
}

public partial class LightCycle : ScriptComponentBehavior
{
}

public static partial class GameEntityExtensions
{
    // Fading has no renderer here: the entity is made transparent and hidden, and removed from its scene if asked.
    public static void FadeOut(this GameEntity gameEntity, float interval, bool isRemovingFromScene)
    {
        if (gameEntity == null)
            return;
        // The interval argument is ignored in this stub, so the entity disappears at once; in the
        // game it fades out over that interval.
        gameEntity.SetAlpha(0f);
        gameEntity.SetVisibilityExcludeParents(false);
        if (isRemovingFromScene)
            gameEntity.Scene?.RemoveEntity(gameEntity, 0);
    }
}

public static partial class MBExtensions
{
    public static IEnumerable<T> FindAllWithType<T>(this IEnumerable<GameEntity> entities) where T : ScriptComponentBehavior =>
        entities.Select(e => e.GetFirstScriptOfType<T>()).Where(s => s != null).ToList();
}
