/*
 * Harmony prefix on MissionAgentHandler.SpawnWanderingAgent that, for characters whose hero is a
 * player companion, passes the character, spawn frame and no-horse flag by ref to
 * MissionHandler.OnSpawnCompanion. Any values it changes are used by the original spawn.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : MissionAgentHandler.SpawnWanderingAgent
    /// </summary>
    [HarmonyPatch(typeof(MissionAgentHandler), "SpawnWanderingAgent", new System.Type[] { typeof(LocationCharacter), typeof(MatrixFrame), typeof(bool) })]
    public class SpawnWanderingAgentPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        public static void SpawnWanderingAgent(ref LocationCharacter locationCharacter, ref MatrixFrame spawnPointFrame, ref bool noHorses)
        {
            // Characters without a hero, or with a hero who is not a companion, spawn unchanged.
            if (locationCharacter.Character?.HeroObject != null && locationCharacter.Character.HeroObject.IsPlayerCompanion)
            {
                HousingBehavior.Instance.MissionHandler.OnSpawnCompanion(ref locationCharacter, ref spawnPointFrame, ref noHorses);
            }
        }
        #endregion
    }
}
