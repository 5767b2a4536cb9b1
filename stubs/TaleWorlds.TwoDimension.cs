// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.TwoDimension
{
    public static partial class Mathf
    {
    }
}

