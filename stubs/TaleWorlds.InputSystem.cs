// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.InputSystem
{
    public partial class GameKeyContext
    {
    }
    public partial class HotKey
    {
    }
    public static partial class HotKeyManager
    {
    }
    public partial interface IInputContext
    {
    }
    public static partial class Input
    {
    }
    public partial class InputContext : IInputContext
    {
    }
    public enum InputKey
    {
        Escape = 1,
        O = 24,
        Enter = 28,
        LeftControl = 29,
        K = 37,
        L = 38,
        Up = 200,
        Left = 203,
        Right = 205,
        Down = 208,
        LeftMouseButton = 224,
        RightMouseButton = 225,
    }
}

