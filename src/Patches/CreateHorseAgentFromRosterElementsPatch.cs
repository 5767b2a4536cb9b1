/*
 * Harmony prefix on Mission.CreateHorseAgentFromRosterElements that replaces the caller's horse
 * creation key with HorseCreationKey whenever that static field is non-empty.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : Mission.CreateHorseAgentFromRosterElements
    /// </summary>
    [HarmonyPatch(typeof(Mission), "CreateHorseAgentFromRosterElements")]
    public class CreateHorseAgentFromRosterElementsPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        public static void CreateHorseAgentFromRosterElements(EquipmentElement mount, EquipmentElement mountHarness, in Vec3 initialPosition,
            in Vec2 initialDirection, int forcedAgentMountIndex, ref string horseCreationKey
            )
        {
            if (!string.IsNullOrEmpty(HorseCreationKey))
            {
                horseCreationKey = HorseCreationKey;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// While empty, the caller's key is kept. Once set, the key applies to every horse created
        /// until the field is set back to empty.
        /// </summary>
        public static string HorseCreationKey = string.Empty;
        #endregion
    }
}
