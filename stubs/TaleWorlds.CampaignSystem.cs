// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.CampaignSystem
{
    public partial class Campaign
    {
    }
    public abstract partial class CampaignBehaviorBase
    {
    }
    public static partial class CampaignEvents
    {
    }
    public partial class CampaignGameStarter : TaleWorlds.Core.IGameStarter
    {
    }
    public static partial class CampaignMission
    {
    }
    public partial struct CampaignTime
    {
    }
    public partial class CharacterObject : TaleWorlds.Core.BasicCharacterObject
    {
    }
    public partial class Clan : TaleWorlds.ObjectSystem.MBObjectBase
    {
    }
    public partial class CultureObject : TaleWorlds.ObjectSystem.MBObjectBase
    {
    }
    public static partial class DefaultItems
    {
    }
    public partial struct ExplainedNumber
    {
    }
    public partial class Hero : TaleWorlds.ObjectSystem.MBObjectBase
    {
    }
    public partial interface ICampaignMission
    {
    }
    public partial interface IDataStore
    {
    }
    public partial interface IMbEvent
    {
    }
    public partial interface IMbEvent<T>
    {
    }
    public partial interface IMbEvent<T1, T2, T3, T4, T5, T6>
    {
    }
    public partial interface IMbEvent<T1, T2, T3, T4>
    {
    }
    public partial interface IMbEvent<T1, T2>
    {
    }
    public partial interface IViewDataTracker
    {
    }
    /// <summary>
    /// This stub's Occupation has only these members, while the game's enum also has others such as
    /// Bandit, so an integer value taken from the game's enum need not map to the same name here.
    /// </summary>
    public enum Occupation
    {
        NotAssigned,
        Wanderer,
        Lord,
        Merchant,
        Artisan,
        GangLeader,
        Preacher,
        Headman,
        RuralNotable,
        TavernWench,
        Townsfolk,
        Villager,
        Soldier,
        Tavernkeeper,
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public partial class ChangeOwnerOfSettlementAction
    {
        public enum ChangeOwnerOfSettlementDetail
        {
            Default,
            BySiege,
            ByBarter,
            ByRevolt,
            ByGift,
            ByLeaveFaction,
            ByKingDecision,
            ByClanDestruction,
        }
    }
    public static partial class GiveGoldAction
    {
    }
    public partial class KillCharacterAction
    {
        public enum KillCharacterActionDetail
        {
            None,
            Murdered,
            DiedInLabor,
            DiedOfOldAge,
            DiedInBattle,
            WoundedInBattle,
            Executed,
            Lost,
        }
    }
}

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public partial interface ITeleportationCampaignBehavior
    {
    }
}

namespace TaleWorlds.CampaignSystem.Conversation
{
    public partial class CampaignMapConversation
    {
    }
    public partial struct ConversationCharacterData
    {
    }
    public partial class ConversationManager
    {
    }
    public partial class ConversationSentence
    {
    }
}

namespace TaleWorlds.CampaignSystem.Encounters
{
    public partial class LocationEncounter
    {
    }
    public partial class PlayerEncounter
    {
    }
}

namespace TaleWorlds.CampaignSystem.Encyclopedia
{
    public partial class EncyclopediaManager
    {
    }
}

namespace TaleWorlds.CampaignSystem.Extensions
{
    public static partial class Items
    {
    }
}

namespace TaleWorlds.CampaignSystem.GameComponents
{
    public partial class DefaultClanFinanceModel
    {
    }
    public partial class DefaultSettlementAccessModel
    {
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public partial class GameMenuManager
    {
    }
    public partial class GameMenuOption
    {
        /// <summary>
        /// The game's LeaveType has more members, such as Continue and Submenu, but this stub has
        /// only Default and TroopSelection.
        /// </summary>
        public enum LeaveType
        {
            Default,
            TroopSelection,
        }
    }
    public partial class MenuCallbackArgs
    {
    }
}

namespace TaleWorlds.CampaignSystem.GameState
{
    public partial class InventoryState
    {
    }
    public partial class MapState
    {
    }
    public partial class MenuContext
    {
    }
}

namespace TaleWorlds.CampaignSystem.Inventory
{
    public partial class InventoryManager
    {
    }
    public enum InventoryMode
    {
        Default,
        Trade,
        Stash,
    }
}

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public partial class MapEvent
    {
        public enum BattleTypes
        {
            None,
            FieldBattle,
            Raid,
            Siege,
            Hideout,
            SallyOut,
            SiegeOutside,
        }
    }
    public partial class RaidEventComponent
    {
    }
}

namespace TaleWorlds.CampaignSystem.Party
{
    public partial class MobileParty
    {
    }
    public partial class PartyBase
    {
    }
}

namespace TaleWorlds.CampaignSystem.Roster
{
    public partial class ItemRoster
    {
    }
}

namespace TaleWorlds.CampaignSystem.Settlements
{
    public partial interface IMarketData
    {
    }
    public partial class Settlement : TaleWorlds.ObjectSystem.MBObjectBase
    {
    }
    public partial class SettlementComponent
    {
    }
    public partial class Town : SettlementComponent
    {
    }
    public partial class Village : SettlementComponent
    {
    }
}

namespace TaleWorlds.CampaignSystem.Settlements.Locations
{
    public partial class AccompanyingCharacter
    {
    }
    public partial class Location
    {
    }
    public partial class LocationCharacter
    {
        public enum CharacterRelations
        {
            Neutral,
            Friendly,
            Enemy,
        }
    }
    public partial class LocationComplex
    {
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public static partial class CampaignUIHelper
    {
    }
    public partial class HeroVM
    {
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement
{
    public partial class ClanLordItemVM
    {
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.Input
{
    public partial class InputKeyItemVM
    {
    }
}

