// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: materials, meshes and multi-meshes as plain stored values, sound events, world positions.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Engine;

public partial class Material
{
    private static readonly Dictionary<string, Material> _resources = new Dictionary<string, Material>();

    public Material(string name) => Name = name ?? string.Empty;

    public string Name { get; }
    public MBAlphaBlendMode AlphaBlendMode { get; private set; }

    public static Material GetFromResource(string materialName)
    {
        if (materialName == null)
            return null;
        lock (_resources)
        {
            if (!_resources.TryGetValue(materialName, out Material material))
            {
                material = new Material(materialName);
                _resources[materialName] = material;
            }
            return material;
        }
    }

    public Material CreateCopy() => new Material(Name) { AlphaBlendMode = AlphaBlendMode };

    public void SetAlphaBlendMode(MBAlphaBlendMode alphaBlendMode) => AlphaBlendMode = alphaBlendMode;
}

public partial class Mesh
{
    public Mesh(string name, Material material = null)
    {
        Name = name ?? string.Empty;
        Material = material ?? Material.GetFromResource(Name);
    }

    public string Name { get; }
    public Material Material { get; set; }

    public Material GetMaterial() => Material;
}

public partial class MetaMesh
{
    private readonly List<Mesh> _meshes = new List<Mesh>();

    public MetaMesh(string name) => Name = name ?? string.Empty;

    public string Name { get; }
    public int MeshCount => _meshes.Count;

    /// <summary>
    /// Any name yields a new meta-mesh holding one mesh of the same name. The game loads the named
    /// resource's meshes instead.
    /// </summary>
    public static MetaMesh GetMultiMesh(string multiMeshName)
    {
        var metaMesh = new MetaMesh(multiMeshName);
        metaMesh.AddMesh(new Mesh(multiMeshName));
        return metaMesh;
    }

    public void AddMesh(Mesh mesh)
    {
        if (mesh != null)
            _meshes.Add(mesh);
    }

    public Mesh GetMeshAtIndex(int meshIndex) => meshIndex >= 0 && meshIndex < _meshes.Count ? _meshes[meshIndex] : null;

    internal void SetMaterial(Material material)
    {
        foreach (Mesh mesh in _meshes)
            mesh.Material = material;
    }
}

public partial class SoundEvent
{
    private SoundEvent(Scene scene)
    {
        Scene = scene;
    }

    public Scene Scene { get; }

    // The stand-in plays no sound, so every event name gets the same id.
    public static int GetEventIdFromString(string eventName) => 0;

    public static SoundEvent CreateEvent(int soundCodeId, Scene scene) => new SoundEvent(scene);

    /// <summary>
    /// Reports success without playing anything, whereas the game plays the event at the position.
    /// </summary>
    public bool PlayInPosition(Vec3 position) => true;
}

public partial struct WorldPosition
{
    private readonly Vec3 _position;

    public WorldPosition(Scene scene, Vec3 position)
        : this(scene, UIntPtr.Zero, position, false)
    {
    }

    /// <summary>
    /// navMesh and hasValidZ are ignored. The position is kept exactly as given.
    /// </summary>
    public WorldPosition(Scene scene, UIntPtr navMesh, Vec3 position, bool hasValidZ)
    {
        Scene = scene;
        _position = position;
    }

    public Scene Scene { get; }

    /// <summary>
    /// Returns the stored point unchanged, with no snap to the ground as the game does through its
    /// navigation mesh.
    /// </summary>
    public Vec3 GetGroundVec3() => _position;

    public float DistanceSquaredWithLimit(in Vec3 targetPoint, float limitSquared)
    {
        float distanceSquared = _position.DistanceSquared(targetPoint);
        return distanceSquared < limitSquared ? distanceSquared : float.MaxValue;
    }
}
