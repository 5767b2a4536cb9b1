/*
 * Defines a tavern property that adds nothing to PropertyLocation except allowing its level to
 * change. Construction passes every argument straight to the base class, and all other behavior is
 * inherited unchanged.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace LifeInCalradia_Housing.Models.Properties
{
    public class PropertyTavern : PropertyLocation
    {
        public override bool CanChangeLevel
            => true;

        public PropertyTavern(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, LocationXml locationXml)
            : base(location, settlementHousing, propertyHandler, locationXml)
        {
        }
    }
}
