/*
 * An animal prefab entity that adds nothing to GameEntityAnimalPrefab.
 */
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityBreeding : GameEntityAnimalPrefab
    {
    }
}
