// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: item rosters (elements with counts), the default trash item and the registered items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public static partial class DefaultItems
    {
        public static ItemObject Trash { get; set; } = new ItemObject("trash_item") { Name = new TextObject("Trash") };
    }
}

namespace TaleWorlds.CampaignSystem.Extensions
{
    public static partial class Items
    {
        public static IReadOnlyList<ItemObject> All =>
            MBObjectManager.Instance?.Objects.OfType<ItemObject>().ToList() ?? new List<ItemObject>();
    }
}

namespace TaleWorlds.CampaignSystem.Roster
{
    public partial class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        public int Count => _elements.Count;

        public ItemRosterElement this[int index] => GetElementCopyAtIndex(index);

        public ItemRosterElement GetElementCopyAtIndex(int index) =>
            index >= 0 && index < _elements.Count ? _elements[index] : default;

        public int FindIndexOfItem(ItemObject item) => _elements.FindIndex(e => e.EquipmentElement.Item == item);

        public int FindIndex(Predicate<ItemObject> predicate) => _elements.FindIndex(e => predicate(e.EquipmentElement.Item));

        public int AddToCounts(ItemObject item, int number) => AddToCounts(new EquipmentElement(item), number);

        // Adds number (negative to take) to the element of that item, creating it when missing; an element whose
        // amount falls to zero or below leaves the roster. Returns the element's index, or -1 once it is gone.
        public int AddToCounts(EquipmentElement rosterElement, int number)
        {
            if (rosterElement.IsEmpty || number == 0)
            {
                return rosterElement.IsEmpty ? -1 : FindIndexOfItem(rosterElement.Item);
            }
            int index = FindIndexOfItem(rosterElement.Item);
            if (index < 0)
            {
                if (number < 0)
                {
                    return -1;
                }
                _elements.Add(new ItemRosterElement { EquipmentElement = rosterElement, Amount = number });
                return _elements.Count - 1;
            }
            ItemRosterElement element = _elements[index];
            element.Amount += number;
            if (element.Amount <= 0)
            {
                _elements.RemoveAt(index);
                return -1;
            }
            _elements[index] = element;
            return index;
        }

        public void Remove(ItemRosterElement itemRosterElement)
        {
            if (!itemRosterElement.IsEmpty)
            {
                AddToCounts(itemRosterElement.EquipmentElement, -itemRosterElement.Amount);
            }
        }

        // Enumerates a copy, so a caller may change the counts while it walks the roster.
        public IEnumerator<ItemRosterElement> GetEnumerator() => _elements.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
