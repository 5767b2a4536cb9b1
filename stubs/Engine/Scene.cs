// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Scene as a list of root entities with tag/name/script searches, flat terrain and ray casts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.Library;

namespace TaleWorlds.Engine;

public partial class Scene
{
    private readonly List<GameEntity> _roots = new List<GameEntity>();

    public Scene(string name = "") => Name = name ?? string.Empty;

    public string Name { get; }
    public float TerrainHeight { get; set; }
    public bool PhotoModeOrbit { get; private set; }

    public void AddEntity(GameEntity entity)
    {
        if (entity == null)
            return;
        entity.Detach();
        _roots.Add(entity);
        entity.SetSceneRecursive(this);
    }

    internal void RemoveRoot(GameEntity entity) => _roots.Remove(entity);

    public IEnumerable<GameEntity> AllEntities() => _roots.ToList().SelectMany(r => r.SelfAndDescendants()).ToList();

    public IEnumerable<GameEntity> FindEntitiesWithTag(string tag) => AllEntities().Where(e => e.HasTag(tag)).ToList();

    public IEnumerable<GameEntity> FindEntitiesWithTagExpression(string expression)
    {
        var regex = new Regex("^(?:" + expression + ")$");
        return AllEntities().Where(e => e.Tags.Any(t => regex.IsMatch(t))).ToList();
    }

    public GameEntity FindEntityWithTag(string tag) => AllEntities().FirstOrDefault(e => e.HasTag(tag));

    public GameEntity GetFirstEntityWithName(string name) => AllEntities().FirstOrDefault(e => e.Name == name);

    public void GetAllEntitiesWithScriptComponent<T>(ref List<GameEntity> entities) where T : ScriptComponentBehavior
    {
        entities ??= new List<GameEntity>();
        entities.AddRange(AllEntities().Where(e => e.HasScriptOfType<T>()));
    }

    public void RemoveEntity(GameEntity entity, int removeReason)
    {
        if (entity == null || entity.Scene != this)
            return;
        entity.Detach();
        entity.SetSceneRecursive(null);
    }

    /// <summary>
    /// Gives TerrainHeight for every position and ignores checkHoles, so the terrain is one flat
    /// plane, unlike the game, where the terrain height changes with the position.
    /// </summary>
    public float GetTerrainHeight(Vec2 position, bool checkHoles = true) => TerrainHeight;

    public void SetPhotoModeOrbit(bool orbit) => PhotoModeOrbit = orbit;

    /// <summary>
    /// Tests only that flat plane, at the height under sourcePoint, and each entity's global
    /// bounding box widened by rayThickness, not the game's physics shapes.
    /// </summary>
    public bool RayCastForClosestEntityOrTerrain(Vec3 sourcePoint, Vec3 targetPoint, out float collisionDistance, out GameEntity collidedEntity, float rayThickness = 0.01f, BodyFlags excludeBodyFlags = BodyFlags.CommonCollisionExcludeFlags)
    {
        collisionDistance = float.MaxValue;
        collidedEntity = null;
        Vec3 direction = targetPoint - sourcePoint;
        float length = direction.Length;
        if (length < 1e-6f)
            return false;

        float best = float.MaxValue;
        float height = GetTerrainHeight(sourcePoint.AsVec2);
        float dz = sourcePoint.z - targetPoint.z;
        if (sourcePoint.z >= height && targetPoint.z <= height && Math.Abs(dz) > 1e-9f)
            best = (sourcePoint.z - height) / dz;

        foreach (GameEntity entity in AllEntities())
        {
            if (!entity.HasBody || !entity.PhysicsEnabled || (entity.BodyFlag & excludeBodyFlags) != 0 || !entity.IsVisibleIncludeParents())
                continue;
            entity.GetOwnGlobalBox(out Vec3 min, out Vec3 max);
            if (IntersectSegmentBox(sourcePoint, direction, min, max, rayThickness, out float t) && t < best)
            {
                best = t;
                collidedEntity = entity;
            }
        }

        if (best == float.MaxValue)
            return false;
        collisionDistance = best * length;
        return true;
    }

    private static bool IntersectSegmentBox(Vec3 origin, Vec3 direction, Vec3 min, Vec3 max, float thickness, out float hit)
    {
        float tMin = 0f, tMax = 1f;
        hit = 0f;
        float[] o = { origin.x, origin.y, origin.z };
        float[] d = { direction.x, direction.y, direction.z };
        float[] lo = { min.x - thickness, min.y - thickness, min.z - thickness };
        float[] hi = { max.x + thickness, max.y + thickness, max.z + thickness };
        for (int axis = 0; axis < 3; axis++)
        {
            if (Math.Abs(d[axis]) < 1e-9f)
            {
                if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    return false;
                continue;
            }
            float t1 = (lo[axis] - o[axis]) / d[axis];
            float t2 = (hi[axis] - o[axis]) / d[axis];
            if (t1 > t2)
                (t1, t2) = (t2, t1);
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            if (tMin > tMax)
                return false;
        }
        hit = tMin;
        return true;
    }
}
