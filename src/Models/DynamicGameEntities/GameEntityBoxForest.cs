/*
 * Fills a forest property's box with harvestable trees and controls the forest door. On
 * Initialize, a forest with no saved trees gets new trees at random valid spots, their count set
 * by the box's scaled area, and each new tree's saveable is added to the property's TreeSaveables.
 * A forest that already has saved trees rebuilds them from those saveables instead. After the
 * mission starts, the group tagged forest_door is found in the scene and shown open or closed from
 * ownership and access state, and OpenDoor can later switch it open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Missions;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using VegetationHelper = LifeInCalradia_Housing.Helpers.VegetationHelper;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityBoxForest : GameEntityBox
    {
        /// <summary>
        /// The target is one tree per 15 units of the box's scaled x*y area; see
        /// GetMaxVegetationsBySize.
        /// </summary>
        private const int SIZE_DIVIDER = 15;
        /// <summary>
        /// The try budget is the target tree count times this, shared by the whole loop rather than
        /// kept per tree.
        /// </summary>
        private const int MAX_TRIES_BY_VEGETATION = 100;
        private const string DOOR_TAG = "forest_door";
        private const string HARVESTABLE_PREFAB_NAME = "game_entity_harvestable_empty";
        /// <summary>
        /// Makes GetEditDataItem offer the Tags input for this box.
        /// </summary>
        public override bool HasTags => true;

        /// <summary>
        /// Set in InitializeDoor after the mission starts. It stays null before that, or when no
        /// tagged door group exists, and OpenDoor tolerates that.
        /// </summary>
        private GameEntityGroup _doors;

        public override void Initialize(BuildMisssion buildMisssion, ref List<GameEntity> deleteEntities)
        {
            base.Initialize(buildMisssion, ref deleteEntities);
            // Nothing is placed when the box is not a forest property or the property already has
            // general saved entities.
            if (PropertyBox is not PropertyForest propertyForest || propertyForest.GameEntitySaveables.Count > 0)
            {
                return;
            }

            // With no saved trees, new ones are generated. Otherwise the trees saved earlier are
            // recreated, so their positions persist.
            if (propertyForest.TreeSaveables.Count == 0)
            {
                InstantiateVegetationsByBoxSize(propertyForest);
            }
            else
            {
                InstantiateVegetations(propertyForest);
            }
        }

        public override void AfterMissionStart()
        {
            base.AfterMissionStart();
            InitializeDoor();
        }

        private void InitializeDoor()
        {
            if (PropertyBox is PropertyForest propertyForest)
            {
                _doors = GetDoors();
                // Index 1 shows the open door child and 0 the closed one. The door opens for the
                // owner or while temporary access is granted.
                bool isOpen = propertyForest.IsPlayerOwner || propertyForest.HasState(Property.EnumState.TemporaryAccess);
                _doors?.SetVisibilityIndex(isOpen ? 1 : 0);
            }
        }

        private GameEntityGroup GetDoors()
        {
            // Returns null when no entity carries the tag or the entity lacks a GameEntityGroup
            // script.
            GameEntity entity = Scene.FindEntityWithTag(DOOR_TAG);
            if (entity != null && entity.HasScriptOfType<GameEntityGroup>())
            {
                return entity.GetFirstScriptOfType<GameEntityGroup>();
            }

            return null;
        }

        public void OpenDoor()
        {
            // Does nothing if no door was found or InitializeDoor has not run yet.
            _doors?.SetVisibilityIndex(1);
        }

        /// <summary>
        /// Tries random spots inside the box's global bounds until maxVegetations attempts have
        /// each placed a tree or been retried, or until 100 tries per tree have been spent.
        /// </summary>
        private void InstantiateVegetationsByBoxSize(PropertyForest propertyForest)
        {
            List<VegetationHelper.Vegetation> vegetations = VegetationHelper.GetVegetationsByCulture(propertyForest.SettlementHousing.GetEnumCulture());
            var minPoint = GameEntity.GlobalBoxMin;
            var maxPoint = GameEntity.GlobalBoxMax;
            var maxVegetations = GetMaxVegetationsBySize();
            // With a scale of 10 by 12, 120 / 15 gives 8 trees and a budget of 800 tries.
            var remainingTries = maxVegetations * MAX_TRIES_BY_VEGETATION;
            // Because && stops at the first false test, the tries counter is only decremented
            // while trees are still missing.
            for (var i = 0; i < maxVegetations && remainingTries-- > 0; i++)
            {
                var randomPos = new Vec3(GlobalHelper.Instance.GetRandomFloat(minPoint.x, maxPoint.x), GlobalHelper.Instance.GetRandomFloat(minPoint.y, maxPoint.y),
                    GameEntity.GlobalPosition.z);
                // The spot must pass the box's own check and sit clear of every stored tree,
                // including trees placed earlier in this loop.
                if (IsPositionValid(randomPos) && propertyForest.TreeSaveables.All(g => HasSpaceBeetwen(randomPos, g.Transform.GetPosition(true))))
                {
                    // Rounding a random float over 0..Count-1 picks an index; with 3 kinds, it
                    // gives 0, 1 or 2.
                    VegetationHelper.Vegetation vegetation = vegetations[(int)Math.Round(GlobalHelper.Instance.GetRandomFloat(0, vegetations.Count - 1))];
                    float terrainHeight = Scene.GetTerrainHeight(new Vec2(randomPos.x, randomPos.y));
                    // The checks used the box's height, and only the accepted spot is then dropped
                    // onto the terrain.
                    randomPos.z = terrainHeight;
                    GameEntityHarvestableEmpty vegetationInstance = GetInstantiateVegetation(vegetation, propertyForest, GlobalHelper.GetNewGuid());
                    if (vegetationInstance != null)
                    {
                        // Trees are placed upright with no rotation.
                        MatrixFrame frame = new MatrixFrame(Mat3.Identity, randomPos);
                        vegetationInstance.GameEntity.SetGlobalFrame(ref frame);
                        // The tree's own saveable is kept, so its harvests count down what is saved.
                        if (vegetationInstance.CurrentGameEntity?.GetFirstScriptOfType<HarvestableForestTree>()?.HarvestableSaveable is GameEntityHarvestableEmptySaveable entitySaveable)
                        {
                            // The saved transform is taken from the final frame, so a reload puts
                            // the tree back at the same spot.
                            entitySaveable.Transform = new Transform(frame, true);
                            propertyForest.TreeSaveables.Add(entitySaveable);
                        }
                    }
                }
                else
                {
                    // A rejected spot repeats the same iteration, so a crowded box keeps retrying
                    // until it reaches the target count or runs out of tries.
                    i--;
                }
            }
        }

        /// <summary>
        /// Needs a gap of more than 0.25 on x or y, so two points that line up on a single axis
        /// but are far apart on the other pass.
        /// </summary>
        private bool HasSpaceBeetwen(Vec3 potision, Vec3 positonCompareWith)
        {
            var space = 0.25f;
            return Math.Abs(potision.x - positonCompareWith.x) > space || Math.Abs(potision.y - positonCompareWith.y) > space;
        }

        public int GetMaxVegetationsBySize()
        {
            Vec3 scale = GetScale();
            // Only x and y of the scale count. For example, 7 by 15 gives 105 / 15 = 7, and 10 by
            // 11 gives 110 / 15 ≈ 7.33, which rounds to 7.
            return (int)Math.Round(scale.x * scale.y / SIZE_DIVIDER);
        }

        private void InstantiateVegetations(PropertyForest propertyForest)
        {
            // Each saved tree instantiates itself in the scene; no new saveables are created here.
            foreach (GameEntityHarvestableEmptySaveable entityHarvestableEmptySaveable in propertyForest.TreeSaveables)
            {
                entityHarvestableEmptySaveable.Instantiate(Scene, propertyForest);
            }
        }

        private GameEntityHarvestableEmpty GetInstantiateVegetation(VegetationHelper.Vegetation vegetation, PropertyForest propertyForest, string uuid)
        {
            // Every generated tree yields hardwood, starts with 3 remaining harvests and lists axe
            // and hatchet as its authorized tools. Its prefab comes from the chosen vegetation
            // kind.
            GameEntityHarvestableEmptySaveable gameEntityHarvestableEmptySaveable = new GameEntityHarvestableEmptySaveable
            {
                UUID = uuid,
                Prefab = HARVESTABLE_PREFAB_NAME,
                PrefabStringId = vegetation.Prefab,
                CanBeHarvest = vegetation.CanBeHarvest,
                HarvestItemStringId = "hardwood",
                RemainingCount = 3,
                Property = propertyForest,
                ToolsAutorized = new List<string>
                {
                    "axe",
                    "hatchet"
                }
            };
            GameEntity entity = gameEntityHarvestableEmptySaveable.Instantiate(Scene, propertyForest);
            // The script gets the same UUID as the saveable, so both carry one id.
            if (entity != null && entity.HasScriptOfType<GameEntityHarvestableEmpty>())
            {
                var firstScriptOfType = entity.GetFirstScriptOfType<GameEntityHarvestableEmpty>();
                    firstScriptOfType.UUID = uuid;
            }
            // Returns null when instantiation fails or the entity has no
            // GameEntityHarvestableEmpty script.
            return entity?.GetFirstScriptOfType<GameEntityHarvestableEmpty>();
        }
    }
}
