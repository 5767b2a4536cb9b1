/*
 * Harmony postfix on SettlementNameplateVM.RefreshBindValues that keeps a housing event icon on
 * settlement nameplates. It first removes the first existing event whose AdditionalParameters
 * contain "house". Then, while the nameplate is in range and the settlement has properties for
 * sale, it inserts a new event built from the housing's map icon name.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using SandBox.ViewModelCollection.Nameplate;

namespace LifeInCalradia_Housing.Patches
{
    /// <summary>
    /// Patch : SettlementNameplateVM.RefreshBindValues
    /// </summary>
    [HarmonyPatch(typeof(SettlementNameplateVM), "RefreshBindValues")]
    public static class SettlementNameplateVMRefreshBindValuesPatch
    {
        #region Abstract Methodes
        [HarmonyPostfix]

        public static void RefreshBindValues(SettlementNameplateVM __instance)
        {
            // Villages are scanned only when they have more than one event, other settlements
            // whenever they have at least one.
            if ((!__instance.Settlement.IsVillage && __instance.SettlementEvents.EventsList.Count > 0) || (__instance.Settlement.IsVillage && __instance.SettlementEvents.EventsList.Count > 1))
            {                              
                // FindIndex returns -1 when no event mentions "house", and then nothing is
                // removed.
                int house_index = (__instance.SettlementEvents.EventsList as IReadOnlyList<SettlementNameplateEventItemVM>).FindIndex((SettlementNameplateEventItemVM eventList) => eventList.AdditionalParameters.Contains("house"));
                if (house_index != -1)
                    (__instance.SettlementEvents.EventsList as Collection<SettlementNameplateEventItemVM>).RemoveAt(house_index);
            }
            if (__instance.IsInRange)
            {
                // Settlement housing is looked up by the settlement's StringId; if none exists, no
                // icon is added.
                var settlementHousing = HousingBehavior.Instance.GetSettlementHousing(__instance.Settlement.StringId);
                if (settlementHousing != null && settlementHousing.HasPropertiesForSale)
                {
                    (__instance.SettlementEvents.EventsList as Collection<SettlementNameplateEventItemVM>).Insert(0, new SettlementNameplateEventItemVM(settlementHousing.GetMapIconName()));
                }
            }
        }
        #endregion
    }
}
