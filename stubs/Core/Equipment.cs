// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: equipment sets, their elements and item roster elements.
using System.Collections.Generic;

namespace TaleWorlds.Core;

public partial class Equipment
{
    private readonly Dictionary<EquipmentIndex, EquipmentElement> _slots = new Dictionary<EquipmentIndex, EquipmentElement>();

    public EquipmentElement this[EquipmentIndex index]
    {
        get => _slots.TryGetValue(index, out EquipmentElement element) ? element : default;
        set => _slots[index] = value;
    }

    public EquipmentElement Horse => this[EquipmentIndex.Horse];

    public EquipmentElement GetEquipmentFromSlot(EquipmentIndex index) => this[index];
}

public partial struct EquipmentElement
{
    public EquipmentElement(ItemObject item)
    {
        Item = item;
    }

    public ItemObject Item { get; }
    public bool IsEmpty => Item == null;
}

public partial struct ItemRosterElement
{
    public ItemRosterElement(ItemObject item, int amount, object itemModifier)
    {
        // itemModifier is dropped, so the element carries only the item. In the game it becomes
        // the element's item modifier.
        EquipmentElement = new EquipmentElement(item);
        Amount = amount;
    }

    public EquipmentElement EquipmentElement { get; internal set; }
    public int Amount { get; internal set; }
    public bool IsEmpty => EquipmentElement.IsEmpty;
}
