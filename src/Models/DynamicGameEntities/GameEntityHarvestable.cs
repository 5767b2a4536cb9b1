/*
 * A group entity whose save data is a GameEntityHarvestableSaveable instead of the plain group
 * save.
 */
using LifeInCalradia_Housing.Missions;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityHarvestable : GameEntityGroup
    {
        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntityHarvestableSaveable(this);
        }
    }
}
