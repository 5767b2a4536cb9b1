// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.GauntletUI.Data
{
    public partial interface IGauntletMovie
    {
    }
}

