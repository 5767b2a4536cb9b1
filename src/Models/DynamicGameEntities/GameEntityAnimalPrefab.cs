/*
 * Animal prefab: a moveable entity that also stores an animal type. Its saveable record adds that
 * type as an int and a count of AnimalShelter mission targets found in the entity's child tree.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityAnimalPrefab : GameEntityMoveable
    {
        public AnimalSaveable.EnumAnimalType AnimalType;

        public GameEntityAnimalPrefab() : base()
        {
        }

        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntityAnimalPrefabSaveable(this);
        }
    }
    public class GameEntityAnimalPrefabSaveable : DynamicGameEntitySaveable
    {
        [SaveableField(1)]
        public int AnimalType;
        [SaveableField(2)]
        public int SpawnPointCount;
        public GameEntityAnimalPrefabSaveable(GameEntityAnimalPrefab entityAnimalPrefab)
            : base(entityAnimalPrefab)
        {
            AnimalType = (int)entityAnimalPrefab.AnimalType;
            // Collects the targets again at save time, so the count reflects the children the
            // entity has at that moment.
            SpawnPointCount = entityAnimalPrefab.GetAllMissionTarget().FindAll(t=> t.TargetType == MissionTarget.EnumTargetType.AnimalShelter).Count;
        }        
    }
}
