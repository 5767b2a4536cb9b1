/*
 * Harmony prefix on MissionAgentHandler.SpawnPlayer that passes every spawn argument by ref to
 * HousingBehavior's MissionHandler.OnSpawnPlayer. Any change the handler makes to equipment,
 * horse, weapon, stealth or spawn tag is what the original spawn then uses.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using SandBox.Missions.MissionLogics;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : MissionAgentHandler.SpawnPlayer
    /// </summary>
    [HarmonyPatch(typeof(MissionAgentHandler), "SpawnPlayer")]
    public class SpawnPlayerPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        private static void SpawnPlayer(ref bool civilianEquipment, ref bool noHorses, ref bool noWeapon, ref bool wieldInitialWeapons, ref bool isStealth, ref string spawnTag)
        {
            HousingBehavior.Instance.MissionHandler.OnSpawnPlayer(ref civilianEquipment, ref noHorses, ref noWeapon, ref wieldInitialWeapons, ref isStealth, ref spawnTag);
        }
        #endregion
    }
}
