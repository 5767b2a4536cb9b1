// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: what the player does in build mode: a movie's button
// calling its view model's command by name, and moving items between the party and the stash the inventory screen shows.
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace TaleWorlds.Library
{
    public partial class ViewModel
    {
        // Host side: as a movie's button does, calls the view model's command (public or not) by name.
        public object ExecuteCommand(string commandName, params object[] args) =>
            GetType().GetMethod(commandName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, args);
    }
}

namespace TaleWorlds.CampaignSystem.Inventory
{
    public partial class InventoryManager
    {
        // Host side: the player moves count items from the party into the opened roster (negative: back out).
        public void TransferToOpenedRoster(ItemObject item, int count)
        {
            OpenedRoster.AddToCounts(item, count);
            MobileParty.MainParty.ItemRoster.AddToCounts(item, -count);
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public partial class Agent
    {
        private IFocusable _focusedObject;

        // Host side: the agent's look falls on an object (null: on nothing); the behaviours hear focus lost, then gained.
        public void LookAt(IFocusable focusable)
        {
            var behaviors = Mission?.MissionBehaviors.ToList() ?? new System.Collections.Generic.List<MissionBehavior>();
            if (_focusedObject != null)
                behaviors.ForEach(b => b.OnFocusLost(this, _focusedObject));
            _focusedObject = focusable;
            if (focusable != null)
                behaviors.ForEach(b => b.OnFocusGained(this, focusable, true));
        }
    }
}
