// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace Helpers
{
    public partial class HeroHelper
    {
    }
    public partial class MiscHelper
    {
    }
}

