/*
 * Saved form of an empty harvestable. It stores the spawned child prefab's id and the harvest flag
 * in the inherited SaveableProperties bag, keyed by the property names, alongside what the base
 * captures. Unlike its base, it reports itself as instantiable.
 */
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities;

public class GameEntityHarvestableEmptySaveable : GameEntityHarvestableSaveable
{
    #region Properties

    private const string PREFAB_STRING_ID_PROPERTY = nameof(PrefabStringId);

    private const string CAN_BE_HARVEST_PROPERTY = nameof(CanBeHarvest);

    public override bool CanBeInstantiate => true;

    public string PrefabStringId
    {
        // A missing id reads as an empty string rather than null.
        get => this.SaveableProperties.GetValue<string>(PREFAB_STRING_ID_PROPERTY) ?? "";
        set => this.SaveableProperties.SetProperty(PREFAB_STRING_ID_PROPERTY, value);
    }

    public bool CanBeHarvest
    {
        get => this.SaveableProperties.GetValue<bool>(CAN_BE_HARVEST_PROPERTY);
        set => this.SaveableProperties.SetProperty(CAN_BE_HARVEST_PROPERTY, value);
    }

    #endregion

    #region Constructors

    public GameEntityHarvestableEmptySaveable()
    {

    }

    public GameEntityHarvestableEmptySaveable(GameEntityHarvestableEmpty harvestableEmpty) : base(harvestableEmpty)
    {
        // Prefab holds the container entity's name, while PrefabStringId holds the child that
        // InitializeFromSaveable respawns.
        Prefab = harvestableEmpty.GameEntity.Name;
        PrefabStringId = harvestableEmpty.CurrentGameEntity?.Name ?? "";
        CanBeHarvest = harvestableEmpty.CanBeHarvest;
    }
    #endregion Constructors
}
