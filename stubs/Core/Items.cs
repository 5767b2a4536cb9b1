// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: items, their category and horse stats.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core;

public partial class ItemObject : MBObjectBase
{
    public ItemObject(string stringId) : base(stringId) { }

    public TextObject Name { get; set; }
    public int Value { get; set; }
    public ItemCategory ItemCategory { get; set; }
    public ItemTypeEnum ItemType { get; set; }
    public ItemTypeEnum Type => ItemType;
    public HorseComponent HorseComponent { get; set; }
}

public partial class ItemCategory : MBObjectBase
{
    public ItemCategory(string stringId) : base(stringId) { }

    public bool IsAnimal { get; set; }
}

public partial class HorseComponent
{
    public int BodyLength { get; set; }
    public int ChargeDamage { get; set; }
    public int HitPoints { get; set; }
    public int HitPointBonus { get; set; }
    public int Maneuver { get; set; }
    public int Speed { get; set; }
}
