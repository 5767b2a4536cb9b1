/*
 * Harmony postfix on DefaultSettlementAccessModel.CanMainHeroAccessLocation that overrides the
 * game's answer for authorized location ids that map to a property of the current settlement. If
 * refusal comes from damage or renovation, it also disables the option and supplies a localized
 * reason.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : DefaultSettlementAccessModel.CanMainHeroAccessLocation
    /// </summary>
    [HarmonyPatch(typeof(DefaultSettlementAccessModel), "CanMainHeroAccessLocation")]
    public static class CanMainHeroAccessLocationPatch
    {
        #region Abstract Methodes
        [HarmonyPostfix]
        public static void CanMainHeroAccessLocation(ref Settlement settlement, ref string locationId, ref bool disableOption,
            ref TextObject disabledText,ref DefaultSettlementAccessModel __instance, ref bool __result)
        {
            // Other locations, and settlements without housing data, keep the game's original
            // result.
            if (GlobalHelper.IsLocationIdAuthorized(locationId) && HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                Property property = HousingBehavior.Instance.CurrentSettlementHousing.GetPropertyByLocationId(locationId);
                if (property != null)
                {
                    // Access needs an undamaged property that is either owned by the player and
                    // not rented, or a tavern. Example: a player-owned house that is rented out is
                    // refused; an undamaged tavern is allowed whoever owns it.
                    __result = !property.IsDamagedOrRenovation && ((property.IsPlayerOwner && !property.IsRented) || property is PropertyTavern);

                    // A refusal for ownership alone leaves disabledText and disableOption as the
                    // original method set them.
                    if (!__result && property.IsDamagedOrRenovation) // If the property is damaged or rennovation, disable access to it
                    {
                        var textObj = GameTexts.FindText("mh_property_not_available");
                        textObj.SetTextVariable("PROPERTY_TYPE", property.GetTypeName().ToString().ToLower());
                        // The type name and the damage cause are lower-cased before they are put
                        // into the "mh_property_not_available" text.
                        textObj.SetTextVariable("CAUSE", property.GetDamageExplanation().ToLower() ?? "");

                        disabledText = textObj;
                        disableOption = true;
                    }
                }
            }
        }
        #endregion
    }
}
