/*
 * Rebuilds a harvestable tree from its saved record. When the record is an empty-harvestable one
 * and a scene is present, the method restores the harvest flag, spawns the saved prefab, and gives
 * it a HarvestableForestTree script initialized from the record. It then parents the spawned
 * entity under this one before base initialization runs. Saving goes the other way, packing this
 * entity into a new GameEntityHarvestableEmptySaveable.
 */
using LifeInCalradia_Housing.Models.MissionPrefabs;
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities;

public class GameEntityHarvestableEmpty : GameEntityHarvestable
{
    #region Fields

    public bool CanBeHarvest;

    #endregion

    #region Constructors

    public GameEntityHarvestableEmpty()
    {

    }

    #endregion Constructors

    #region Initializer

    public override void InitializeFromSaveable(DynamicGameEntitySaveable entitySaveable)
    {
        if(entitySaveable is GameEntityHarvestableEmptySaveable entityHarvestableEmptySaveable && Scene != null)
        {
            CanBeHarvest = entityHarvestableEmptySaveable.CanBeHarvest;
            GameEntity gameEntity = GameEntity.Instantiate(Scene, entityHarvestableEmptySaveable.PrefabStringId, true);
            if(gameEntity != null)
            {
                // The script is added by name and then fetched back; if the fetch finds nothing,
                // the spawned entity is neither tracked nor attached.
                gameEntity.CreateAndAddScriptComponent(nameof(HarvestableForestTree));
                HarvestableForestTree? harvestableTreePrefab = gameEntity?.GetFirstScriptOfType<HarvestableForestTree>();
                if(harvestableTreePrefab != null)
                {
                    // Set before Initialize; the saveable constructor later reads this entity's
                    // Name as PrefabStringId.
                    CurrentGameEntity = gameEntity;
                    harvestableTreePrefab.Initialize(entityHarvestableEmptySaveable);
                    GameEntity.AddChild(gameEntity, false);
                }
            }
        }
        // Runs in every case, including a mismatched record type or a null Scene.
        base.InitializeFromSaveable(entitySaveable);
    }

    public override DynamicGameEntitySaveable? GetDynamicGameEntitySaveable()
    {
        return new GameEntityHarvestableEmptySaveable(this);
    }
    #endregion Initializer
}
