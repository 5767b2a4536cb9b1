// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: game menu manager, menu options and menu callback arguments.
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Settlements.Locations;

namespace TaleWorlds.CampaignSystem.GameMenus;

public partial class GameMenuManager
{
    public Location NextLocation { get; set; }
    public Location PreviousLocation { get; set; }
}

public partial class GameMenuOption
{
    public GameMenuOption(string menuId, string optionId, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence,
        bool isLeave = false, int index = -1, bool isRepeatable = false)
    {
        MenuId = menuId;
        OptionId = optionId;
        Text = text;
        OnCondition = condition;
        OnConsequence = consequence;
        IsLeave = isLeave;
        Index = index;
        IsRepeatable = isRepeatable;
    }

    public string MenuId { get; }
    public string OptionId { get; }
    public string Text { get; }
    public OnConditionDelegate OnCondition { get; }
    public OnConsequenceDelegate OnConsequence { get; }
    public bool IsLeave { get; }
    public int Index { get; }
    public bool IsRepeatable { get; }
}

public partial class MenuCallbackArgs
{
    public GameMenuOption.LeaveType optionLeaveType;

    public MenuCallbackArgs(MenuContext menuContext = null) => MenuContext = menuContext;

    public MenuContext MenuContext { get; }
}
