/*
 * Registers the mod's saveable model types and collection types with the game's save system so
 * that campaign saves can store and restore them. The constructor's base id is paired with each
 * value of the private SaveId enum to identify a type in save data. The game's save system calls
 * DefineClassTypes and DefineContainerDefinitions on this definer. Each SaveId member is used by
 * exactly one class definition.
 */
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Handlers
{
    public class SaveableHandler : SaveableTypeDefiner
    {
        /// <summary>
        /// These values are written into save files, so existing members must keep their numbers:
        /// inserting or reordering members ahead of implicitly numbered ones would shift those
        /// numbers and break loading of older saves. New types belong at the end.
        /// </summary>
        private enum SaveId
        {
            Transform = 1,
            DynamicGameEntitySaveable,
            GameEntityGroupSaveable,
            GameEntityPlantSaveable,
            Property,
            PropertyBox,
            /// <summary>
            /// The explicit 8 leaves 7 unassigned. PropertyTavern then continues at 9,
            /// SettlementHousing at 10, and so on up to GameEntityHarvestableEmptySaveable at 24.
            /// </summary>
            PropertyHouse = 8,
            PropertyTavern,
            SettlementHousing,
            GameEntityChestSaveable,
            AnimalSaveable,
            PropertyBoxAnimalHusbandry,
            Cooldown,
            GameEntityAnimalPrefabSaveable,
            GameEntityConsumerSaveable,
            Employee,
            GameEntitySceneSaveable,
            PropertyLocation,
            SaveableProperties,
            GameEntityHarvestableSaveable,
            PropertyMine,
            PropertyForest,
            GameEntityHarvestableEmptySaveable,
        }

        /// <summary>
        /// The base id is shared by every type registered here, and it must not change once saves
        /// exist that use it.
        /// </summary>
        public SaveableHandler() : base(38910905) { }

        /// <summary>
        /// Each model class is paired with its SaveId value. The grouping only aids reading,
        /// because identity comes from the id and not from call order.
        /// </summary>
        protected override void DefineClassTypes()
        {
            base.AddClassDefinition(typeof(Transform), (int)SaveId.Transform, null);
            base.AddClassDefinition(typeof(DynamicGameEntitySaveable), (int)SaveId.DynamicGameEntitySaveable, null);
            base.AddClassDefinition(typeof(GameEntityGroupSaveable), (int)SaveId.GameEntityGroupSaveable, null);
            base.AddClassDefinition(typeof(GameEntityPlantSaveable), (int)SaveId.GameEntityPlantSaveable, null);
            base.AddClassDefinition(typeof(GameEntityChestSaveable), (int)SaveId.GameEntityChestSaveable, null);
            base.AddClassDefinition(typeof(GameEntityAnimalPrefabSaveable), (int)SaveId.GameEntityAnimalPrefabSaveable, null);
            base.AddClassDefinition(typeof(GameEntityConsumerSaveable), (int)SaveId.GameEntityConsumerSaveable, null);
            base.AddClassDefinition(typeof(GameEntitySceneSaveable), (int)SaveId.GameEntitySceneSaveable, null);
            base.AddClassDefinition(typeof(GameEntityHarvestableSaveable), (int)SaveId.GameEntityHarvestableSaveable, null);
            base.AddClassDefinition(typeof(GameEntityHarvestableEmptySaveable), (int)SaveId.GameEntityHarvestableEmptySaveable, null);

            base.AddClassDefinition(typeof(AnimalSaveable), (int)SaveId.AnimalSaveable, null);

            base.AddClassDefinition(typeof(Cooldown), (int)SaveId.Cooldown, null);

            base.AddClassDefinition(typeof(Employee), (int)SaveId.Employee, null);

            base.AddClassDefinition(typeof(SaveableProperties), (int)SaveId.SaveableProperties, null);

            base.AddClassDefinition(typeof(Property), (int)SaveId.Property, null);
            base.AddClassDefinition(typeof(PropertyBox), (int)SaveId.PropertyBox, null);
            base.AddClassDefinition(typeof(PropertyLocation), (int)SaveId.PropertyLocation, null);

            base.AddClassDefinition(typeof(PropertyHouse), (int)SaveId.PropertyHouse, null);
            base.AddClassDefinition(typeof(PropertyTavern), (int)SaveId.PropertyTavern, null);
            base.AddClassDefinition(typeof(PropertyBoxAnimalHusbandry), (int)SaveId.PropertyBoxAnimalHusbandry, null);
            base.AddClassDefinition(typeof(PropertyMine), (int)SaveId.PropertyMine, null);
            base.AddClassDefinition(typeof(PropertyForest), (int)SaveId.PropertyForest, null);

            base.AddClassDefinition(typeof(SettlementHousing), (int)SaveId.SettlementHousing, null);
        }

        /// <summary>
        /// Registers the exact generic collection types that the saved models hold, such as the
        /// string-keyed housing dictionary. A saved field using another collection shape would need
        /// its own line here.
        /// </summary>
        protected override void DefineContainerDefinitions()
        {
            base.ConstructContainerDefinition(typeof(List<DynamicGameEntitySaveable>));
            base.ConstructContainerDefinition(typeof(List<Property>));
            base.ConstructContainerDefinition(typeof(Dictionary<string, SettlementHousing>));
            base.ConstructContainerDefinition(typeof(List<Cooldown>));
            base.ConstructContainerDefinition(typeof(List<Employee>));
        }
    }
}
