/*
 * Runs a mine property whose ore stock persists between visits. Gaining access rolls a new
 * OresCount, and losing it wipes the count and the saved entities. On scene load, each tagged rock
 * with a harvestable script is matched to a saved entry by world position. Unmatched rocks get a
 * new entry and a share of the stock, and each rock's MineRock script is bound to its entry. At
 * mission end, the remaining counts are summed back into OresCount.
 */
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.Properties
{
    public class PropertyMine : PropertyLocation
    {
        public override bool OwnerAccepted => false;

        private const int MIN_ORES = 25;
        private const int MAX_ORES = 100;

        private const string ORE_COUNT_PROPERTY = "OreCount";
        private int OresCount
        {
            // Kept in SaveableProperties so it survives saves. It is removed when access ends.
            get => this.SaveableProperties.GetValue<int>(ORE_COUNT_PROPERTY);
            set
            {
                this.SaveableProperties.SetProperty(ORE_COUNT_PROPERTY, value);
            }
        }

        /// <summary>
        /// Holds only the entries bound to rocks found in the current scene, and OnEndMission sums
        /// just these.
        /// </summary>
        private List<GameEntityHarvestableSaveable> _lstHarvestableSaveale = new List<GameEntityHarvestableSaveable>();
        public PropertyMine(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, LocationXml locationXml)
            : base(location, settlementHousing, propertyHandler, locationXml)
        {
        }

        public override void AfterDynamicEntitiesInstantiate(Scene scene)
        {
            base.AfterDynamicEntitiesInstantiate(scene);

            InitializeGameEntityFromScene(scene);

            TextHelper.DisplayMessage($"Total ores = {OresCount}", true);
        }

        private void InitializeGameEntityFromScene(Scene scene)
        {
            _lstHarvestableSaveale = new List<GameEntityHarvestableSaveable>();

            List<GameEntity> lstMineRockEntities = scene.FindEntitiesWithTag("mine_rock_lic").ToList();

            int totalOresLeft = OresCount;
            // Integer share per rock, so 50 ores over 4 rocks gives 12.
            int avgOresPerRock = (int)System.Math.Floor((float)(OresCount / lstMineRockEntities.Count));
            for (int i = 0; i < lstMineRockEntities.Count; i++)
            {
                GameEntity mineRock = lstMineRockEntities[i];
                GameEntityHarvestable harvestable = mineRock.GetFirstScriptOfType<GameEntityHarvestable>();

                if (harvestable == null)
                    continue;

                DynamicGameEntitySaveable dynEntity = GetDynamicGameEntitySaveableByPositon(harvestable, out bool isNew);
                if (!(dynEntity is GameEntityHarvestableSaveable entitySaveable))
                    continue;

                _lstHarvestableSaveale.Add(entitySaveable);

                // Only new entries receive ore, and a matched entry keeps the RemainingCount it
                // already had.
                if (isNew)
                {
                    int ores;
                    //first instantiate
                    if (totalOresLeft >= avgOresPerRock)
                    {
                        ores = avgOresPerRock;
                        totalOresLeft -= avgOresPerRock;
                    }
                    else
                    {
                        ores = totalOresLeft;
                        totalOresLeft = 0 ;
                    }

                    entitySaveable.RemainingCount = ores;
                }

                // The MineRock script sits on the rock's first child, not on the tagged entity
                // itself.
                MineRock mineRockScript = mineRock.GetChild(0).GetFirstScriptOfType<MineRock>();
                if (mineRockScript == null)
                    continue;

                mineRockScript.Initialize(entitySaveable);
            }
        }

        private DynamicGameEntitySaveable GetDynamicGameEntitySaveableByPositon(GameEntityHarvestable entityHarvestable, out bool isNew)
        {
            // Matching needs the exact same world position, so a rock that moved in the scene is
            // treated as new.
            DynamicGameEntitySaveable dynGameEntitySaveable = GameEntitySaveables.Find(g => g.Transform.GetPosition() == entityHarvestable.GameEntity.GlobalPosition);
            isNew = dynGameEntitySaveable == null;

            if (dynGameEntitySaveable == null)
            {
                dynGameEntitySaveable = entityHarvestable.GetDynamicGameEntitySaveable();
                GameEntitySaveables.Add(dynGameEntitySaveable);
            }
               
            return dynGameEntitySaveable;
        }


        /// <summary>
        /// Priced as MIN_ORES units of iron at the current item price.
        /// </summary>
        public override int GetAccessPrice()
            => GlobalHelper.GetItemPrice("iron") * MIN_ORES;

        public override void OnStateChange()
        {
            base.OnStateChange();

            // Gaining access rolls a fresh stock between 30 and MAX_ORES. Losing it drops the
            // count and all saved rock entries, so the next rental redistributes from scratch.
            if (CanTemporaryAccess)
                OresCount = GlobalHelper.Instance.Random.Next(30, MAX_ORES);
            else
            {
                this.SaveableProperties.RemoveProperty(ORE_COUNT_PROPERTY);
                this.GameEntitySaveables.Clear();
            }
        }

        public override void OnEndMission()
        {
            base.OnEndMission();

            // Rocks left at 12, 0, 5 and 12 store 29, which the next visit splits among any new
            // entries.
            OresCount = _lstHarvestableSaveale.Sum((h) => h.RemainingCount);

            TextHelper.DisplayMessage($"Total ores = {OresCount}", true);
        }
    }
}
