/*
 * Opens a stored item roster as a receive-items inventory screen when the player uses the chest,
 * and keeps a shared HousingBehavior flag set while that screen is open. Initialize must supply
 * the roster first; without one, the chest reports itself closed.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class Chest : UsablePrefab
    {
        private ItemRoster _itemRosters;

        public Chest()
        {
            NameDisplay = new TextObject("{=ZiVTE0B5}Chest").ToString();
        }
        public void Initialize(ItemRoster itemRosters)
        {
            _itemRosters = itemRosters;
        }
        public override void OnUsePrefab()
        {
            if (_itemRosters != null)
            {
                HousingBehavior.IsPlayerUsingChest = true;
                // The completion callback clears the flag and releases the prefab, so both happen
                // only when the inventory screen closes.
                InventoryManager.OpenScreenAsReceiveItems(_itemRosters, new TextObject(NameDisplay), () => StopUsingChest());
            }
            else
            {
                TextObject textObject = new TextObject("{=Oy6ShOAl}This {USABLE_NAME} is closed.");
                textObject.SetTextVariable("USABLE_NAME", NameDisplay.ToLower());
                TextHelper.DisplayMessage(textObject.ToString());
                // Use ends at once here, because no screen was opened to end it later.
                StopUsingChest();
            }
        }

        private void StopUsingChest()
        {
            HousingBehavior.IsPlayerUsingChest = false;
            StopUsingPrefab();
        }
    }
}
