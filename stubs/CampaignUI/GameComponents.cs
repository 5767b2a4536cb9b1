// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: clan finance and settlement access models (Harmony targets).
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameComponents;

public partial class DefaultClanFinanceModel
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CalculateHeroIncomeFromWorkshops(Hero hero, ref ExplainedNumber goldChange, bool applyWithdrawals)
    {
    }
}

public partial class DefaultSettlementAccessModel
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanMainHeroAccessLocation(Settlement settlement, string locationId, out bool disableOption, out TextObject disabledText)
    {
        disableOption = false;
        disabledText = null;
        return settlement != null && !string.IsNullOrEmpty(locationId);
    }
}
