// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: GameEntity as an in-memory tree (name, tags, frames, children, scripts, meshes, visibility, box).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.Engine;

public partial class GameEntity
{
    private static readonly Dictionary<string, Type> _scriptTypes = new Dictionary<string, Type>();
    private readonly List<GameEntity> _children = new List<GameEntity>();
    private readonly List<string> _tags = new List<string>();
    private readonly List<ScriptComponentBehavior> _scripts = new List<ScriptComponentBehavior>();
    private readonly List<MetaMesh> _metaMeshes = new List<MetaMesh>();
    /// <summary>
    /// The id is a fresh random GUID made for each instance, so it differs on every run. The engine
    /// supplies its own id for the entity.
    /// </summary>
    private readonly string _guid = Guid.NewGuid().ToString();
    private MatrixFrame _frame = MatrixFrame.Identity;
    private bool _visible = true;

    public GameEntity(string name = "") => Name = name ?? string.Empty;

    public string Name { get; set; }
    public Scene Scene { get; private set; }
    public GameEntity Parent { get; private set; }
    public GameEntity Root => Parent == null ? this : Parent.Root;
    public EntityFlags EntityFlags { get; set; }
    public string[] Tags => _tags.ToArray();
    public int ChildCount => _children.Count;
    public int MultiMeshComponentCount => _metaMeshes.Count;
    public IReadOnlyList<ScriptComponentBehavior> ScriptComponents => _scripts;

    public Vec3 LocalBoxMin { get; set; } = new Vec3(-0.5f, -0.5f, -0.5f);
    public Vec3 LocalBoxMax { get; set; } = new Vec3(0.5f, 0.5f, 0.5f);
    public bool HasBody { get; set; }
    public BodyFlags BodyFlag { get; set; }
    public bool PhysicsEnabled { get; internal set; } = true;
    public float Alpha { get; private set; } = 1f;
    public uint FactorColor { get; private set; } = uint.MaxValue;
    public uint? ContourColor { get; private set; }
    public bool ContourAlwaysVisible { get; private set; }

    public static GameEntity Instantiate(Scene scene, string prefabName, bool callScriptCallbacks) =>
        InstantiatePrefab(scene, prefabName, MatrixFrame.Identity, callScriptCallbacks);

    public static GameEntity Instantiate(Scene scene, string prefabName, MatrixFrame frame) =>
        InstantiatePrefab(scene, prefabName, frame, true);

    private static GameEntity InstantiatePrefab(Scene scene, string prefabName, MatrixFrame frame, bool callScriptCallbacks)
    {
        XElement prefab = FindPrefab(prefabName);
        if (prefab == null)
            return null;
        var entity = Build(prefab);
        entity._frame = frame;
        scene?.AddEntity(entity);
        if (callScriptCallbacks)
            foreach (GameEntity part in entity.SelfAndDescendants().Reverse().ToList())
                part._scripts.ForEach(script => script.InitializeScript());
        return entity;
    }

    // Host side: the Prefabs/ folders of the loaded modules, each file holding <prefabs><game_entity name="..."> trees.
    public static List<string> PrefabFolders { get; } = new List<string>();

    private static readonly Dictionary<string, XElement> _prefabs = new Dictionary<string, XElement>();

    private static XElement FindPrefab(string prefabName)
    {
        lock (_prefabs)
        {
            // The XML files are read on the first lookup and then cached. Folders added to
            // PrefabFolders after that are never read. A prefab name found in a later file
            // replaces the earlier one. The engine resolves prefab names itself instead.
            if (_prefabs.Count == 0)
                foreach (string file in PrefabFolders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.xml")))
                    foreach (XElement element in XDocument.Load(file).Root.Elements("game_entity"))
                        _prefabs[(string)element.Attribute("name")] = element;
            return prefabName != null && _prefabs.TryGetValue(prefabName, out XElement prefab) ? prefab : null;
        }
    }

    // The entity tree of a prefab: tags, local frame, scripts with their field values (OnInit comes once the tree is whole), children.
    private static GameEntity Build(XElement element)
    {
        var entity = new GameEntity((string)element.Attribute("name"));
        XElement transform = element.Element("transform");
        if (transform != null)
        {
            Vec3 angles = ParseVec3((string)transform.Attribute("rotation_euler")) * ((float)Math.PI / 180f);
            Mat3 rotation = Mat3.Identity;
            rotation.ApplyEulerAngles(angles);
            var frame = new MatrixFrame(rotation, ParseVec3((string)transform.Attribute("position")));
            Vec3 scale = transform.Attribute("scale") == null ? Vec3.One : ParseVec3((string)transform.Attribute("scale"));
            frame.Scale(scale);
            entity._frame = frame;
        }
        foreach (XElement tag in element.Elements("tags").Elements("tag"))
            entity.AddTag((string)tag.Attribute("name"));
        foreach (XElement scriptElement in element.Elements("scripts").Elements("script"))
        {
            Type type = FindScriptType((string)scriptElement.Attribute("name"));
            if (type == null)
                continue;
            var script = (ScriptComponentBehavior)Activator.CreateInstance(type, true);
            foreach (XElement variable in scriptElement.Elements("variables").Elements("variable"))
                SetVariable(script, (string)variable.Attribute("name"), (string)variable.Attribute("value"));
            entity.AddScriptComponent(script, false);
        }
        foreach (XElement child in element.Elements("children").Elements("game_entity"))
            entity.AddChild(Build(child));
        return entity;
    }

    /// <summary>
    /// Prefab variable strings are set onto fields by reflection. Enums are parsed by name, Vec3 as
    /// "x, y, z", and other types go through Convert with the invariant culture. A field that does
    /// not exist is skipped, but a value that does not parse throws. The engine fills script
    /// variables natively instead.
    /// </summary>
    private static void SetVariable(object script, string name, string value)
    {
        FieldInfo field = script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field == null)
            return;
        Type type = field.FieldType;
        field.SetValue(script, type.IsEnum ? Enum.Parse(type, value)
            : type == typeof(Vec3) ? ParseVec3(value)
            : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
    }

    private static Vec3 ParseVec3(string text)
    {
        float[] v = (text ?? "0, 0, 0").Split(',').Select(p => float.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
        return new Vec3(v[0], v[1], v[2]);
    }

    public string GetGuid() => _guid;

    public void AddTag(string tag)
    {
        if (!string.IsNullOrEmpty(tag) && !_tags.Contains(tag))
            _tags.Add(tag);
    }

    public void RemoveTag(string tag) => _tags.Remove(tag);
    public bool HasTag(string tag) => _tags.Contains(tag);

    public MatrixFrame GetFrame() => _frame;
    public void SetFrame(ref MatrixFrame frame) => _frame = frame;
    public MatrixFrame GetGlobalFrame() => Parent == null ? _frame : Parent.GetGlobalFrame().TransformToParent(_frame);

    public void SetGlobalFrame(in MatrixFrame frame, bool isTeleportation = true) =>
        _frame = Parent == null ? frame : Parent.GetGlobalFrame().TransformToLocal(frame);

    public void SetLocalPosition(Vec3 position) => _frame.origin = position;
    public Vec3 GlobalPosition => GetGlobalFrame().origin;
    public Vec3 GetLocalScale() => _frame.GetScale();
    public Vec3 GetGlobalScale() => GetGlobalFrame().GetScale();

    public Vec3 GlobalBoxMin
    {
        get
        {
            GetGlobalBox(out Vec3 min, out _);
            return min;
        }
    }

    public Vec3 GlobalBoxMax
    {
        get
        {
            GetGlobalBox(out _, out Vec3 max);
            return max;
        }
    }

    private void GetGlobalBox(out Vec3 min, out Vec3 max)
    {
        GetOwnGlobalBox(out min, out max);
        foreach (GameEntity child in _children)
        {
            child.GetGlobalBox(out Vec3 childMin, out Vec3 childMax);
            min = new Vec3(Math.Min(min.x, childMin.x), Math.Min(min.y, childMin.y), Math.Min(min.z, childMin.z));
            max = new Vec3(Math.Max(max.x, childMax.x), Math.Max(max.y, childMax.y), Math.Max(max.z, childMax.z));
        }
    }

    /// <summary>
    /// The box is the settable LocalBoxMin/LocalBoxMax, which is a unit cube around the origin
    /// unless it is set. Each of its 8 corners (bit 0 picks x, bit 1 y, bit 2 z) is moved through
    /// the global frame, and the results are bounded. Meshes never change it, unlike the engine,
    /// which bounds the entity's geometry.
    /// </summary>
    internal void GetOwnGlobalBox(out Vec3 min, out Vec3 max)
    {
        MatrixFrame frame = GetGlobalFrame();
        min = new Vec3(float.MaxValue, float.MaxValue, float.MaxValue);
        max = new Vec3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < 8; i++)
        {
            var corner = new Vec3((i & 1) == 0 ? LocalBoxMin.x : LocalBoxMax.x, (i & 2) == 0 ? LocalBoxMin.y : LocalBoxMax.y, (i & 4) == 0 ? LocalBoxMin.z : LocalBoxMax.z);
            Vec3 p = frame.TransformToParent(corner);
            min = new Vec3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
            max = new Vec3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
        }
    }

    public void AddChild(GameEntity gameEntity, bool autoLocalizeFrame = false)
    {
        if (gameEntity == null || gameEntity.Parent == this)
            return;
        for (GameEntity ancestor = this; ancestor != null; ancestor = ancestor.Parent)
            if (ancestor == gameEntity)
                return;
        MatrixFrame global = gameEntity.GetGlobalFrame();
        gameEntity.Detach();
        gameEntity.Parent = this;
        _children.Add(gameEntity);
        gameEntity.SetSceneRecursive(Scene);
        if (autoLocalizeFrame)
            gameEntity.SetGlobalFrame(global);
    }

    public GameEntity GetChild(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
    public IEnumerable<GameEntity> GetChildren() => _children.ToList();

    internal void Detach()
    {
        if (Parent != null)
        {
            Parent._children.Remove(this);
            Parent = null;
        }
        else
        {
            Scene?.RemoveRoot(this);
        }
    }

    internal void SetSceneRecursive(Scene scene)
    {
        Scene = scene;
        foreach (GameEntity child in _children)
            child.SetSceneRecursive(scene);
    }

    internal IEnumerable<GameEntity> SelfAndDescendants()
    {
        yield return this;
        foreach (GameEntity child in _children.ToList())
            foreach (GameEntity entity in child.SelfAndDescendants())
                yield return entity;
    }

    public void CreateAndAddScriptComponent(string name)
    {
        Type type = FindScriptType(name);
        if (type == null)
            return;
        var script = (ScriptComponentBehavior)Activator.CreateInstance(type, true);
        AddScriptComponent(script, true);
    }

    public void AddScriptComponent(ScriptComponentBehavior script, bool callOnInit)
    {
        script.GameEntity = this;
        _scripts.Add(script);
        if (callOnInit)
            script.InitializeScript();
    }

    /// <summary>
    /// Script names are matched against the simple class names of non-abstract
    /// ScriptComponentBehavior types in the loaded assemblies. The first assembly with a match
    /// wins. A miss is not cached, so the same name is scanned again on the next call.
    /// </summary>
    private static Type FindScriptType(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        lock (_scriptTypes)
        {
            if (_scriptTypes.TryGetValue(name, out Type cached) && cached != null)
                return cached;
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                found = types.FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(ScriptComponentBehavior).IsAssignableFrom(t));
                if (found != null)
                    break;
            }
            if (found != null)
                _scriptTypes[name] = found;
            return found;
        }
    }

    public T GetFirstScriptOfType<T>() => _scripts.OfType<T>().FirstOrDefault();
    public bool HasScriptOfType<T>() => _scripts.OfType<T>().Any();

    public void ClearEntityComponents(bool resetAll, bool removeScripts, bool deleteChildEntities)
    {
        if (resetAll)
        {
            _metaMeshes.Clear();
            HasBody = false;
        }
        if (removeScripts)
        {
            foreach (ScriptComponentBehavior script in _scripts)
                script.GameEntity = null;
            _scripts.Clear();
        }
        if (deleteChildEntities)
        {
            foreach (GameEntity child in _children.ToList())
            {
                child.Detach();
                child.SetSceneRecursive(null);
            }
        }
    }

    public void SetVisibilityExcludeParents(bool visible) => _visible = visible;
    public bool GetVisibilityExcludeParents() => _visible;
    public bool IsVisibleIncludeParents() => _visible && (Parent == null || Parent.IsVisibleIncludeParents());

    public void AddMultiMesh(MetaMesh metaMesh, bool updateVisMask = true)
    {
        if (metaMesh != null)
            _metaMeshes.Add(metaMesh);
    }

    public MetaMesh GetMetaMesh(int metaMeshIndex) => metaMeshIndex >= 0 && metaMeshIndex < _metaMeshes.Count ? _metaMeshes[metaMeshIndex] : null;

    public void SetMaterialForAllMeshes(Material material)
    {
        foreach (MetaMesh metaMesh in _metaMeshes)
            metaMesh.SetMaterial(material);
    }

    /// <summary>
    /// Alpha, factor color and contour are only stored for reading back; nothing is drawn. In the
    /// game these calls change how the entity renders.
    /// </summary>
    public void SetAlpha(float alpha) => Alpha = alpha;
    public void SetFactorColor(uint color) => FactorColor = color;

    public void SetContourColor(uint? color, bool alwaysVisible = false)
    {
        ContourColor = color;
        ContourAlwaysVisible = alwaysVisible;
    }

    public bool HasPhysicsBody() => HasBody;

    public override string ToString() => Name;
}

public static partial class GameEntityPhysicsExtensions
{
    public static bool GetPhysicsState(this GameEntity entity) => entity.PhysicsEnabled;

    public static void SetPhysicsState(this GameEntity entity, bool isEnabled, bool setChildren)
    {
        // Only a flag is set, so no physics body is switched on or off, unlike the engine.
        entity.PhysicsEnabled = isEnabled;
        if (setChildren)
            foreach (GameEntity child in entity.GetChildren())
                child.SetPhysicsState(isEnabled, true);
    }
}
