/*
 * Keeps a chest group's item roster and hands it to each child chest script when the chest is
 * built or loaded. When the chest is removed, every stored item goes to the player's inventory
 * with a message. Saving produces a GameEntityChestSaveable holding the roster.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Localization;
using Chest = LifeInCalradia_Housing.Models.UsablePrefabs.Chest;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityChest : GameEntityGroup
    {
        /// <summary>
        /// Starts empty for a new chest and is replaced by the saved roster when loaded.
        /// </summary>
        private ItemRoster _itemRoster = new();

        public override void InitializeFromBuildPrefabItem(SelectItem buildPrefabItem, DynamicGameEntitySaveable entitySaveable = null, bool addNewUUID = false)
        {
            base.InitializeFromBuildPrefabItem(buildPrefabItem, entitySaveable, addNewUUID);
            if (entitySaveable is GameEntityChestSaveable gameEntityChestSaveable)
            {
                _itemRoster = gameEntityChestSaveable.ItemRoster;
            }
            // Runs after the roster is settled, so child chests get the loaded contents rather
            // than the empty default.
            Initialise();
        }

        private void Initialise()
        {
            if (GameEntity != null)
            {
                foreach (var gameEntity in GameEntity.GetChildren())
                {
                    var chest = gameEntity.GetFirstScriptOfType<Chest>();
                    // Children without a Chest script are skipped.
                    chest?.Initialize(_itemRoster);
                }
            }
        }

        public ItemRoster GetItemRoster() => _itemRoster;      
        
        public override void OnRemove()
        {
            foreach (ItemRosterElement itemRosterElement in _itemRoster)
            {
                GlobalHelper.PlayerRosterAddToCounts(itemRosterElement.EquipmentElement, itemRosterElement.Amount, false);
            }

            // The message shows only if the roster held entries; the loop above does not empty it.
            if (_itemRoster.Count > 0)
            {
                TextHelper.DisplayMessage(
                    new TextObject("{=6FdFhsfT}All elements from {CHEST_NAME} have been added to inventory").SetTextVariable("CHEST_NAME", GetName()).ToString(), false);
            }
            base.OnRemove();
        }

        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntityChestSaveable(this);
        }
    }
}
