// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the running game and its state manager.
namespace TaleWorlds.Core;

public partial class Game
{
    public static Game Current { get; set; }

    public object GameType { get; set; }
}

public partial class GameStateManager
{
    public static GameStateManager Current { get; set; }

    public object ActiveState { get; set; }
}
