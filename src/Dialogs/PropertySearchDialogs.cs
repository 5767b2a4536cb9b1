using System;
using System.Collections.Generic;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Dialogs
{
    /// <summary>
    /// Tips asking where a mine, a forest or a property for sale can be found; the answer lists the
    /// settlements of the current culture that have one, or says there is none, then returns to
    /// the npc start token.
    /// </summary>
    public static class PropertySearchDialogs
    {
        public static void AddDialogsHarvstablePropertySearch(CampaignGameStarter campaignGameStarter, string playerToken, string npcToken, PropertyDialogsOption.EnumHeroStatus heroStatus, Property.EnumLocationType locationType)
        {
            // A mine is a location of its own, while a forest is a box inside another location.
            AddDialogsSearch(campaignGameStarter, playerToken, npcToken, heroStatus, locationType.ToString().ToLower(),
                p => locationType == Property.EnumLocationType.Forest ? p is PropertyForest : p is PropertyLocation propertyLocation && propertyLocation.LocationType == locationType);
        }

        public static void AddDialogsPropertySearch(CampaignGameStarter campaignGameStarter, string playerToken, string npcToken, PropertyDialogsOption.EnumHeroStatus heroStatus)
        {
            AddDialogsSearch(campaignGameStarter, playerToken, npcToken, heroStatus, "property", p => p.CanBePurchased);
        }

        private static void AddDialogsSearch(CampaignGameStarter campaignGameStarter, string playerToken, string npcToken, PropertyDialogsOption.EnumHeroStatus heroStatus, string subject, Predicate<Property> match)
        {
            string npcResponseSearch = $"{heroStatus}_response_search_{subject}";
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_search_{subject}_{heroStatus}",
                playerToken,
                npcResponseSearch,
                GameTexts.FindText($"p_search_{subject}").ToString(),
                null,
                null
            );

            // The condition also fills SETTLEMENT_NAMES, so it must run before this text is
            // rendered.
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_search_{subject}",
                npcResponseSearch,
                npcToken,
                "{=tH45guzt}You should look in {SETTLEMENT_NAMES}",
                () => HasPropertyInSettlements(match),
                null
            );
            // This shares its input token with the line above and uses the negated condition, so
            // exactly one of the two answers applies.
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_search_{subject}_no_settlement",
                npcResponseSearch,
                npcToken,
                GameTexts.FindText("n_search_no_settlement").ToString(),
                () => (!HasPropertyInSettlements(match)),
                null
            );
        }

        private static bool HasPropertyInSettlements(Predicate<Property> match)
        {
            string allSettlementName = GetAllSettlementName(match);
            // SETTLEMENT_NAMES is set even when it is empty. The sentence that uses it is shown
            // only when this method returns true.
            MBTextManager.SetTextVariable("SETTLEMENT_NAMES", allSettlementName, false);
            return !string.IsNullOrEmpty(allSettlementName);
        }

        /// <summary>
        /// Each settlement of the current culture with a matching property is named once, as "A,
        /// B."; empty when there is none or no current settlement housing.
        /// </summary>
        private static string GetAllSettlementName(Predicate<Property> match)
        {
            var settlementNames = new List<string>();
            var currentSettlementHousing = HousingBehavior.Instance.CurrentSettlementHousing;
            if (currentSettlementHousing != null)
            {
                foreach (var propertyHandler in HousingBehavior.Instance.GetAllPropertyHandlerByCulture(currentSettlementHousing.GetEnumCulture()))
                {
                    var property = propertyHandler.GetAllProperty().Find(match);
                    if (property != null && !settlementNames.Contains(property.GetSettlementName().ToString()))
                    {
                        settlementNames.Add(property.GetSettlementName().ToString());
                    }
                }
            }

            return settlementNames.Count > 0 ? string.Join(", ", settlementNames) + "." : string.Empty;
        }
    }
}
