/*
 * Gathers shared utilities for the housing mod in one partial class. It holds constants for
 * location ids, item ids, sprite paths and sound events, and a lazily created singleton that owns
 * the random generator. Static helpers query the main hero, the player's item roster, settlement
 * market prices and scene entity trees. Inventory helpers go through GetPlayerRoster, so every add
 * or removal acts on the main party's roster, and RemoveAmountInItemRosterList reports what it
 * took as a RosterModificationItem that RosterModification can merge per item. Entity helpers walk
 * GameEntity children recursively to find names, physics bodies or occupied StandingPoint scripts,
 * and Deserialize loads XML lists from the module's ModuleData folder.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.ViewModelCollection;

namespace LifeInCalradia_Housing.Helpers
{
    public partial class GlobalHelper
    {
        /// <summary>
        /// Settlement kinds; NONE is the zero value, so an unset field of this type reads as NONE.
        /// </summary>
        public enum EnumSettlementType
        {
            NONE,
            CASTLE,
            TOWN,
            VILLAGE
        }

        /// <summary>
        /// Invalide sits at -1, so All is 0 and the cultures follow from 1 upward;
        /// GetEnumValuesToStrings returns these names in declaration order.
        /// </summary>
        public enum EnumCulture
        {
            Invalide = -1,
            All,
            Aserai,
            Battania,
            Empire,
            Khuzait,
            Sturgia,
            Vlandia
        }

        /// <summary>
        /// Keys for GetColorByEnum; only values with their own switch arm get a distinct colour,
        /// and every other value, WHITE included, falls through to white.
        /// </summary>
        public enum EnumColor
        {
            WHITE,
            GOLD,
            LIGHT_GOLD,
            GREEN,
            LIGHT_GREEN,
            DARK_GREEN,
            RED,
            LIGHT_RED,
            DARK_RED,
            BLUE,
            LIGHT_ORANGE,
            Green,
            Yellow,
            Red_400,
            Red_700,
            Green_400,
            Green_700,
            Blue_400,
            Blue_700
        }

        /// <summary>
        /// Summary of one item change: the counts added and removed, plus Remaining, the part of a
        /// requested removal that could not be met.
        /// </summary>
        public struct RosterModificationItem
        {
            public int ItemAddCount;
            public int ItemRemoveCount;
            public int Remaining;
            public ItemObject Item;
        }

        /// <summary>
        /// Accumulates RosterModificationItem entries keyed by ItemObject reference, so repeated
        /// changes to one item collapse into a single entry.
        /// </summary>
        public class RosterModification
        {
            private readonly List<RosterModificationItem> _items = new List<RosterModificationItem>();

            public RosterModification() { }

            public void AddModification(RosterModificationItem itemToAdd)
            {
                // FindIndex returns -1 when no entry has this item, which is the value of
                // IDX_NOT_FOUND.
                int index = _items.FindIndex(i => i.Item == itemToAdd.Item);
                if (index == IDX_NOT_FOUND)
                {
                    _items.Add(itemToAdd);
                }
                else
                {
                    // The struct is copied out and a new one written back because an element of a
                    // value-type list cannot be changed in place; all three counters are summed,
                    // e.g. removals of 3 then 2 for the same item give ItemRemoveCount 5.
                    RosterModificationItem i = _items[index];
                    _items[index] = new RosterModificationItem
                    {
                        Item = i.Item,
                        ItemAddCount = i.ItemAddCount + itemToAdd.ItemAddCount,
                        ItemRemoveCount = i.ItemRemoveCount + itemToAdd.ItemRemoveCount,
                        Remaining = i.Remaining + itemToAdd.Remaining
                    };
                }
            }

            /// <summary>
            /// Returns the live list, not a copy, so a caller that edits it changes this object's
            /// state.
            /// </summary>
            public List<RosterModificationItem> GetAllModification()
            {
                return _items;
            }
        }

        public const string MODULE_NAME = "LifeInCalradia_Housing";
        /// <summary>
        /// Same value as List.FindIndex returns when nothing matches.
        /// </summary>
        public const int IDX_NOT_FOUND = -1;

        /// <summary>
        /// The two center ids are compared whole, while the house, tavern and mine ids are matched
        /// as substrings by the IsLocation helpers.
        /// </summary>
        public const string VILLAGE_CENTER_LOCATION = "village_center";
        public const string CENTER_LOCATION = "center";
        public const string HOUSE_LOCATION = "house";
        public const string TAVERN_LOCACTION = "tavern";
        public const string MINE_LOCATION = "mine";
        public const string SPAWN_PLAYER_TAG = "spawn_player";

        public const string HAMMER_ITEM = "peasant_hammer";
        public const string PITCHFORK_ITEM = "peasant_pitchfork";

        /// <summary>
        /// Sprite names used as UI icons; GetVisibilityIcon picks between ICON_NONE and
        /// ICON_SHOW_ON_MAP.
        /// </summary>
        public const string ICON_HOUSE = "General\\Mission\\house";
        public const string ICON_TAVERNE = "General\\Mission\\tavern";
        public const string ICON_FIELD = "SPGeneral\\TownManagement\\VillageIcons\\grain";
        public const string ICON_DAMAGED = "SPGeneral\\MapEvents\\raid_icon";
        public const string ICON_RAIDED = "SPGeneral\\GameMenu\\pillage_settlement_icon";
        public const string ICON_SHOW_ON_MAP = "SPGeneral\\show_on_map";
        public const string ICON_NONE = "General\\Icons\\none_icon";
        public const string ICON_ADD = "General\\Icons\\add_icon";
        public const string ICON_ADD_ROUND = "SPGeneral\\TownManagement\\reserve_plus";
        public const string ICON_MOVE = "General\\Icons\\replace_icon";
        public const string ICON_REMOVE = "General\\MenuElements\\Cross";
        public const string ICON_TRANSFORM = "SPGeneral\\SPScoreboard\\bottom_expand_button";
        public const string ICON_DELETE = "General\\MenuElements\\delete_icon";
        public const string ICON_CHANGE_NAME = "MPGeneral\\MPScoreboard\\unmute_text_icon";
        public const string ICON_SUB_MENU = "SPGeneral\\GameMenu\\submenu_icon";
        public const string ICON_DUPLICATE = "SPGeneral\\GameMenu\\submenu_icon";
        public const string ICON_PARCHMENT = "MapBar\\mapbar_icon5";
        public const string ICON_HORSE = "General\\Icons\\Production\\horse";
        public const string ICON_PURSE = "MapBar\\mapbar_icon3";
        public const string ICON_IRON = "General\\Icons\\Production\\iron";
        public const string ICON_CONVERSATION = "SPGeneral\\GameMenu\\conversation_icon";
        public const string ICON_TOWN_MANAGE = "SPGeneral\\GameMenu\\manage_town_icon";
        public const string ICON_WAIT = "SPGeneral\\GameMenu\\wait_icon";
        public const string ICON_UNDO = "General\\CharacterCreation\\button_undo";
        public const string ICON_AREA = "General\\Mission\\agent_lock";
        public const string ICON_RESET = "StdAssets\\icon_reset";
        public const string ICON_HISTORY = "StdAssets\\history_button";

        /// <summary>
        /// Substrings looked for in character string ids by both IsValidEmployee overloads.
        /// </summary>
        public static readonly string[] EMPLOYEE_STRING_ID = { "villager_", "village_woman_", "townsman_", "townswoman_" };

        /// <summary>
        /// Sound event ids passed along with notifications; ChangeRelationWhithHero plays the
        /// relation one.
        /// </summary>
        public const string SOUND_NOTIFICATION_QUEST_START = "event:/ui/notification/quest_start";
        public const string SOUND_NOTIFICATION_QUEST_FINISED = "event:/ui/notification/quest_finished";
        public const string SOUND_NOTIFICATION_QUEST_FAIL = "event:/ui/notification/quest_fail";
        public const string SOUND_NOTIFICATION_RELATION = "event:/ui/notification/relation";
        public const string SOUND_NOTIFICATION_KINGDOM_DECISION = "event:/ui/notification/kingdom_decision";
        public const string SOUND_NOTIFICATION_LEVEL_UP = "event:/ui/notification/levelup";

        /// <summary>
        /// Singleton storage, created on the first read of Instance.
        /// </summary>
        private static GlobalHelper instance = null;
        private static readonly object padlock = new object();

        public static GlobalHelper Instance
        {
            get
            {
                // The lock wraps every read, not only creation, so two concurrent first reads
                // cannot build two instances.
                lock (padlock)
                {
                    if (instance == null)
                        instance = new GlobalHelper();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Shared generator for Shuffle and the random helpers; reaching it through Instance keeps
        /// all callers on the same sequence.
        /// </summary>
        public Random Random = new Random();

        public GlobalHelper() { }

        /// <summary>
        /// Shuffles in place with a Fisher–Yates walk from the end: each position n swaps with a
        /// random index from 0 to n, so a list of 0 or 1 items is left unchanged.
        /// </summary>
        public void Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = Random.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Draws 0 to 99 and compares inclusively, so ceil 50 succeeds on 51 of 100 values, ceil 99
        /// or more always succeeds and a negative ceil never does.
        /// </summary>
        public bool GetRandomBool(int ceil)
        {
            int i = Random.Next(100);
            return i <= ceil;
        }

        /// <summary>
        /// Scales the unit random value into the range: with min 2, max 5 and a draw of 0.5 the
        /// result is 3.5.
        /// </summary>
        public float GetRandomFloat(float min, float max)
        {
            return Random.NextFloat() * (max - min) + min;
        }

        /// <summary>
        /// Appends ModuleData/ and the relative path directly to the module's full path as the
        /// module helper returns it.
        /// </summary>
        public static string GetModuleDataFilePath(string filepath)
        {
            return ModuleHelper.GetModuleFullPath(MODULE_NAME) + "ModuleData/" + filepath;
        }

        /// <summary>
        /// A non-null hero takes precedence and its StringId is compared; otherwise the given id is
        /// compared. A null hero with a null or empty id gives false rather than a comparison.
        /// </summary>
        public static bool IsMainHero(Hero hero, string stringId = "")
        {
            if (hero == null && string.IsNullOrEmpty(stringId))
            {
                return false;
            }
            return hero != null ? hero.StringId == Hero.MainHero.StringId : stringId == Hero.MainHero.StringId;
        }

        /// <summary>
        /// Passes the agent's character id with no hero, so an agent without a character gives a
        /// null id and therefore false.
        /// </summary>
        public static bool IsMainAgent(Agent agent)
        {
            return IsMainHero(null, agent.Character?.StringId);
        }

        /// <summary>
        /// True for the player's own agent or for any agent whose team leader's character is the
        /// main hero.
        /// </summary>
        public static bool IsPlayerOrAgentFollower(Agent agent)
        {
            return IsMainAgent(agent) || IsMainHero(null, agent.Team?.Leader?.Character.StringId);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this accepts a wanderer, the main hero's
        /// spouse, or a hero whose StringId matches one of the main hero's siblings.
        /// </summary>
        public static bool IsValidOccupant(Hero hero)
        {
            if (hero == null) {
                return false;
            }
            return hero.IsWanderer || hero.Spouse != null && hero.Spouse == Hero.MainHero || Hero.MainHero.Siblings.FirstOrDefault(s => s.StringId == hero.StringId) != null;
        }

        /// <summary>
        /// Requires the hero to have a clan whose leader is alive.
        /// </summary>
        public static bool HasValidClanLeader(Hero hero)
        {
            return hero != null && hero.Clan != null && hero.Clan.Leader.IsAlive;
        }

        /// <summary>
        /// Matches when the character id contains any employee substring and the character is older
        /// than 16; a location character with no character is rejected.
        /// </summary>
        public static bool IsValidEmployee(LocationCharacter locationCharacter)
        {
            if (locationCharacter.Character != null)
            {
                foreach (string idCondition in EMPLOYEE_STRING_ID)
                {
                    if (locationCharacter.Character.StringId.Contains(idCondition) && locationCharacter.Character.Age > 16f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Substring test only, with no age check, for callers that have just the id of the
        /// character being talked to.
        /// </summary>
        public static bool IsValidEmployee(string characterTalkingWithStringId)
        {
            foreach (string idCondition in EMPLOYEE_STRING_ID)
            {
                if (characterTalkingWithStringId.Contains(idCondition))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for woman anywhere in the id, which covers the village_woman_ and townswoman_
        /// prefixes and leaves villager_ and townsman_ as male.
        /// </summary>
        public static bool IsFemaleEmployee(string characterStringId)
        {
            return characterStringId.Contains("woman");
        }

        /// <summary>
        /// Houses and taverns are accepted; center and mine ids are not.
        /// </summary>
        public static bool IsLocationIdAuthorized(string locationId)
        {
            return IsLocationTavern(locationId) || IsLocationHouse(locationId);
        }

        /// <summary>
        /// Exact match against either center id, unlike the substring checks that follow.
        /// </summary>
        public static bool IsLocationCenter(string locationId)
        {
            return !string.IsNullOrEmpty(locationId) && (locationId == VILLAGE_CENTER_LOCATION || locationId == CENTER_LOCATION);
        }

        /// <summary>
        /// Substring match, so any id containing house passes; null gives false.
        /// </summary>
        public static bool IsLocationHouse(string locationId)
        {
            return locationId != null && locationId.Contains(HOUSE_LOCATION);
        }

        public static bool IsLocationTavern(string locationId)
        {
            return locationId != null && locationId.Contains(TAVERN_LOCACTION);
        }

        public static bool IsLocationMine(string locationId)
        {
            return locationId != null && locationId.Contains(MINE_LOCATION);
        }

        /// <summary>
        /// Counts the days left in the current week, today included. Day 0 with the hour check
        /// passing gives nbDay 7 and returns 1; otherwise the result is 8 minus the day, e.g. day 3
        /// gives 5 and day 6 gives 2.
        /// </summary>
        public static int GetDaysBeforEndOfWeek()
        {
            int nbDay = 7 - CampaignTime.Now.GetDayOfWeek;
            bool endOfWeek = nbDay == 7 && CampaignTime.Now.CurrentHourInDay < 24;
            if (endOfWeek)
            {
                nbDay = 1;
            }
            else
            {
                nbDay += 1;
            }
            return nbDay;
        }

        /// <summary>
        /// Every inventory helper here reads and writes this main-party roster.
        /// </summary>
        public static ItemRoster GetPlayerRoster()
        {
            return MobileParty.MainParty.ItemRoster;
        }

        /// <summary>
        /// Shows the absolute count with an add or remove word chosen by sign, so -3 prints 3 with
        /// the lower-cased remove text; zero counts as remove.
        /// </summary>
        public static void DisplayMessageAddToCount(string name, int amount)
        {
            TextObject textObject = new TextObject("{=9ZhMA2n2}{COUNT} {NAME} {ACTION} to inventory");
            textObject.SetTextVariable("COUNT", Math.Abs(amount));
            textObject.SetTextVariable("NAME", name);
            textObject.SetTextVariable("ACTION", amount > 0 ? GameTexts.FindText("w_add").ToString().ToLower() : GameTexts.FindText("w_remove").ToString().ToLower());
            TextHelper.DisplayMessage(textObject.ToString(), false);
        }

        /// <summary>
        /// Null items and the trash item are ignored. This overload shows the message by default,
        /// while the EquipmentElement overload does not.
        /// </summary>
        public static void PlayerRosterAddToCounts(ItemObject itemObject, int count, bool displayMessage = true)
        {
            if (itemObject == null || itemObject == DefaultItems.Trash)
            {
                return;
            }
            if (displayMessage)
            {
                DisplayMessageAddToCount(itemObject.Name.ToString(), count);
            }
            PlayerInventoryAddToCounts(itemObject, count);
        }

        /// <summary>
        /// Empty elements are skipped; only the element's Item is passed on, so its own modifier
        /// does not decide which roster entry is changed.
        /// </summary>
        public static void PlayerRosterAddToCounts(EquipmentElement equipmentElement, int count, bool displayMessage = false)
        {
            if (equipmentElement.IsEmpty)
            {
                return;
            }
            if (displayMessage)
            {
                DisplayMessageAddToCount(equipmentElement.Item.Name.ToString(), count);
            }
            PlayerInventoryAddToCounts(equipmentElement.Item, count);
        }

        /// <summary>
        /// When the player already holds the item, the count goes onto that existing element's
        /// EquipmentElement so it joins that stack; otherwise the bare ItemObject is added. A
        /// negative count removes.
        /// </summary>
        private static void PlayerInventoryAddToCounts(ItemObject itemObject, int count)
        {
            ItemRosterElement ire = GetItemRosterElementInPlayerInventory(itemObject.StringId);
            if (ire.IsEmpty)
            {
                GetPlayerRoster().AddToCounts(itemObject, count);
            }
            else
            {
                GetPlayerRoster().AddToCounts(ire.EquipmentElement, count);
            }
        }

        /// <summary>
        /// Compares items by StringId rather than by reference.
        /// </summary>
        public static bool PlayerHaveItem(ItemObject itemObject)
        {
            return GetPlayerRoster().FindIndex((i) => i.StringId == itemObject?.StringId) != IDX_NOT_FOUND;
        }

        /// <summary>
        /// Returns the first element whose item id matches, or a default empty element when none
        /// does, which callers test with IsEmpty.
        /// </summary>
        public static ItemRosterElement GetItemRosterElementInPlayerInventory(string itemObjectStringId)
        {
            return GetPlayerRoster().FirstOrDefault((i) => i.EquipmentElement.Item.StringId == itemObjectStringId);
        }

        /// <summary>
        /// Only the first matching element of each roster is counted, and a roster without the item
        /// adds a default element of amount 0; rosters holding 4 and 6 give 10.
        /// </summary>
        public static int GetTotalAmountOfItem(string itemStringId, List<ItemRoster> itemRosters)
        {
            int nb = 0;
            IEnumerable<ItemRosterElement> iries = itemRosters.Select((r) => r.FirstOrDefault((i) => !i.EquipmentElement.IsEmpty && i.EquipmentElement.Item.StringId == itemStringId));
            foreach (ItemRosterElement ire in iries)
            {
                nb += ire.Amount;
            }
            return nb;
        }

        /// <summary>
        /// Removes up to amount of an item across the rosters in list order, emptying earlier
        /// stacks first; within each roster only the first matching element is used.
        /// </summary>
        public static RosterModificationItem RemoveAmountInItemRosterList(int amount, string itemStringId, List<ItemRoster> itemRosters)
        {
            RosterModificationItem rosterModif = new RosterModificationItem
            {
                Remaining = amount
            };
            // Example: amount 5 over rosters holding 3 and 4 removes the whole first stack
            // (Remaining 2, removed 3), then takes 2 from the second, ending with ItemRemoveCount
            // 5 and Remaining 0. If total stock is short, Remaining keeps the unmet part.
            for (int i = 0; i < itemRosters.Count; i++)
            {
                ItemRoster roster = itemRosters[i];
                ItemRosterElement currentItem = roster.FirstOrDefault((i) => !i.IsEmpty && i.EquipmentElement.Item?.StringId == itemStringId);
                if (!currentItem.IsEmpty && rosterModif.Remaining > 0)
                {
                    rosterModif.Item = currentItem.EquipmentElement.Item;
                    // Strictly greater: when the stack equals the remainder, the else branch
                    // subtracts it by count instead of removing the element.
                    if (rosterModif.Remaining > currentItem.Amount)
                    {
                        rosterModif.Remaining -= currentItem.Amount;
                        rosterModif.ItemRemoveCount += currentItem.Amount;
                        roster.Remove(currentItem);
                    }
                    else
                    {
                        rosterModif.ItemRemoveCount += rosterModif.Remaining;
                        roster.AddToCounts(currentItem.EquipmentElement, -rosterModif.Remaining);
                        rosterModif.Remaining = 0;
                    }
                }
            }
            // If no roster held the item, Item is looked up from its id so callers still get an
            // item when nothing was removed.
            rosterModif.Item ??= ItemsHandler.GetItemObject(itemStringId);
            return rosterModif;
        }

        /// <summary>
        /// Starts from the item's base Value and replaces it with the current settlement's market
        /// price when that settlement is a village or a town; any other settlement, or none, keeps
        /// the base value.
        /// </summary>
        public static int GetItemPrice(string itemStringId)
        {
            ItemObject itemObject = ItemsHandler.GetItemObject(itemStringId);
            int itemPrice = itemObject.Value;
            if (Settlement.CurrentSettlement != null) {
                IMarketData marketData = null;
                if (Settlement.CurrentSettlement.IsVillage)
                {
                    marketData = Settlement.CurrentSettlement.Village.MarketData;
                }
                else if (Settlement.CurrentSettlement.IsTown)
                {
                    marketData = Settlement.CurrentSettlement.Town.MarketData;
                }
                if (marketData != null)
                {
                    itemPrice = marketData.GetPrice(itemObject, PartyBase.MainParty.MobileParty, false, Settlement.CurrentSettlement.Party);
                }
            }
            return itemPrice;
        }

        /// <summary>
        /// An entity with children is judged only by its descendants, not by its own StandingPoint;
        /// an entity without children is judged by its own.
        /// </summary>
        public static bool IsGameEntityUsed(GameEntity gameEntity)
        {
            if (gameEntity.ChildCount > 0)
            {
                return IsGameEntityChildUsed(gameEntity.GetChildren());
            }
            return IsStandingPointUsed(gameEntity);
        }

        /// <summary>
        /// Depth-first: a child with a used StandingPoint returns at once, while a used subtree
        /// sets used, which the next sibling's check returns on, or which is returned after the
        /// loop if it was the last child.
        /// </summary>
        private static bool IsGameEntityChildUsed(IEnumerable<GameEntity> children)
        {
            bool used = false;
            foreach (GameEntity child in children)
            {
                if (IsStandingPointUsed(child) || used)
                {
                    return true;
                }
                if (child.ChildCount > 0)
                {
                    used = IsGameEntityChildUsed(child.GetChildren());
                }
            }
            return used;
        }

        /// <summary>
        /// Used means the entity has a StandingPoint whose UserAgent is set.
        /// </summary>
        private static bool IsStandingPointUsed(GameEntity gameEntity)
        {
            return gameEntity.HasScriptOfType<StandingPoint>() && gameEntity.GetFirstScriptOfType<StandingPoint>().UserAgent != null;
        }

        /// <summary>
        /// A new GUID in the default hyphenated text form.
        /// </summary>
        public static string GetNewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Degrees to radians: 180 gives about 3.1416.
        /// </summary>
        public static float ConvertToRadians(float angle)
        {
            return (float)(Math.PI / 180 * angle);
        }

        public static float ConvertToDegree(float radian)
        {
            return (float)(radian * 180 / Math.PI);
        }

        /// <summary>
        /// Takes the Euler angles of the rotation matrix and converts each from radians to degrees.
        /// </summary>
        public static Vec3 ConvertToDegree(MatrixFrame frame)
        {
            Vec3 vec3Rotation = frame.rotation.GetEulerAngles();
            return new Vec3(ConvertToDegree(vec3Rotation.x), ConvertToDegree(vec3Rotation.y), ConvertToDegree(vec3Rotation.z));
        }

        /// <summary>
        /// Writes x, y, z separated by comma and space, rounded to three decimals by default;
        /// GetStringToVec3 reads this form back.
        /// </summary>
        public static string GetVect3ToString(Vec3 vec, bool roundVec = true)
        {
            if (roundVec)
            {
                vec = RoundVec3(vec);
            }
            return $"{vec.x}, {vec.y}, {vec.z}";
        }

        /// <summary>
        /// Missing or unparsable parts keep the default of 1, so "2, abc" yields (2, 1, 1); every
        /// part after the third also goes to z, so the last parsable one wins.
        /// </summary>
        public static Vec3 GetStringToVec3(string vecValue, bool roundVec = true)
        {
            Vec3 vec = Vec3.One;
            string[] values = vecValue.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                if (float.TryParse(values[i].Trim(), out float value))
                {
                    if (i == 0)
                        vec.x = value;
                    else if (i == 1)
                        vec.y = value;
                    else
                        vec.z = value;
                }
            }
            return roundVec ? RoundVec3(vec) : vec;
        }

        /// <summary>
        /// Rounds each component to three decimals, e.g. 1.23456 becomes 1.235.
        /// </summary>
        public static Vec3 RoundVec3(Vec3 vec3)
        {
            return new Vec3((float)Math.Round(vec3.x, 3), (float)Math.Round(vec3.y, 3), (float)Math.Round(vec3.z, 3));
        }

        /// <summary>
        /// Maps colour keys to fixed hex values, then sets alpha on the result, so the alpha
        /// written in the hex is replaced by the argument.
        /// </summary>
        public static Color GetColorByEnum(EnumColor enumColor, float alpha = 1f)
        {
            Color color = enumColor switch
            {
                EnumColor.GOLD => Color.ConvertStringToColor("#F7B32AFF"),
                EnumColor.LIGHT_GOLD => Color.ConvertStringToColor("#E8C98BFF"),
                EnumColor.GREEN => Color.ConvertStringToColor("#338500FF"),
                EnumColor.LIGHT_GREEN => Color.ConvertStringToColor("#9BC65EFF"),
                EnumColor.RED => Color.ConvertStringToColor("#BD2102FF"),
                EnumColor.LIGHT_RED => Color.ConvertStringToColor("#E0835FFF"),
                EnumColor.BLUE => Color.ConvertStringToColor("#0574FCFF"),
                EnumColor.LIGHT_ORANGE => Color.ConvertStringToColor("#FFB74DFF"),
                EnumColor.Green => Color.ConvertStringToColor("#4CAF50FF"),
                EnumColor.Yellow => Color.ConvertStringToColor("#FFEB3BFF"),
                EnumColor.Red_400 => Color.ConvertStringToColor("#EF5350FF"),
                EnumColor.Red_700 => Color.ConvertStringToColor("#D32F2FFF"),
                EnumColor.Green_400 => Color.ConvertStringToColor("#66BB6AFF"),
                EnumColor.Green_700 => Color.ConvertStringToColor("#388E3CFF"),
                EnumColor.Blue_400 => Color.ConvertStringToColor("#42A5F5FF"),
                EnumColor.Blue_700 => Color.ConvertStringToColor("#1976D2FF"),
                _ => Color.White,
            };
            color.Alpha = alpha;
            return color;
        }

        /// <summary>
        /// A visible element gets the none icon and a hidden one the show-on-map icon.
        /// </summary>
        public static string GetVisibilityIcon(bool isVisible)
        {
            return isVisible ? ICON_NONE : ICON_SHOW_ON_MAP;
        }

        /// <summary>
        /// Gold always comes from the main hero; a null target hero falls back to paying the
        /// current settlement, the same as asking for a settlement payment.
        /// </summary>
        public static void GiveGold(bool giveGoldToSettlement, Hero heroToGiveGold, int amount)
        {
            if (giveGoldToSettlement || heroToGiveGold == null)
            {
                GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, amount, false);
            }
            else
            {
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, heroToGiveGold, amount, false);
            }
        }

        /// <summary>
        /// Adds amount to the current relation truncated to int, writes the sum as the personal
        /// relation, then shows the change with the relation sound.
        /// </summary>
        public static void ChangeRelationWhithHero(Hero hero, int amount)
        {
            int currentRelation = (int)hero.GetRelationWithPlayer();
            int newRelation = currentRelation + amount;
            hero.SetPersonalRelation(Hero.MainHero, newRelation);
            TextHelper.DisplayQuickInformation(TextHelper.GetRelationText(amount, hero.Name.ToString(), false), SOUND_NOTIFICATION_RELATION, TextHelper.MESSAGE_TIME_MS);
        }

        /// <summary>
        /// The three overloads build a character code from a character, an agent's character or a
        /// location character, for image identifiers such as those in GetEmployeesInquiryElements.
        /// </summary>
        public static CharacterCode GetCharacterCode(BasicCharacterObject character)
        {
            return CharacterCode.CreateFrom(character);
        }

        public static CharacterCode GetCharacterCode(Agent agent)
        {
            return CharacterCode.CreateFrom(agent.Character);
        }

        public static CharacterCode GetCharacterCode(LocationCharacter locationCharacter)
        {
            // This overload goes through the campaign UI helper instead of
            // CharacterCode.CreateFrom.
            return CampaignUIHelper.GetCharacterCode(locationCharacter.Character, false);
        }

        /// <summary>
        /// A civilian character at the common npc spawn points; the controller later gives the
        /// spawned agent its own navigator.
        /// </summary>
        public static LocationCharacter GetCivilianLocationCharacter(CharacterObject character, LocationCharacter.CharacterRelations relation)
        {
            return new LocationCharacter(character, "npc_common", relation, true);
        }

        /// <summary>
        /// Spawns a civilian agent for the employee only when a housing is active, a mission runs
        /// and the campaign mission has a location; only employee.IsFemale is read. Returns null
        /// when any of these is missing or the mission has no agent handler.
        /// </summary>
        public static Agent GetNewEmployeeAgent(Models.Employee employee)
        {
            if (HousingBehavior.Instance.CurrentSettlementHousing != null && Mission.Current != null && CampaignMission.Current.Location != null)
            {
                LocationCharacter locationCharacter = GetCivilianLocationCharacter(HousingBehavior.Instance.CurrentSettlementHousing.GetCivilianCharacterObject(employee.IsFemale), LocationCharacter.CharacterRelations.Neutral);
                // The character is added to the location before spawning, so the location also
                // lists the new character.
                CampaignMission.Current.Location.AddCharacter(locationCharacter);
                var missionAgentHandler = Mission.Current.GetMissionBehavior<SandBox.Missions.MissionLogics.MissionAgentHandler>();
                if (missionAgentHandler != null)
                {
                    return missionAgentHandler.SpawnLocationCharacter(locationCharacter, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds two choices, female first and then male, each wrapping a new Employee for the
        /// role with that character's id as its payload; the list is empty when no housing is
        /// active.
        /// </summary>
        public static List<InquiryElement> GetEmployeesInquiryElements(Models.Employee.EnumRole role)
        {
            List<InquiryElement> employees = new List<InquiryElement>();
            if (HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                CharacterObject female = HousingBehavior.Instance.CurrentSettlementHousing.GetCivilianCharacterObject(true);
                CharacterObject male = HousingBehavior.Instance.CurrentSettlementHousing.GetCivilianCharacterObject(false);
                employees.Add(new InquiryElement(new Models.Employee(female.StringId, role), female.Name.ToString(), new ImageIdentifier(GetCharacterCode(female))));
                employees.Add(new InquiryElement(new Models.Employee(male.StringId, role), male.Name.ToString(), new ImageIdentifier(GetCharacterCode(male))));
            }
            return employees;
        }

        /// <summary>
        /// Checks only the given children, not their descendants, and returns null when none
        /// matches.
        /// </summary>
        public static GameEntity GetFirstChildByName(string childName, IEnumerable<GameEntity> children)
        {
            foreach (GameEntity child in children)
            {
                if (child.Name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first pre-order search: each child is compared before its subtree, and the first
        /// match found is returned.
        /// </summary>
        public static GameEntity GetSubChildByName(string childName, IEnumerable<GameEntity> children)
        {
            foreach (GameEntity child in children)
            {
                if (child.Name == childName)
                {
                    return child;
                }
                else
                {
                    IEnumerable<GameEntity> subChildren = child.GetChildren();
                    if (subChildren.Count() > 0)
                    {
                        GameEntity subChildResult = GetSubChildByName(childName, subChildren);
                        if (subChildResult != null)
                        {
                            return subChildResult;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same depth-first order as GetSubChildByName, returning the first entity with a physics
        /// body; the search starts at the passed children, not at their parent.
        /// </summary>
        public static GameEntity GetFirstEntityWithPhysicsBody(IEnumerable<GameEntity> children)
        {
            foreach (GameEntity child in children)
            {
                if (child.HasPhysicsBody())
                {
                    return child;
                }
                IEnumerable<GameEntity> subChildren = child.GetChildren();
                if (subChildren.Count() > 0)
                {
                    GameEntity subChildResult = GetFirstEntityWithPhysicsBody(subChildren);
                    if (subChildResult != null)
                    {
                        return subChildResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies alpha to the entity and its direct children only; grandchildren are not touched.
        /// </summary>
        public static void ForceAllFirstChildrenAlpha(GameEntity gameEntity, float alpha)
        {
            ForceAlpha(gameEntity, alpha);
            foreach (GameEntity child in gameEntity.GetChildren())
            {
                ForceAlpha(child, alpha);
            }
        }

        /// <summary>
        /// Sets the entity's alpha and switches the material of every mesh in every multi-mesh
        /// component: alpha exactly 1 turns blending off, and any other value uses factor blending
        /// so the alpha shows.
        /// </summary>
        public static void ForceAlpha(GameEntity gameEntity, float alpha)
        {
            gameEntity.SetAlpha(alpha);
            for (int i = 0; i < gameEntity.MultiMeshComponentCount; i++)
            {
                MetaMesh metaMesh = gameEntity.GetMetaMesh(i);
                for (int j = 0; j < metaMesh.MeshCount; j++)
                {
                    Mesh mesh = metaMesh.GetMeshAtIndex(j);
                    Material material = mesh.GetMaterial();
                    material.SetAlphaBlendMode(alpha == 1f ? Material.MBAlphaBlendMode.NoAlphaBlend : Material.MBAlphaBlendMode.Factor);
                }
            }
        }

        /// <summary>
        /// Appends every entity in the subtree that has a StandingPoint, in depth-first pre-order,
        /// and keeps descending after a match, so nested standing points are all listed.
        /// </summary>
        public static void GetAllStandingPoint(IEnumerable<GameEntity> children, ref List<GameEntity> gameEntities)
        {
            foreach (GameEntity child in children)
            {
                if (child.HasScriptOfType<StandingPoint>())
                {
                    gameEntities.Add(child);
                }
                IEnumerable<GameEntity> subChildren = child.GetChildren();
                if (subChildren.Count() > 0)
                {
                    GetAllStandingPoint(subChildren, ref gameEntities);
                }
            }
        }

        /// <summary>
        /// Picks village_center for villages and center otherwise, returning the first scene name,
        /// or an empty string when the location or its scenes are missing.
        /// </summary>
        public static string GetLocationCenterSceneName(Settlement settlement)
        {
            string locationId = settlement.IsVillage ? VILLAGE_CENTER_LOCATION : CENTER_LOCATION;
            Location location = settlement.LocationComplex.GetLocationWithId(locationId);
            if (location != null && location.GetSceneCount() > 0)
            {
                return location.GetSceneName(0);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads a List&lt;T&gt; from an XML file under ModuleData whose root element is rootName.
        /// A missing file and a failed parse both return an empty list, and a failure also shows
        /// the exception text in the message log.
        /// </summary>
        public static List<T> Deserialize<T>(string rootName, string path)
        {
            List<T> _list = new List<T>();
            string filePath = GetModuleDataFilePath(path);
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute { ElementName = rootName });
                TextReader reader = new StreamReader(filePath);
                try
                {
                    _list = (List<T>)serializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    InformationManager.DisplayMessage(new InformationMessage(ex.ToString()));
                }
                // Close runs after the catch, so the reader is also closed when parsing fails.
                reader.Close();
            }
            return _list;
        }

        /// <summary>
        /// Names come back in declaration order, e.g. EnumCulture gives Invalide first.
        /// </summary>
        public static List<string> GetEnumValuesToStrings<T>()
        {
            return Enum.GetNames(typeof(T)).ToList();
        }
    }
}
