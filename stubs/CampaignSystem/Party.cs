// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: mobile parties (item roster, leader, owner) and parties.
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Party;

public partial class MobileParty
{
    public MobileParty()
    {
        Party = new PartyBase(this);
    }

    public static MobileParty MainParty { get; set; }

    public PartyBase Party { get; }
    public ItemRoster ItemRoster { get; set; } = new ItemRoster();
    public Hero LeaderHero { get; set; }
    public Hero Owner { get; set; }
}

public partial class PartyBase
{
    public PartyBase(MobileParty mobileParty) => MobileParty = mobileParty;

    public PartyBase(Settlement settlement) => Settlement = settlement;

    public static PartyBase MainParty => MobileParty.MainParty?.Party;

    public MobileParty MobileParty { get; }
    public Settlement Settlement { get; }
}
