// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.ScreenSystem
{
    public partial class InputRestrictions
    {
    }
    public partial class ScreenBase
    {
    }
    public partial class ScreenLayer
    {
    }
    public static partial class ScreenManager
    {
    }
}

