// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.Localization
{
    public static partial class MBTextManager
    {
    }
    public partial class TextObject
    {
    }
}

