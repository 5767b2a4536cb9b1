// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: gold transfers between heroes and settlements; the owner-change and kill details.
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Actions;

public static partial class GiveGoldAction
{
    public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
    {
        if (giverHero != null)
        {
            giverHero.Gold -= amount;
        }
        if (recipientHero != null)
        {
            recipientHero.Gold += amount;
        }
    }

    // The settlement's component (its town or village) receives the gold.
    public static void ApplyForCharacterToSettlement(Hero giverHero, Settlement settlement, int goldAmount, bool disableNotification = false)
    {
        if (giverHero != null)
        {
            giverHero.Gold -= goldAmount;
        }
        SettlementComponent component = settlement?.SettlementComponent;
        if (component != null)
        {
            component.Gold += goldAmount;
        }
    }
}
