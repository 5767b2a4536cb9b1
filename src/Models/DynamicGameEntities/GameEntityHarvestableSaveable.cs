/*
 * Base saved record for harvestable entities. It keeps the remaining count and harvest item id in
 * a SaveableProperties bag, keyed by the property names. When built from a live entity, it copies
 * these values and the authorized tools from the HarvestablePrefab script on CurrentGameEntity.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities;

public class GameEntityHarvestableSaveable : DynamicGameEntitySaveable
{
    #region Properties

    private const string REMAINING_COUNT_PROPERTY = nameof(RemainingCount);

    private const string HARVEST_ITEM_STRING_ID_PROPERTY = nameof(HarvestItemStringId);

    public int RemainingCount
    {
        get => this.SaveableProperties.GetValue<int>(REMAINING_COUNT_PROPERTY);
        set => this.SaveableProperties.SetProperty(REMAINING_COUNT_PROPERTY, value);
    }

    public string HarvestItemStringId
    {
        get => this.SaveableProperties.GetValue<string>(HARVEST_ITEM_STRING_ID_PROPERTY) ?? string.Empty;
        set => this.SaveableProperties.SetProperty(HARVEST_ITEM_STRING_ID_PROPERTY, value);
    }

    /// <summary>
    /// Looked up through ItemsHandler on every read, so it follows whatever HarvestItemStringId
    /// currently holds.
    /// </summary>
    public ItemObject? HarvestItem => ItemsHandler.GetItemObject(HarvestItemStringId);

    /// <summary>
    /// Default cap of 10, which subclasses may override.
    /// </summary>
    public virtual int MaxHarvestCount => 10;

    /// <summary>
    /// Base records cannot be instantiated directly; GameEntityHarvestableEmptySaveable overrides
    /// this to true.
    /// </summary>
    public override bool CanBeInstantiate => false;

    #endregion

    #region Fields

    /// <summary>
    /// The only field here marked SaveableField; the count and item id live inside it, not in
    /// fields of their own.
    /// </summary>
    [SaveableField(1)] public SaveableProperties SaveableProperties = new();

    public List<string> ToolsAutorized = [];

    #endregion

    #region Constructors

    public GameEntityHarvestableSaveable()
    {
    }

    public GameEntityHarvestableSaveable(GameEntityHarvestable entityHarvestable) : base(entityHarvestable)
    {
        // With no current entity or no HarvestablePrefab script, the count, item id and tool list
        // keep their defaults.
        if (entityHarvestable.CurrentGameEntity != null && entityHarvestable.CurrentGameEntity.HasScriptOfType<HarvestablePrefab>())
        {
            HarvestablePrefab script = entityHarvestable.CurrentGameEntity.GetFirstScriptOfType<HarvestablePrefab>();
            RemainingCount = script.RemainingCount;
            HarvestItemStringId = script.HarvestItemStringId;
            ToolsAutorized = script.ToolsAuthorized;
        }
    }

    #endregion

    #region Methods

    public override GameEntity? Instantiate(Scene scene, Property? property = null)
    {
        // The bag may be null after loading, so it is recreated before the base instantiates the
        // entity.
        this.SaveableProperties ??= new SaveableProperties();
        return base.Instantiate(scene, property);
    }
    #endregion Methods

    #region Functions
    /// <summary>
    /// Lowers the stored count by one. MaxHarvestCount is not consulted, so callers decide when
    /// harvesting stops.
    /// </summary>
    public void RemoveFromCount()
    {
        RemainingCount--;
    }

    #endregion
}
