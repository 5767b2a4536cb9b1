// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.ObjectSystem
{
    public partial class MBObjectBase
    {
    }
    public partial class MBObjectManager
    {
    }
}

