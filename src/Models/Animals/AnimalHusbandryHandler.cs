/*
 * Tracks which placed entities of one animal husbandry property are breeding, training or consumer
 * entities, in three separate lists. OnAnimalPrefabAdded sorts an entity by its runtime type,
 * testing breeding, then training, then consumer, so only the first match is registered. Consumers
 * also get their saveable attached and linked back to the property. OnAnimalPrefabRemoved follows
 * the same order to unregister, and Clear empties all three lists. The getters hand out the live
 * lists, so callers see later changes and can alter the handler's state.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;


namespace LifeInCalradia_Housing.Models.Animals
{
    public class AnimalHusbandryHandler
    {
        public const int MAX_TRAINING_HORSE = 2;
        public const int MAX_HORSE_PER_TRAINING = 10;
        /// <summary>
        /// The owning property; it is written into each consumer saveable's Property when that
        /// consumer is registered.
        /// </summary>
        readonly PropertyBoxAnimalHusbandry _animalHusbandry;
        /// <summary>
        /// These list references are fixed for the handler's lifetime; only their contents change,
        /// through the add, remove and Clear methods.
        /// </summary>
        readonly List<GameEntityBreeding> _lstBreeding = new List<GameEntityBreeding>();
        readonly List<GameEntityTraining> _lstTraining = new List<GameEntityTraining>();
        readonly List<GameEntityConsumer> _lstConsumer = new List<GameEntityConsumer>();

        /// <summary>
        /// A handler is bound to one property at construction and keeps it; there is no way to
        /// rebind it.
        /// </summary>
        public AnimalHusbandryHandler(PropertyBoxAnimalHusbandry animalHusbandry)
        {
            _animalHusbandry = animalHusbandry;
        }


        /// <summary>
        /// entitySaveable is read only on the consumer branch; an entity of none of the three types
        /// is ignored.
        /// </summary>
        public void OnAnimalPrefabAdded(DynamicGameEntity animalPrefab, DynamicGameEntitySaveable entitySaveable)
        {
            if (animalPrefab is GameEntityBreeding animalPrefabBreeding)
            {
                AddBreedding(animalPrefabBreeding);
            }
            else if (animalPrefab is GameEntityTraining animalPrefabTraining)
            {
                AddTraining(animalPrefabTraining);
            }
            else if (animalPrefab is GameEntityConsumer animalPrefabConsumer)
            {
                // Order matters: the saveable is attached first because the next step writes
                // Property through ConsumerSaveable.
                animalPrefabConsumer.SetConsumerSaveableToFeeder(entitySaveable as GameEntityConsumerSaveable);
                animalPrefabConsumer.ConsumerSaveable.Property = _animalHusbandry;
                AddConsumer(animalPrefabConsumer);
            }
        }

        /// <summary>
        /// Removing an entity that was never registered changes nothing, since List.Remove then
        /// just returns false.
        /// </summary>
        public void OnAnimalPrefabRemoved(DynamicGameEntity animalPrefab)
        {
            if (animalPrefab is GameEntityBreeding animalPrefabBreeding)
            {
                RemoveBreedding(animalPrefabBreeding);
            }
            else if (animalPrefab is GameEntityTraining animalPrefabTraining)
            {
                RemoveTraining(animalPrefabTraining);
            }
            else if (animalPrefab is GameEntityConsumer animalPrefabConsumer)
            {
                RemoveConsumer(animalPrefabConsumer);
            }
        }

        #region Breeding
        /// <summary>
        /// Returns the internal list itself, not a copy, so adds and removes made later show up in
        /// it.
        /// </summary>
        public List<GameEntityBreeding> GetAllBreedings()
        {
            return _lstBreeding;
        }
        void AddBreedding(GameEntityBreeding entityBreeding)
        {
            // Find returns null when no registered entry equals the argument, so a repeated add
            // leaves a single entry per entity.
            if (_lstBreeding.Find(b => b == entityBreeding) == null) //avoid dupliqued request..
            {
                _lstBreeding.Add(entityBreeding);
            }
        }

        void RemoveBreedding(GameEntityBreeding entityBreeding)
        {
            _lstBreeding.Remove(entityBreeding);
        }
        #endregion

        #region Training
        /// <summary>
        /// Return all training register
        /// </summary>
        /// <returns></returns>
        public List<GameEntityTraining> GetAllTraining()
        {
            return _lstTraining;
        }
        /// <summary>
        /// Add GameEntityTraining
        /// </summary>
        /// <param name="entityTraining"></param>
        void AddTraining(GameEntityTraining entityTraining)
        {
            if (_lstTraining.Find(b => b == entityTraining) == null) //avoid dupliqued request..
            {
                _lstTraining.Add(entityTraining);
            }
        }
        /// <summary>
        /// Remove GameEntityTraining
        /// </summary>
        /// <param name="entityTraining"></param>
        void RemoveTraining(GameEntityTraining entityTraining)
        {
            _lstTraining.Remove(entityTraining);
        }
        #endregion

        #region Consumer
        /// <summary>
        /// Return all consumers
        /// </summary>
        /// <returns></returns>
        public List<GameEntityConsumer> GetAllConsumer()
        {
            return _lstConsumer;
        }
        /// <summary>
        /// Add GameEntityConsumer
        /// </summary>
        /// <param name="consumer"></param>
        void AddConsumer(GameEntityConsumer consumer)
        {
            if (_lstConsumer.Find(c => c == consumer) == null) //Avoid dupiqued request..
            {
                _lstConsumer.Add(consumer);
            }
        }
        /// <summary>
        /// Remove GameEntityConsumer
        /// </summary>
        /// <param name="consumer"></param>
        void RemoveConsumer(GameEntityConsumer consumer)
        {
            _lstConsumer.Remove(consumer);
        }
        #endregion

        /// <summary>
        /// Only the registrations are dropped; the entities and their saveables are not touched.
        /// </summary>
        public void Clear()
        {
            _lstBreeding.Clear();
            _lstTraining.Clear();
            _lstConsumer.Clear();
        }
    }
}
