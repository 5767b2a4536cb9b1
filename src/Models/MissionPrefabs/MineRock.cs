/*
 * Turns a rock entity into an ore node mined with a pickaxe. Named child entities provide its
 * intact look, its broken look, particles and the individual ore pieces. Initialize picks the
 * intact or broken look from the saved count and shows one ore piece per remaining unit, tracking
 * them in _oreEntities. Each successful hit hides and drops the first tracked piece and harvests
 * through the base class. Once the list is empty, the rock switches to its broken look.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Collections.Generic;
using TaleWorlds.Engine;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class MineRock : HarvestablePrefab
    {
        public const string TAG = "mine_rock_lic";
        private const string ORES_GROUP = "ores_group";
        private const string DESTROY_PREFAB = "destroyed_prefab";
        private const string UNDESTROY_PREFAB = "undestroyed_prefab";
        private const string PARTICULES = "particles";

        /// <summary>
        /// The visible ore children still to be mined, in child order. OnHit always takes index 0.
        /// </summary>
        private readonly List<GameEntity> _oreEntities = new();

        public MineRock()
        {
        }

        protected override void OnInit()
        {
            base.OnInit();
            // Set after base.OnInit. HasValidWeapon also accepts any item id containing this
            // entry.
            ToolsAuthorized = new List<string>() { "peasant_pickaxe" };
        }

        public override void Initialize(GameEntityHarvestableSaveable harvestableSaveable)
        {
            base.Initialize(harvestableSaveable);
            // A saved count of 0 or less shows the broken prefab and leaves the ore list empty.
            bool isUndestroyed = harvestableSaveable.RemainingCount > 0;
            ToggleMainPrefabVisibility(isUndestroyed);
            if (isUndestroyed)
            {
                InitOresVisibility();
            }
        }

        private void ToggleMainPrefabVisibility(bool isUndestroyed)
        {
            GameEntity unDestroyEntity = GlobalHelper.GetFirstChildByName(UNDESTROY_PREFAB, GameEntity.GetChildren());
            GameEntity destroyEntity = GlobalHelper.GetFirstChildByName(DESTROY_PREFAB, GameEntity.GetChildren());
            unDestroyEntity?.SetVisibilityExcludeParents(isUndestroyed);
            destroyEntity?.SetVisibilityExcludeParents(!isUndestroyed);
        }

        private void InitOresVisibility()
        {
            GameEntity oreGroupEntity = GlobalHelper.GetFirstChildByName(ORES_GROUP, GameEntity.GetChildren());
            if (oreGroupEntity != null)
            {
                oreGroupEntity.SetVisibilityExcludeParents(true);

                for (int i = 0; i < oreGroupEntity.ChildCount; i++)
                {
                    GameEntity child = oreGroupEntity.GetChild(i);
                    // Example: with RemainingCount 3 and five ore children, children 0 to 2 are
                    // shown and 3 and 4 are hidden.
                    bool isValid = i < RemainingCount;
                    if (isValid)
                    {
                        _oreEntities.Add(child);
                    }

                    child.SetVisibilityExcludeParents(isValid);
                }
            }
        }

        protected override bool OnHit(Agent attackerAgent, int damage, TaleWorlds.Library.Vec3 impactPosition, TaleWorlds.Library.Vec3 impactDirection, in MissionWeapon weapon, TaleWorlds.Engine.ScriptComponentBehavior attackerScriptComponentBehavior, out bool reportDamage)
        {
            // Empty hands are rejected here, even though HasValidWeapon alone would accept them
            // when no tools are listed.
            if (CanBeHit(attackerAgent, weapon) && weapon.Item is not null && HasValidWeapon(weapon))
            {
                if (_oreEntities.Count > 0)
                {
                    // Only a successful GetRandomBool(40) roll mines a piece. A failed roll
                    // changes nothing.
                    bool isValid = GlobalHelper.Instance.GetRandomBool(40);
                    if (isValid)
                    {
                        _oreEntities[0].SetVisibilityExcludeParents(false);
                        _oreEntities.RemoveAt(0);
                        Harvest();
                        DisplayOreCount();
                    }
                }

                // This is also true for a rock that starts empty. Every further valid hit shows
                // the particles, sets the broken look and repeats the message.
                if (_oreEntities.Count == 0)
                {
                    GlobalHelper.GetFirstChildByName(PARTICULES, GameEntity.GetChildren())?.SetVisibilityExcludeParents(true);
                    ToggleMainPrefabVisibility(false);
                    TextHelper.DisplayMessage(new TextObject("{=FxgDgi09}Nothing left").ToString());
                }
            }

            reportDamage = false;
            return false;
        }

        private void DisplayOreCount()
        {
            TextHelper.DisplayMessage($"Ore Count = {_oreEntities.Count}", true);
        }
    }
}
