/*
 * Handles hits on a growing crop. Depending on ripeness and tool, each hit may give the player an
 * item and uses up one unit of the plant's RemainingCount. Initialize must first bind the saved
 * plant and its Seed; until then hits are ignored. When the count runs out, CheckRemainingCount
 * moves the saved plant to its next state through the Plant script on the root entity, may return
 * a seed, and removes this entity from the scene.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Farming;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class HarvestablePlant : MissionObject
    {
        private GameEntityPlantSaveable _entityPlant;
        private Seed _seed;

        public HarvestablePlant()
        {
        }

        public void Initialize(GameEntityPlantSaveable entityPlant, Seed seed)
        {
            _entityPlant = entityPlant;
            _seed = seed;
        }

        private bool CanBeHit(Agent attackerAgent, MissionWeapon weapon)
        {
            // Requires a human attacker, a weapon with MaxAmmo 0 and an active housing settlement.
            return attackerAgent.IsHuman && weapon.MaxAmmo == 0 && HousingBehavior.Instance.CurrentSettlementHousing is not null;
        }

        protected override bool OnHit(Agent attackerAgent, int damage, TaleWorlds.Library.Vec3 impactPosition, TaleWorlds.Library.Vec3 impactDirection, in MissionWeapon weapon, TaleWorlds.Engine.ScriptComponentBehavior attackerScriptComponentBehaviour, out bool reportDamage)
        {
            if (CanBeHit(attackerAgent, weapon) && _entityPlant is not null && _seed is not null)
            {
                bool isToolValid = _seed.IsToolValid(weapon);
                bool isPlayerProperty = _entityPlant.Property is not null && (_entityPlant.Property.IsPlayerOwner || _entityPlant.Property.HasState(Property.EnumState.TemporaryAccess));
                ItemObject itemObject;
                if (_entityPlant.CanBeHarvest())
                {
                    // On a ripe plant, the right tool gives the crop and a wrong tool gives
                    // ItemWrongTool, which is Trash for non-tree seeds.
                    itemObject = isToolValid ? _seed.ItemHarvest : _seed.ItemWrongTool;
                }
                else
                {
                    // An unripe plant hit with the right tool is left untouched and keeps its
                    // count.
                    if (isToolValid)
                    {
                        reportDamage = false;
                        return false;
                    }

                    TextHelper.DisplayMessage(new TextObject("{=yoT9am5V}It doesn't seem very effective.").ToString());
                    // A wrong tool on an unripe plant still costs a unit. The roll decides between
                    // ItemWrongTool and no item.
                    itemObject = _seed.GiveHarvest() ? _seed.ItemWrongTool : null;
                }

                GlobalHelper.PlayerRosterAddToCounts(itemObject, 1, true);
                _entityPlant.RemainingCount--;
                CheckRemainingCount();
            }

            reportDamage = false;
            return false;
        }

        private void CheckRemainingCount()
        {
            if (_entityPlant is null || _seed is null) return;
            if (_entityPlant.RemainingCount <= 0)
            {
                if (GameEntity.Root.GetFirstScriptOfType<Plant>() is { } script)
                {
                    // Seeds with a harvested stage go back to waiting for the next harvest after a
                    // harvest. Everything else resets to None and may give its seed back.
                    if (_seed.IsInstanciateOtherGameEntity() && _entityPlant.IsHarvest())
                    {
                        _entityPlant.UpdateState(Plant.EnumState.WaitingNextHarvest, _seed);
                    }
                    else
                    {
                        _entityPlant.UpdateState(Plant.EnumState.None, _seed);

                        if (_seed.GiveSeed())
                        {
                            GlobalHelper.PlayerRosterAddToCounts(_seed.ItemSeed, 1, true);
                        }
                    }

                    // Refreshes the plant from the new saved state.
                    script.UpdatePlant();
                }

                // This runs even when no Plant script is found, so the entity is removed whenever
                // the count reaches zero.
                GameEntity.Scene.RemoveEntity(GameEntity, 0);
                TextHelper.DisplayMessage(new TextObject("{=UcLe3Qvf}There is nothing left to harvest.").ToString());
            }
        }
    }
}
