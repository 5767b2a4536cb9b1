// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the world's war events (a siege or a raid ending, a
// settlement changing owner, a hero killed) raising their campaign events, and a clan's daily gold change.
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public partial class MapEvent
    {
        // A siege ends; a won siege gives the settlement to the capturer party's leader.
        public static void CompleteSiege(Settlement settlement, MobileParty capturerParty, bool isWin)
        {
            CampaignEvents.SiegeCompletedEvent.Invoke(settlement, capturerParty, isWin, BattleTypes.Siege);
            if (isWin)
                ChangeOwnerOfSettlementAction.Apply(settlement, capturerParty.LeaderHero, ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail.BySiege, capturerParty.LeaderHero);
        }

        public static void CompleteRaid(Settlement village, BattleSideEnum winnerSide) =>
            CampaignEvents.RaidCompletedEvent.Invoke(winnerSide, new RaidEventComponent(village));
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public partial class ChangeOwnerOfSettlementAction
    {
        public static void Apply(Settlement settlement, Hero newOwner, ChangeOwnerOfSettlementDetail detail, Hero capturerHero = null)
        {
            Hero oldOwner = settlement.Owner;
            settlement.Owner = newOwner;
            CampaignEvents.OnSettlementOwnerChangedEvent.Invoke(settlement, false, newOwner, oldOwner, capturerHero, detail);
        }
    }

    public partial class KillCharacterAction
    {
        public static void Apply(Hero victim, Hero killer, KillCharacterActionDetail detail)
        {
            victim.IsAlive = false;
            CampaignEvents.HeroKilledEvent.Invoke(victim, killer, detail, true);
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public partial class Clan
    {
        // The clan's gold change of a day, with its explanation lines: each lord's workshops' income.
        public ExplainedNumber CalculateGoldChange(bool applyWithdrawals = false)
        {
            var goldChange = new ExplainedNumber(0f, true);
            foreach (Hero hero in Heroes)
            {
                if (hero.IsLord)
                    new DefaultClanFinanceModel().CalculateHeroIncomeFromWorkshops(hero, ref goldChange, applyWithdrawals);
            }
            return goldChange;
        }
    }
}
