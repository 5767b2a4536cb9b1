/*
 * Harmony prefix on CampaignMission.OpenIndoorMission that, for house and tavern locations
 * belonging to a PropertyLocation in the current settlement's housing, replaces the scene name and
 * upgrade level. The original method then opens the property's own first scene at the property's
 * level.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : CampaignMission.OpenIndoorMission
    /// </summary>
    [HarmonyPatch(typeof(CampaignMission), "OpenIndoorMission")]
    public class OpenIndoorMissionPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        private static void OpenIndoorMission(ref string scene, ref int upgradeLevel, Location location, CharacterObject talkToChar, ref TaleWorlds.Core.IMission __result)
        {
            if ((GlobalHelper.IsLocationHouse(location.StringId) || GlobalHelper.IsLocationTavern(location.StringId)) && HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                // The as-cast gives null for properties that are not a PropertyLocation; those,
                // like unmatched locations, keep the original scene and level.
                PropertyLocation propertyLocation = HousingBehavior.Instance.CurrentSettlementHousing.GetPropertyByLocationId(location.StringId) as PropertyLocation;
                if (propertyLocation != null)
                {
                    // Indoor scene
                    scene = propertyLocation.LocationScene.GetScenesName()[0];
                    // The property level is passed as upgradeLevel, so the original loads the
                    // scene at that level.
                    upgradeLevel = propertyLocation.Level;
                }
            }
        }
        #endregion
    }
}
