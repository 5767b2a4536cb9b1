// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: GameMenuOption (menu option delegates and state).
namespace TaleWorlds.CampaignSystem.GameMenus;

public partial class GameMenuOption
{
    public delegate bool OnConditionDelegate(MenuCallbackArgs args);
    public delegate void OnConsequenceDelegate(MenuCallbackArgs args);
}
