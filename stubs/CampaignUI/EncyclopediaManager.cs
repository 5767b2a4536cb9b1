// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: EncyclopediaManager (the view data tracker).
namespace TaleWorlds.CampaignSystem.Encyclopedia;

public partial class EncyclopediaManager
{
    public IViewDataTracker ViewDataTracker { get; set; }
}
