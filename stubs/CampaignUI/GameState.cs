// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: inventory state (Harmony target), map state, menu context.
using System.Runtime.CompilerServices;

namespace TaleWorlds.CampaignSystem.GameState;

public partial class InventoryState
{
    public bool IsLogicInitialized { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitializeLogic() => IsLogicInitialized = true;
}

public partial class MapState
{
}

public partial class MenuContext
{
    public string AmbientSound { get; private set; }

    public void SetAmbientSound(string ambientSoundID) => AmbientSound = ambientSoundID;
}
