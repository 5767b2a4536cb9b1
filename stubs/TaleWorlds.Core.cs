// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.Core
{
    public partial class BasicCharacterObject
    {
    }
    public enum BattleSideEnum
    {
        Attacker,
        Defender,
    }
    public partial class CharacterCode
    {
    }
    public partial class Equipment
    {
    }
    public partial struct EquipmentElement
    {
    }
    public enum EquipmentIndex
    {
        Horse,
        HorseHarness,
    }
    public static partial class Extensions
    {
    }
    public partial class Game
    {
    }
    public partial class GameStateManager
    {
    }
    public static partial class GameTexts
    {
    }
    public partial class HorseComponent
    {
    }
    public static partial class HyperlinkTexts
    {
    }
    public partial interface IAgent
    {
    }
    public partial interface IGameStarter
    {
    }
    public partial class ImageIdentifier
    {
    }
    public enum ImageIdentifierType
    {
        Item,
        Character,
    }
    public partial class ImageIdentifierVM
    {
    }
    public partial interface IMission
    {
    }
    public partial class InquiryElement
    {
    }
    public partial class ItemCategory
    {
    }
    public partial class ItemObject
    {
        /// <summary>
        /// Only a few of the game's item types exist in this stub, so a type that the game knows
        /// but this stub lacks, such as TwoHandedWeapon, fails to parse here.
        /// </summary>
        public enum ItemTypeEnum
        {
            Invalid,
            Horse,
            HorseHarness,
            Goods,
            Animal,
            Polearm,
            OneHandedWeapon,
        }
    }
    public partial struct ItemRosterElement
    {
    }
    public static partial class MBInformationManager
    {
    }
    public static partial class MBRandom
    {
    }
    public partial class MultiSelectionInquiryData
    {
    }
}

namespace TaleWorlds.Core.ViewModelCollection.Information
{
    public partial class BasicTooltipViewModel
    {
    }
    public partial class HintViewModel
    {
    }
}

namespace TaleWorlds.Core.ViewModelCollection.Selector
{
    public partial class SelectorItemVM
    {
    }
    public partial class SelectorVM<T>
    {
    }
}

