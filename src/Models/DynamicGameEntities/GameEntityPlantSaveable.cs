/*
 * Stores the saved state of a planted seed and rebuilds the plant from it. A plant record holds a
 * seed id, a state, a cooldown in days and a remaining harvest count. UpdateState resets these on
 * each state change, and ApplyDailyCooldown counts the cooldown down, moving a growing or waiting
 * plant to Harvest at zero. Instantiate respawns a saved plant at its stored transform.
 * InstantiatePlant creates a new record with a randomly turned, slightly lowered frame and can
 * force it straight into the growing state for previews.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Farming;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using SandBox.Objects;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;
namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityPlantSaveable : DynamicGameEntitySaveable
    {
        /// <summary>
        /// Holds a Plant.EnumState value cast to int.
        /// </summary>
        [SaveableField(2)]
        public int State;

        [SaveableField(3)]
        public int Cooldown;

        [SaveableField(4)]
        public int RemainingCount;

        [SaveableField(1)]
        public string SeedStringId = string.Empty;


        public GameEntityPlantSaveable() { }
        /// <summary>
        /// The frame is altered once here, so the stored Transform already includes the random turn
        /// and the lowering.
        /// </summary>
        public GameEntityPlantSaveable(MatrixFrame matrixFrame, string seedStringId, bool forceGrowing = false)
        {
            Prefab = "plant_lic";
            Transform = new Transform(TransformMatrixFrame(matrixFrame), true);
            SeedStringId = seedStringId;
            if (forceGrowing)
            {
                ForceGrowingState();
            }
        }

        /// <summary>
        /// For preview plant (Force to set the plant to grow state)
        /// </summary>
        private void ForceGrowingState()
        {
            // An unknown seed id leaves the state, cooldown and count at their defaults.
            Seed seed = ItemsHandler.Seeds.Find(s => s.ItemStringId == SeedStringId);
            if (seed != null)
            {
                State = (int)Plant.EnumState.Growing;
                RemainingCount = seed.GetHarvestCount();
                Cooldown = seed.GrowingCooldown;
            }
        }

        /// <summary>
        /// Instantiate a new prefab of the plant from saved data
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        public override GameEntity Instantiate(Scene scene, Property property)
        {
            // Spawns directly at the saved frame.
            GameEntity gameEntity = GameEntity.Instantiate(scene, Prefab, Transform.GetMatrixFrame());
            if (gameEntity != null)
            {
                Property = property;
                Plant plant = gameEntity.GetFirstScriptOfType<Plant>();
                // A plant whose script is missing or whose Initialize fails returns null, and the
                // spawned entity is removed from the scene.
                if (plant != null && plant.Initialize(this))
                {
                    return plant.GameEntity;
                }
                scene.RemoveEntity(gameEntity, 0);
            }

            return null;
        }

        /// <summary>
        /// Instantiate a new prefab of the plant
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="matrixFrame"></param>
        /// <param name="seedStringId"></param>
        /// <returns></returns>
        public static GameEntityPlantSaveable InstantiatePlant(Scene scene, MatrixFrame matrixFrame, Property property, string seedStringId = "", bool forceGrowing = false)
        {
            GameEntityPlantSaveable plantEntitySaveable = new GameEntityPlantSaveable(matrixFrame, seedStringId, forceGrowing);
            // Spawned without a frame, then moved to the record's transform.
            GameEntity gameEntity = GameEntity.Instantiate(scene, plantEntitySaveable.Prefab, true);

            if (gameEntity != null)
            {
                plantEntitySaveable.Property = property;
                gameEntity.SetGlobalFrame(plantEntitySaveable.Transform.GetMatrixFrame());
                Plant plant = gameEntity.GetFirstScriptOfType<Plant>();
                if (plant != null)
                {
                    // The record is returned whenever a Plant script exists, whatever Initialize
                    // returns.
                    plant.Initialize(plantEntitySaveable);
                    return plantEntitySaveable;
                }
            }

            return null;
        }

        /// <summary>
        /// Transform matrix frame with a random rotation around up axis & move it at bottom
        /// </summary>
        /// <param name="matrixFrame"></param>
        /// <returns></returns>
        private MatrixFrame TransformMatrixFrame(MatrixFrame matrixFrame)
        {
            // Next(0, 360) yields 0 to 359 as the rotation amount. The origin then drops 0.08,
            // e.g. z 10.00 becomes 9.92.
            matrixFrame.rotation.RotateAboutUp(GlobalHelper.Instance.Random.Next(0, 360));
            matrixFrame.origin.z -= 0.08f;
            return matrixFrame;
        }

        public bool IsGrowing()
        {
            return State == (int)Plant.EnumState.Growing;
        }

        public bool IsHarvest()
        {
            return State == (int)Plant.EnumState.Harvest;
        }

        public bool IsWaitingNextHarvest()
        {
            return State == (int)Plant.EnumState.WaitingNextHarvest;
        }

        public bool CanBeHarvest()
        {
            // All three conditions must hold: the cooldown is finished, harvests remain, and the
            // state is Harvest.
            return Cooldown <= 0 && RemainingCount > 0 && IsHarvest();
        }

        public bool CanRemoveCooldown()
        {
            // The cooldown only counts down while the plant is growing or waiting for its next
            // harvest.
            return State == (int)Plant.EnumState.Growing || State == (int)Plant.EnumState.WaitingNextHarvest;
        }

        /// <summary>
        /// Update state of the plant
        /// </summary>
        /// <param name="enumState"></param>
        /// <param name="seed"></param>
        public void UpdateState(Plant.EnumState enumState, Seed seed)
        {
            State = (int)enumState;
            switch (enumState)
            {
                case Plant.EnumState.Growing:
                case Plant.EnumState.WaitingNextHarvest:
                    // Both the growing and waiting states reload all three values from the seed,
                    // so each wait lasts the full GrowingCooldown. These states need a non-null
                    // seed.
                    SeedStringId = seed.ItemStringId;
                    Cooldown = seed.GrowingCooldown;
                    RemainingCount = seed.GetHarvestCount();
                    break;
                case Plant.EnumState.Harvest:
                    break;
                case Plant.EnumState.None:
                    // None clears the seed and cooldown but keeps RemainingCount.
                    SeedStringId = string.Empty;
                    Cooldown = 0;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called on each day at map (cooldown - 1 if it is growing)
        /// Displays a message when it is ready to harvest
        /// </summary>
        /// <param name="settlementName"></param>
        public void ApplyDailyCooldown(TextObject settlementName)
        {
            if (CanRemoveCooldown())
            {
                // For example, Cooldown 1 drops to 0 and the plant turns to Harvest, while
                // Cooldown 3 takes three daily calls.
                Cooldown--;
                if (Cooldown <= 0)
                {
                    State = (int)Plant.EnumState.Harvest;
                    // The ready message appears only with debug display on.
                    if (Settings.DebugDisplay)
                    {
                        TextHelper.DisplayMessage($"# {SeedStringId} is ready to harvest at {settlementName}", false);
                    }
                }
            }
        }
    }
}
