// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: key state the host sets per tick, input contexts, hot keys.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.InputSystem;

public static partial class Input
{
    private static readonly HashSet<InputKey> _down = new HashSet<InputKey>();
    private static readonly HashSet<InputKey> _downLastTick = new HashSet<InputKey>();

    public static Vec2 MousePositionRanged { get; set; } = new Vec2(0.5f, 0.5f);

    /// <summary>
    /// Key state changes only when the host calls this once per tick, unlike the game, which reads
    /// it from the engine; IsKeyPressed and IsKeyReleased compare against the keys given to the
    /// previous call.
    /// </summary>
    public static void BeginTick(IEnumerable<InputKey> keysDown)
    {
        _downLastTick.Clear();
        _downLastTick.UnionWith(_down);
        _down.Clear();
        if (keysDown != null)
            _down.UnionWith(keysDown);
    }

    public static bool IsKeyDown(InputKey key) => _down.Contains(key);
    public static bool IsKeyPressed(InputKey key) => _down.Contains(key) && !_downLastTick.Contains(key);
    public static bool IsKeyReleased(InputKey key) => !_down.Contains(key) && _downLastTick.Contains(key);
}

public partial interface IInputContext
{
    Vec2 GetMousePositionRanged();
}

public partial class InputContext
{
    private readonly List<GameKeyContext> _categories = new List<GameKeyContext>();

    public IReadOnlyList<GameKeyContext> RegisteredCategories => _categories;

    public void RegisterHotKeyCategory(GameKeyContext category)
    {
        if (category != null && !_categories.Contains(category))
            _categories.Add(category);
    }

    public Vec2 GetMousePositionRanged() => Input.MousePositionRanged;
}

public partial class HotKey
{
    public HotKey(string id, string groupId, InputKey key)
    {
        Id = id;
        GroupId = groupId;
        Key = key;
    }

    public string Id { get; }
    public string GroupId { get; }
    public InputKey Key { get; set; }
}

public partial class GameKeyContext
{
    private readonly List<HotKey> _hotKeys = new List<HotKey>();
    private readonly Dictionary<int, string> _gameKeyIds = new Dictionary<int, string>();

    public GameKeyContext(string gameKeyCategoryId) => GameKeyCategoryId = gameKeyCategoryId;

    public string GameKeyCategoryId { get; }
    public ICollection<HotKey> RegisteredHotKeys => _hotKeys;

    public void RegisterHotKey(HotKey hotKey)
    {
        _hotKeys.RemoveAll(h => h.Id == hotKey.Id);
        _hotKeys.Add(hotKey);
    }

    public void RegisterGameKey(int gameKeyId, string stringId) => _gameKeyIds[gameKeyId] = stringId;

    public HotKey GetHotKey(string hotKeyId) => _hotKeys.FirstOrDefault(h => h.Id == hotKeyId);

    internal string GetGameKeyId(int gameKeyId) => _gameKeyIds.TryGetValue(gameKeyId, out string id) ? id : null;
}

public static partial class HotKeyManager
{
    private static readonly Dictionary<string, GameKeyContext> _categories = new Dictionary<string, GameKeyContext>();

    static HotKeyManager()
    {
        var genericPanel = new GameKeyContext("GenericPanelGameKeyCategory");
        genericPanel.RegisterHotKey(new HotKey("Exit", genericPanel.GameKeyCategoryId, InputKey.Escape));
        genericPanel.RegisterHotKey(new HotKey("Confirm", genericPanel.GameKeyCategoryId, InputKey.Enter));
        RegisterCategory(genericPanel);
        var combat = new GameKeyContext("CombatHotKeyCategory");
        combat.RegisterGameKey(13, "Action");
        RegisterCategory(combat);
    }

    public static void RegisterCategory(GameKeyContext category) => _categories[category.GameKeyCategoryId] = category;

    public static GameKeyContext GetCategory(string categoryId)
    {
        if (!_categories.TryGetValue(categoryId, out GameKeyContext category))
        {
            category = new GameKeyContext(categoryId);
            _categories[categoryId] = category;
        }
        return category;
    }

    public static string GetHotKeyId(string categoryName, int hotKeyId) =>
        GetCategory(categoryName).GetGameKeyId(hotKeyId) ?? $"{categoryName}_{hotKeyId}";
}
