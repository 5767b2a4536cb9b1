/*
 * Holds a feeder's remaining supply and the item it uses. It converts item counts to supply units
 * through Feeder.SUPPLY_FACTOR and converts back through Feeder's helpers.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityConsumerSaveable : DynamicGameEntitySaveable
    {
        [SaveableField(1)]
        public float RemainingCount;

        [SaveableField(2)]
        public string SupplyStringId = "grain";

        /// <summary>
        /// Builds the empty state a new consumer starts with.
        /// </summary>
        public GameEntityConsumerSaveable()
        {
        }
        
        public GameEntityConsumerSaveable(GameEntityConsumer entityConsumer) : base(entityConsumer)
        {
            RemainingCount = entityConsumer.ConsumerSaveable.RemainingCount;
            SupplyStringId = entityConsumer.ConsumerSaveable.SupplyStringId;
        }

        public void AddSupply(int supplyCount)
        {
            // Adding 2 items raises the count by twice Feeder.SUPPLY_FACTOR.
            RemainingCount += supplyCount * Feeder.SUPPLY_FACTOR;
            // Any positive supply ends an animal husbandry property's starve cooldown.
            if (RemainingCount > 0 && Property is PropertyBoxAnimalHusbandry propertyBoxAnimalHusbandry)
            {
                propertyBoxAnimalHusbandry.RemoveStarveCooldown();
            }
        }

        public void RefillMax()
        {
            RemainingCount = Feeder.MAX_SUPPLY_COUNT;
        }

        public int GetSupplyCountForRefill()
        {
            return Feeder.GetSupplyCountForRefill(RemainingCount);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            var itemObject = ItemsHandler.GetItemObject(SupplyStringId);
            if (itemObject != null)
            {
                // Feeder.GetSupplyCount converts the leftover supply to items, and nothing is
                // given when that yields zero.
                var num = Feeder.GetSupplyCount(RemainingCount);
                if (num > 0)
                {
                    GlobalHelper.PlayerRosterAddToCounts(itemObject, num, true);
                }
            }
        }
    }
}
