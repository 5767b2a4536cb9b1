/*
 * Harmony prefix on InventoryState.InitializeLogic that, while the player is using a chest, forces
 * InventoryManager's private _currentMode field to Stash by reflection before the inventory logic
 * is built.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using System.Reflection;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Inventory;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : InventoryState.InitializeLogic
    /// </summary>
    [HarmonyPatch(typeof(InventoryState), "InitializeLogic")]
    public static class InitializeLogicPatch
    {
        #region Abstract Methodes
        [HarmonyPrefix]
        public static void InitializeLogic()
        {
            if (HousingBehavior.IsPlayerUsingChest)
            {
                // Access chest on fixture
                FieldInfo fieldInfo = typeof(InventoryManager).GetField("_currentMode", BindingFlags.Instance | BindingFlags.NonPublic);
                // If the field cannot be found, GetField returns null and the mode stays
                // unchanged.
                fieldInfo?.SetValue(InventoryManager.Instance, InventoryMode.Stash);
            }
        }
        #endregion
    }
}
