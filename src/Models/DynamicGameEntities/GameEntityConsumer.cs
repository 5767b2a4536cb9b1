/*
 * Ties an animal feeding or watering prefab to its feeder child and to the supply state it saves.
 * Building or loading picks up the saved supply state. The first child with a Feeder script then
 * gets that state and sets which item is consumed. The feeder's supply entity decides whether the
 * consumer counts as water or food. Removal turns the remaining supply back into items for the
 * player before the base removal.
 */
using System;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.ViewModels;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using Feeder = LifeInCalradia_Housing.Models.UsablePrefabs.Feeder;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityConsumer : GameEntityAnimalPrefab
    {
        public enum EnumConsumerType
        {
            /// <summary>
            /// Marks a consumer that has no feeder.
            /// </summary>
            Invalide = -1,
            Food,
            Water
        }

        /// <summary>
        /// Fresh state for a new build. It is replaced by the saved state on load and by
        /// SetConsumerSaveableToFeeder.
        /// </summary>
        public GameEntityConsumerSaveable ConsumerSaveable { get; private set; } = new();
        public EnumConsumerType ConsumerType;
        private Feeder _feeder;

        public override void InitializeFromBuildPrefabItem(SelectItem buildPrefabItem,
            DynamicGameEntitySaveable entitySaveable = null, bool addNewUUID = false)
        {
            base.InitializeFromBuildPrefabItem(buildPrefabItem, entitySaveable, addNewUUID);
            if (entitySaveable is GameEntityConsumerSaveable gameEntityConsumerSaveable)
            {
                ConsumerSaveable = gameEntityConsumerSaveable;
            }

            InitialiseFeeder();
        }

        private void InitialiseFeeder()
        {
            if (GameEntity != null)
            {
                foreach (var gameEntity in GameEntity.GetChildren())
                {
                    var feeder = gameEntity.GetFirstScriptOfType<Feeder>();
                    if (feeder != null)
                    {
                        _feeder = feeder;
                        // The feeder's item overwrites any saved SupplyStringId, so the refunded
                        // item follows the feeder.
                        ConsumerSaveable.SupplyStringId = _feeder.SupplyItemObjectStringId;
                        _feeder.Initialize(ConsumerSaveable);
                        // Only the first child with a Feeder script is used.
                        break;
                    }
                }
            }
        }

        public void SetConsumerSaveableToFeeder(GameEntityConsumerSaveable consumerSaveable)
        {
            // A null state is ignored and the current one is kept.
            if (consumerSaveable != null)
            {
                ConsumerSaveable = consumerSaveable;
                _feeder?.SetGameEntityConsumerSaveable(consumerSaveable);
            }
        }

        public EnumConsumerType GetConsumerType()
        {
            // Only the water_bucket supply entity counts as water; any other feeder supply is
            // food.
            return _feeder == null
                ? EnumConsumerType.Invalide
                : _feeder.SupplyGameEntityStringId == "water_bucket"
                    ? EnumConsumerType.Water
                    : EnumConsumerType.Food;
        }
        
        public override void OnRemove()
        {
            var amountSupply = ConsumerSaveable.RemainingCount;
            if (amountSupply > 0 && _feeder != null)
            {
                var itemObject = ItemsHandler.GetItemObject(_feeder.SupplyItemObjectStringId);
                if (itemObject != null)
                {
                    // The remaining supply is rounded to a whole number and then divided by
                    // Feeder.SUPPLY_FACTOR to get items, reversing the multiplication in
                    // AddSupply.
                    var numOfSupply = (int)Math.Round(amountSupply)/Feeder.SUPPLY_FACTOR;
                    GlobalHelper.PlayerRosterAddToCounts(itemObject, numOfSupply, true);
                }
            }
            base.OnRemove();
        }

        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntityConsumerSaveable(this);
        }
    }
}
