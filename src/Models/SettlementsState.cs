/*
 * Accumulates campaign-wide statistics as each settlement and property list is fed in. It tracks
 * settlement counts and prosperity totals per type, property counts by state, and how many
 * settlements share each center scene name. The sale-state flags and the prosperity averages are
 * derived from these running totals, and the averages use integer division.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;

using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Models
{
    class SettlementsState
    {
        /// <summary>
        /// A new start means properties exist but none can be purchased. Randomizing the sale state
        /// needs at least one available and one unavailable property.
        /// </summary>
        public bool IsNewStart => _totalProperties > 0 && _propertyAvailableCount == 0;
        public bool CanRandomizeSaleState => _propertyAvailableCount > 0 && _propertiesUnavailableCount > 0;
        
        private int _totalProperties = 0;
        private int _propertyAvailableCount = 0;
        private int _propertiesUnavailableCount = 0;
        private int _playerPropertyCount = 0;
        
        private int _totalTown = 0;
        private int _totalTownProsperity = 0;
        private int _totalVillage = 0;
        private int _totalVillageProsperity = 0;
        private int _totalCastle = 0;
        private int _totalCastleProsperity = 0;

        public Dictionary<string, int> SceneCount = new Dictionary<string, int>();
    
        public SettlementsState()
        {
        }

        /// <summary>
        /// Every village raises the village count, but only villages whose bound settlement is not
        /// a town add prosperity. Example: four villages, two of them bound to castles with 800 and
        /// 1000 prosperity, give 1800 / 4 = 450 as the average.
        /// </summary>
        public void UpdateSettlementCount(Settlement settlement)
        {
            if (settlement.IsTown)
            {
                _totalTown++;
                _totalTownProsperity += (int)settlement.Prosperity;
            }
            else if (settlement.IsCastle)
            {
                _totalCastle++;
                _totalCastleProsperity += (int)settlement.Prosperity;
            }
            else
            {
                _totalVillage++;
                if (!settlement.Village.Bound.IsTown)
                {
                    _totalVillageProsperity += (int)settlement.Village.Bound.Prosperity;
                }
            }
        }

        /// <summary>
        /// Uses the first scene name of the center location ("village_center" for villages,
        /// "center" otherwise). A missing center or an empty scene name is not counted.
        /// </summary>
        private void UpdateSceneCountDict(Settlement settlement)
        {
            Location center = settlement.LocationComplex.GetLocationWithId(settlement.IsVillage ? "village_center" : "center");
            if (center != null)
            {
                string sceneName = center.GetSceneName(0);
                if (!string.IsNullOrEmpty(sceneName))
                {
                    if (!SceneCount.ContainsKey(sceneName))
                    {
                        SceneCount.Add(sceneName, 0);
                    }
                    SceneCount[sceneName] += 1;
                }
            }
        }

        /// <summary>
        /// Only properties with OwnerAccepted set are counted. A single property can count as
        /// available, player-owned and unavailable at the same time.
        /// </summary>
        public void UpdateHousingCount(List<Property> properties)
        {
            List<Property> ownerAccepted = properties.FindAll(p => p.OwnerAccepted);
            for (int i = 0; i < ownerAccepted.Count; i++)
            {
                _totalProperties++;
                _propertyAvailableCount += ownerAccepted[i].CanBePurchased ? 1 : 0;
                _playerPropertyCount += ownerAccepted[i].IsPlayerOwner ? 1 : 0;
                _propertiesUnavailableCount += ownerAccepted[i].OwnerAccepted && ownerAccepted[i].IsUnavailable ? 1 : 0;
            }
        }

        /// <summary>
        /// Integer division truncates the result. With no settlement of that type counted, the
        /// divisor is zero and the division throws.
        /// </summary>
        public int GetTownProsperityAverange()
        {
            return _totalTownProsperity / _totalTown;
        }

        public int GetVillagProsperityeAverange()
        {
            return _totalVillageProsperity / _totalVillage;
        }

        public int GetCastleProsperityeAverange()
        {
            return _totalCastleProsperity / _totalCastle;
        }
    }
}
