/*
 * Harmony postfix on LocationComplex.FindCharacter that fills in a LocationCharacter when the game
 * found none. It does this only while a settlement housing is active and the mission has a current
 * location, taking the first character in that location whose character StringId equals the
 * agent's.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : LocationComplex.FindCharacter
    /// </summary>
    [HarmonyPatch(typeof(LocationComplex), "FindCharacter")]
    public class FindCharacterPatch
    {
        #region Abstract Methodes
        [HarmonyPostfix]
        private static void FindCharacter(ref IAgent agent, ref LocationCharacter __result)
        {
            // Fix Character Throwable weapons
            if (__result == null)
            {
                if (HousingBehavior.Instance.CurrentSettlementHousing != null && CampaignMission.Current.Location != null)
                {
                    // Runs only when the original returned null, so any match the game already
                    // found is kept.
                    foreach (LocationCharacter locationCharacter in CampaignMission.Current.Location.GetCharacterList())
                    {
                        // Because of the null-conditional access, an agent with no Character
                        // matches the first entry whose Character is also null.
                        if (locationCharacter.Character?.StringId == agent.Character?.StringId)
                        {
                            __result = locationCharacter;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
