/*
 * Harmony prefix on DefaultClanFinanceModel.CalculateHeroIncomeFromWorkshops that, for the main
 * hero only, lets HousingBehavior add property income before the game's own workshop income is
 * calculated.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : DefaultClanFinanceModel.CalculateHeroIncomeFromWorkshops
    /// </summary>
    [HarmonyPatch(typeof(DefaultClanFinanceModel), "CalculateHeroIncomeFromWorkshops")]
    public static class CalculateHeroIncomeFromWorkshopsPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        public static void CalculateHeroIncomeFromWorkshops(Hero hero, ref ExplainedNumber goldChange, bool applyWithdrawals)
        {
            // goldChange is passed by ref, so the property income lands in the same
            // ExplainedNumber that the original method then adds to.
            if (GlobalHelper.IsMainHero(hero))
                HousingBehavior.Instance.CalculateHeroIncomeFromProperties(ref goldChange);
        }
        #endregion
    }
}
