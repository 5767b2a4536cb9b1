/*
 * Saves a chest group's visibility index plus its item roster. On removal, it moves the saved
 * items into the player's inventory after the base removal runs.
 */
using System.Linq;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityChestSaveable : GameEntityGroupSaveable
    {
        [SaveableField(1)]
        public ItemRoster ItemRoster = new();

        public GameEntityChestSaveable(GameEntityChest entityChest) : base(entityChest)
        {
            // Takes the chest's roster at save time.
            ItemRoster = entityChest.GetItemRoster();
        }

        public ItemRosterElement GetItemRosterElement(string itemObjectStringId)
        {
            // Empty slots are skipped. With no match, the default element is returned.
            return ItemRoster.FirstOrDefault(i => !i.IsEmpty && i.EquipmentElement.Item?.StringId == itemObjectStringId);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            foreach (var itemRosterElement in ItemRoster)
            {
                GlobalHelper.PlayerRosterAddToCounts(itemRosterElement.EquipmentElement, itemRosterElement.Amount, false);
            }
        }
    }
}
