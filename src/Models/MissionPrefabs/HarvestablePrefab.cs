/*
 * Base for world objects that drop an item per successful hit, such as trees and ore rocks. It
 * keeps a local RemainingCount alongside the saved GameEntityHarvestableSaveable. Initialize
 * copies the count and item from the saved entry, and OnInit resolves the item again from its
 * string id. Subclasses call CanBeHit, HasValidWeapon and Harvest from their own OnHit. The base
 * OnHit ignores every hit.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class HarvestablePrefab : MissionObject
    {
        public GameEntityHarvestableSaveable HarvestableSaveable;
        public string UUID = string.Empty;
        public ItemObject HarvestItem;
        public string HarvestSoundId = string.Empty;
        public string DestroySoundId = string.Empty;
        public int RemainingCount;
        public string HarvestItemStringId = string.Empty;
        public List<string> ToolsAuthorized = new();

        public HarvestablePrefab()
        {
        }

        public virtual void Initialize(GameEntityHarvestableSaveable harvestableSaveable)
        {
            UUID = harvestableSaveable.UUID;
            HarvestableSaveable = harvestableSaveable;
            RemainingCount = harvestableSaveable.RemainingCount;
            HarvestItem = harvestableSaveable.HarvestItem;
            HarvestItemStringId = harvestableSaveable.HarvestItemStringId;
            // The field starts as an empty list, so the saved tool list is used only when the
            // field has been set to null.
            if (ToolsAuthorized is null) ToolsAuthorized = harvestableSaveable.ToolsAutorized;
        }

        public bool IsValid()
        {
            // Harvest does nothing while the item is still Trash.
            return HarvestItem != DefaultItems.Trash;
        }

        protected override void OnInit()
        {
            base.OnInit();
            if (!string.IsNullOrEmpty(HarvestItemStringId))
            {
                // Replaces the item copied in Initialize whenever an id is present.
                HarvestItem = ItemsHandler.GetItemObject(HarvestItemStringId);
            }
        }

        protected override bool OnHit(Agent attackerAgent, int damage, TaleWorlds.Library.Vec3 impactPosition, TaleWorlds.Library.Vec3 impactDirection, in MissionWeapon weapon, TaleWorlds.Engine.ScriptComponentBehavior attackerScriptComponentBehavior, out bool reportDamage)
        {
            reportDamage = false;
            return false;
        }

        public virtual bool CanBeHit(Agent attackerAgent, MissionWeapon weapon)
        {
            return attackerAgent.IsHuman && weapon.MaxAmmo == 0 && HousingBehavior.Instance.CurrentSettlementHousing is not null;
        }

        public bool HasValidWeapon(MissionWeapon weapon)
        {
            // With an item, an exact id or any id containing an entry passes; for example, "axe"
            // accepts an id like "woodcutter_axe". Empty hands pass only when no tools are listed.
            return weapon.Item is not null ? ToolsAuthorized.Contains(weapon.Item.StringId) || ToolsAuthorized.Any(tool => weapon.Item.StringId.Contains(tool)) : ToolsAuthorized.Count == 0;
        }

        public void Harvest()
        {
            if (IsValid())
            {
                // The saved count and the local count both drop by one, keeping them in step.
                HarvestableSaveable?.RemoveFromCount();
                RemainingCount--;
                // The destroy sound plays only on the hit that brings the count to exactly 0. An
                // empty sound id plays nothing.
                string sound = RemainingCount == 0 ? DestroySoundId : HarvestSoundId;
                if (!string.IsNullOrEmpty(sound))
                {
                    TaleWorlds.Engine.SoundEvent soundEvent = TaleWorlds.Engine.SoundEvent.CreateEvent(TaleWorlds.Engine.SoundEvent.GetEventIdFromString(sound), TaleWorlds.MountAndBlade.Mission.Current.Scene);
                    soundEvent.PlayInPosition(GameEntity.GlobalPosition);
                }
                LifeInCalradia_Housing.Helpers.GlobalHelper.PlayerRosterAddToCounts(HarvestItem, 1, true);
            }
        }
    }
}
