/*
 * Keeps one housing record per settlement, keyed by settlement string id, saves it with the
 * campaign and updates it from campaign events. On session launch it loads settings, adds the menu
 * options and dialogs, initializes the scene and item handlers, then builds or refreshes housing
 * for every town, village and castle. SyncAllProperties rebuilds two caches from the dictionary:
 * the player's property handlers and the occupant hero ids. The daily and weekly ticks, the income
 * calculation and the occupant lookups read those caches. CurrentSettlementHousing follows the
 * settlement the player is in: it is set when a map-state menu opens or during a sync, and cleared
 * when the player's party leaves.
 */
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Manager;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Behaviors
{
    internal class HousingBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// The only state this behavior saves. Entries are added by GetOrCreateSettlementHousing
        /// and are never removed here.
        /// </summary>
        private Dictionary<string, SettlementHousing> _settlementHousingDict = new Dictionary<string, SettlementHousing>();

        public DynamicSceneHandler DynamicSceneHandler { get; } = new DynamicSceneHandler();

        public ItemsHandler ItemsHandler { get; } = new ItemsHandler();

        public LayerManager LayerManager { get; } = new LayerManager();


        public readonly MissionHandler MissionHandler = new MissionHandler();

        /// <summary>
        /// Rebuilt from scratch by SyncAllProperties and shrunk by RemovePlayerProperty. Between
        /// syncs it holds only what the last rebuild found.
        /// </summary>
        public List<PropertyHandler> PlayerProperties = new List<PropertyHandler>();

        /// <summary>
        /// Occupant hero ids from all settlements, with no duplicates. It is rebuilt with
        /// PlayerProperties and read by HeroIsOccupant.
        /// </summary>
        public List<string> OccupantsStringId = new List<string>();


        /// <summary>
        /// Looked up through Campaign.Current on every access, so it only works while a campaign is
        /// running.
        /// </summary>
        public static HousingBehavior Instance => Campaign.Current.GetCampaignBehavior<HousingBehavior>();

        /// <summary>
        /// Copied from SettlementsState at the end of every SyncSettlementHousing. While it is
        /// true, each daily tick runs another randomizing sync, which evaluates it again.
        /// </summary>
        public bool IsNewStart;

        public static bool IsPlayerUsingChest;

        public SettlementHousing CurrentSettlementHousing { get; private set; }

        public HousingBehavior()
        {

        }

        public override void SyncData(IDataStore dataStore)
        {
            // This key names the saved entry, so renaming it would stop existing saves from
            // loading their housing data.
            dataStore.SyncData("settlementHousingDictV2", ref _settlementHousingDict);
        }

        public override void RegisterEvents()
        {
            // These listeners are not saved, so they are added again each time the behavior
            // registers events.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, OnGameMenuOpened);
            CampaignEvents.BeforeMissionOpenedEvent.AddNonSerializedListener(this, BeforeMissionOpened);
            CampaignEvents.OnSettlementOwnerChangedEvent.AddNonSerializedListener(this, OnSettlementOwnerChanged);
            CampaignEvents.OnSettlementLeftEvent.AddNonSerializedListener(this, OnSettlementLeft);
            CampaignEvents.SiegeCompletedEvent.AddNonSerializedListener(this, OnSiegeCompleted);
            CampaignEvents.RaidCompletedEvent.AddNonSerializedListener(this, OnRaidCompleted);
            CampaignEvents.HeroKilledEvent.AddNonSerializedListener(this, OnHeroKilled);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, OnWeeklyTick);
        }

        /// <summary>
        /// Settings load first and both handlers are initialized before the sync.
        /// GetOrCreateSettlementHousing needs DynamicSceneHandler to find exterior scenes, and
        /// initialize=true also runs the invalid-scene check.
        /// </summary>
        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            Settings.Instance.LoadXml();
            AddHousingMenu(campaignGameStarter);
            DynamicSceneHandler.Initialize();
            ItemsHandler.Initialize();
            SyncSettlementHousing(false, true);

            AddDialogs(campaignGameStarter);
            if (Settings.DisplayMissionDebug)
            {
                OpenWarningMissionDebugInquiry();
            }

        }

        private void AddDialogs(CampaignGameStarter campaignGameStarter)
        {
            new PropertyDialogs(campaignGameStarter);
            new SettlementTraderDialogs(campaignGameStarter);
            new VillagerTownDialogs(campaignGameStarter);
        }



        /// <summary>
        /// The same option, with the same condition and consequence, goes on the village, town and
        /// castle menus. The condition callback fills the BOUGHT, VACANT_COUNT and TOTAL_COUNT
        /// variables.
        /// </summary>
        private void AddHousingMenu(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption("village",
                "housing_infos",
                "{=zWrLd8Rs}Properties - {BOUGHT} bought | {VACANT_COUNT}/{TOTAL_COUNT} vacant",
                MenuOptionOnCondition,
                MenuOptionOnConsequence,
                false, 1,false);

            campaignGameStarter.AddGameMenuOption("town",
                "housing_infos",
                "{=zWrLd8Rs}Properties - {BOUGHT} bought | {VACANT_COUNT}/{TOTAL_COUNT} vacant",
                MenuOptionOnCondition,
                MenuOptionOnConsequence,
                false, 1,false);

            campaignGameStarter.AddGameMenuOption("castle",
                    "housing_infos",
                "{=zWrLd8Rs}Properties - {BOUGHT} bought | {VACANT_COUNT}/{TOTAL_COUNT} vacant",
                MenuOptionOnCondition,
                MenuOptionOnConsequence,
                false, 1, false);
        }

        /// <summary>
        /// The option shows only when the current settlement has housing with properties for sale.
        /// All three counts are taken from the owner-accepted properties only. Example: 5
        /// properties, 4 accepted, of which 1 is player-owned, 2 can be purchased and 3 are
        /// salable, gives "1 bought | 2/3 vacant".
        /// </summary>
        private bool MenuOptionOnCondition(MenuCallbackArgs menuCallbackArgs)
        {
            if (CurrentSettlementHousing != null)
            {
                bool hasPropertiesForSale = CurrentSettlementHousing.HasPropertiesForSale;
                if (hasPropertiesForSale)
                {
                    List<Property> list = CurrentSettlementHousing.Properties.FindAll(p => p.OwnerAccepted);
                    menuCallbackArgs.optionLeaveType = GameMenuOption.LeaveType.TroopSelection;
                    MBTextManager.SetTextVariable("BOUGHT", list.FindAll(p => p.IsPlayerOwner).Count);
                    MBTextManager.SetTextVariable("VACANT_COUNT", list.FindAll(p => p.CanBePurchased).Count);
                    MBTextManager.SetTextVariable("TOTAL_COUNT", list.FindAll(p => p.IsSalable).Count);
                }

                return hasPropertiesForSale;
            }
            return false;

        }

        private void MenuOptionOnConsequence(MenuCallbackArgs menuCallbackArgs)
        {
            if(CurrentSettlementHousing != null )
            {
                LayerManager.OpenHousingInfo(CurrentSettlementHousing);
            }
        }

        /// <summary>
        /// Runs only on the campaign map while inside a settlement. It refreshes the current
        /// housing and the navigation, and opens any location the menu manager has queued.
        /// </summary>
        private void OnGameMenuOpened(MenuCallbackArgs menuCallbackArgs)
        {
            if (GameStateManager.Current.ActiveState is MapState && Settlement.CurrentSettlement != null)
            {
                UpdateCurrentSettlementHousing(Settlement.CurrentSettlement.StringId);
                MissionHandler.UpdateNavigation(Campaign.Current.GameMenuManager, Settlement.CurrentSettlement);

                if(Campaign.Current.GameMenuManager.NextLocation != null)
                {
                    MissionHandler.CheckAndOpenNextLocation(Campaign.Current.GameMenuManager);
                }
            }
        }

        

        private void OnCancelMissionDebug()
        {
            Settings.DisplayMissionDebug = false;
            Settings.FreePlacementDebug = false;
        }

        /// <summary>
        /// Confirm passes no action, so both debug flags stay on. Cancel runs OnCancelMissionDebug,
        /// which turns both flags off.
        /// </summary>
        private void OpenWarningMissionDebugInquiry()
        {
            TextObject titleText = new TextObject("{=XpYXq4Wd}Caution Mission Debug is ON"); 
            TextObject explainedText = new TextObject("{=js0RXpx6}You will be able to add/edit/remove debug prefabs in scene.\nBe aware that changes can be saved to this current save.\n Choose cancel to turn OFF.");
            
            InformationManager.ShowInquiry(
                new InquiryData(
                titleText.ToString(),
                explainedText.ToString(),
                true, true, 
                GameTexts.FindText("w_confirm").ToString(),
                GameTexts.FindText("str_cancel").ToString(),null, OnCancelMissionDebug, ""), false, false);
        }

        private void BeforeMissionOpened()
        {
            //Has to be done at this stage or else searching all prefabs in scene is going to be true everywhere
            if (Settlement.CurrentSettlement != null)
            {
                MissionHandler.UpdateNavigation(Campaign.Current.GameMenuManager, Settlement.CurrentSettlement);
            }
        }

        /// <summary>
        /// Missions whose scene is not a known housing scene, or that start with no current
        /// housing, get IsValidMission = false so the mission handler ignores them. Otherwise the
        /// scene name is logged and missions are set up for the current settlement.
        /// </summary>
        public void OnMissionBehaviorInitialize(Mission mission)
        {
            if (CurrentSettlementHousing != null && DynamicSceneHandler.IsValidSceneName(mission.SceneName))
            {
                TextHelper.DisplayMessage("SceneName = " + mission.SceneName, true);
                MissionHandler.InitMissions(mission, CurrentSettlementHousing);
            }
            else
            {
                MissionHandler.IsValidMission = false;
            }
        }

        public Dictionary<string, SettlementHousing> GetSettlementHousingDict()
        {
            return _settlementHousingDict;
        }

        /// <summary>
        /// Returns null, and adds no entry, when the settlement has no exterior scene. Sync runs
        /// for both new and reused entries.
        /// </summary>
        public SettlementHousing GetOrCreateSettlementHousing(Settlement settlement, bool initialize)
        {
            ExteriorScene exteriorScene = DynamicSceneHandler.GetExteriorSceneBySettlement(settlement);
            if (exteriorScene == null)
            {
                return null;
            }

            if (!_settlementHousingDict.TryGetValue(settlement.StringId, out SettlementHousing settlementHousing))
            {
                settlementHousing = new SettlementHousing(settlement, exteriorScene);
                _settlementHousingDict[settlement.StringId] = settlementHousing;
            }
            settlementHousing.Sync(settlement, exteriorScene, initialize);// sync to add newly added scene stuff.
            return settlementHousing;

        }

        /// <summary>
        /// Looks up only. It returns null for an unknown id and never creates an entry.
        /// </summary>
        public SettlementHousing GetSettlementHousing(string settlementStringId)
        {
            _settlementHousingDict.TryGetValue(settlementStringId, out SettlementHousing settlementHousing);
            return settlementHousing;
        }

        /// <summary>
        /// The lookup runs only when the id differs from the current settlement. An id with no
        /// entry sets CurrentSettlementHousing to null.
        /// </summary>
        public void UpdateCurrentSettlementHousing(string settlementStringId, bool updateInfos = true)
        {
            if (CurrentSettlementHousing == null || CurrentSettlementHousing.Settlement.StringId != settlementStringId)
            {
                CurrentSettlementHousing = GetSettlementHousing(settlementStringId);
            }
        }

        public List<PropertyHandler> GetAllPropertyHandlerByOwner(Hero hero)
        {
            List<PropertyHandler> properties = new List<PropertyHandler>();
            foreach (var item in _settlementHousingDict)
            {
                properties.AddRange(item.Value.GetPropertyHandlersByOwner(hero));
            }
            return properties;
        }

        /// <summary>
        /// OfType filters by runtime type, so T may be a base class or an interface, and properties
        /// that don't match are skipped.
        /// </summary>
        public List<T> GetAllPropertiesByType<T>()
        {
            List<T> list = new List<T>();
            foreach (KeyValuePair<string, SettlementHousing> item in _settlementHousingDict)
            {
                list.AddRange(item.Value.Properties.OfType<T>().ToList());
            }
            return list;
        }


        /// <summary>
        /// Includes every handler of a settlement whose culture matches, whoever owns it.
        /// </summary>
        public List<PropertyHandler> GetAllPropertyHandlerByCulture(GlobalHelper.EnumCulture enumCulture)
        {
            List<PropertyHandler> properties = new List<PropertyHandler>();
            foreach (var item in _settlementHousingDict)
            {
                GlobalHelper.EnumCulture settlementEnumCulture = item.Value.GetEnumCulture();
                if (settlementEnumCulture == enumCulture)
                {
                    properties.AddRange(item.Value.PropertyHandlers);
                }
            }
            return properties;
        }

        public List<SettlementHousing> GetAllSettlementHousingByCulture(GlobalHelper.EnumCulture enumCulture)
        {
            List<SettlementHousing> list = new List<SettlementHousing>();
            foreach (var item in _settlementHousingDict)
            {
                GlobalHelper.EnumCulture settlementEnumCulture = item.Value.GetEnumCulture();
                if (settlementEnumCulture == enumCulture)
                {
                    list.Add(item.Value);
                }
            }
            return list;
        }


        /// <summary>
        /// Every town, village and castle counts toward the settlement statistics, but only those
        /// with an exterior scene add housing counts. The results are stored in IsNewStart and in
        /// the static prosperity averages on SettlementHousing. With randomizeState, each
        /// settlement is randomized inside this loop and SyncAllProperties then runs without
        /// randomizing, as in the weekly tick. On session launch (initialize only), randomizing
        /// happens in SyncAllProperties, and only if the statistics allow it.
        /// </summary>
        public void SyncSettlementHousing(bool randomizeState = false, bool initialize = false)
        {
            var tmpSettlementStats = new SettlementsState();
            
            for (int i = 0; i < Settlement.All.Count; i++)
            {
                Settlement settlement = Settlement.All[i];
                if (settlement.IsTown || settlement.IsVillage || settlement.IsCastle)
                {
                    tmpSettlementStats.UpdateSettlementCount(settlement);
                    SettlementHousing settlementHousing = GetOrCreateSettlementHousing(settlement, initialize);
                    
                    if (settlementHousing != null)
                    {   
                        if (randomizeState)
                        {
                            settlementHousing.RandomizePropertyState();
                        }
                        tmpSettlementStats.UpdateHousingCount(settlementHousing.Properties);
                    }
                   
                }
                
            }

            IsNewStart = tmpSettlementStats.IsNewStart;
            SettlementHousing.TownProsperityAverange = tmpSettlementStats.GetTownProsperityAverange();
            SettlementHousing.VillageProsperityAverange = tmpSettlementStats.GetVillagProsperityeAverange();
            SettlementHousing.CastleProsperityAverange = tmpSettlementStats.GetCastleProsperityeAverange();

            SyncAllProperties(initialize && tmpSettlementStats.CanRandomizeSaleState);

            if (initialize)
            {
                DynamicSceneHandler.CheckInvalidScenes();
            }

            if (randomizeState)
            {
                TextHelper.DisplayMessage(new TextObject("{=T04cajjo}Today is the day to buy new properties!").ToString(), false);
            }

        }
        /// <summary>
        /// Replaces both caches with new lists, so handlers removed since the last call come back
        /// if they are still in the dictionary. CurrentSettlementHousing is set when the main hero
        /// is inside a settlement that has an entry. If the hero is outside every settlement, the
        /// current value is left unchanged.
        /// </summary>
        public void SyncAllProperties(bool randomizeState = false)
        {
            PlayerProperties = new List<PropertyHandler>();
            OccupantsStringId = new List<string>();

            foreach (KeyValuePair<string, SettlementHousing> settlementHousingKeyVal in _settlementHousingDict)
            {
                SettlementHousing settlementHousing = settlementHousingKeyVal.Value;
                if (Hero.MainHero.CurrentSettlement?.StringId == settlementHousingKeyVal.Key)
                {
                    CurrentSettlementHousing = settlementHousing;
                }


                if (randomizeState)
                {
                    settlementHousing.RandomizePropertyState();
                }

                AddOccupantsStringId(settlementHousing.GetAllOccupantsStringId());
                PlayerProperties.AddRange(settlementHousing.GetPlayerPropertyHandlers());

            }
        }
        /// <summary>
        /// Skips ids already in the list, so an occupant counted in several properties appears
        /// once. Contains is a linear scan.
        /// </summary>
        public void AddOccupantsStringId(List<string> occupantsStringId)
        {
            for (int i = 0; i < occupantsStringId.Count; i++)
            {
                string stringId = occupantsStringId[i];
                if (!OccupantsStringId.Contains(stringId))
                {
                    OccupantsStringId.Add(stringId);
                }
            }
        }

        /// <summary>
        /// Rented houses add what the tenant pays and all taverns their income, unless damaged or
        /// under renovation; wages of every inner property are paid regardless of that state.
        /// </summary>
        public void CalculateHeroIncomeFromProperties(ref ExplainedNumber goldChange)
        {
            // Wages are added up over every inner property of every player property and reported
            // as one negative line. Example: inner properties costing 30 and 20 give a single -50
            // entry.
            int employeeCost = 0;
            foreach (PropertyHandler item in PlayerProperties)
            {
                Property property = item.MainProperty;
                // A tavern counts whether rented or not, and a house only when rented. Taverns pay
                // GetIncomePrice and houses pay GetTenantIncome.
                if ((property is PropertyHouse || property is PropertyTavern) && !property.IsDamagedOrRenovation && (property.IsRented || property is PropertyTavern))
                {
                    TextObject explanation = GameTexts.FindText("mh_property_income");
                    explanation.SetTextVariable("PROPERTY_NAME", property.Name);
                    explanation.SetTextVariable("SETTLEMENT_NAME", property.GetSettlementName());
                    goldChange.Add(property is PropertyTavern ? item.GetIncomePrice() : item.GetTenantIncome(null), explanation);
                }

                foreach (Property innerProperty in item.GetAllProperty())
                {
                    if (innerProperty.Employees.Count > 0)
                    {
                        employeeCost += innerProperty.Employees.Sum(e => e.GetEmployeeCost());
                    }
                }

            }

            if (employeeCost > 0)
            {
                TextObject explanation2 = new TextObject("{=}{EMPLOYEE} {COST}");
                explanation2.SetTextVariable("EMPLOYEE", GameTexts.FindText("w_employee"));
                explanation2.SetTextVariable("COST", GameTexts.FindText("w_cost").ToString().ToLower());
                goldChange.Add(-employeeCost, explanation2);

            }

        }

        /// <summary>
        /// Entry is refused whenever the player is not in a settlement with housing. Otherwise the
        /// current settlement's housing decides. The character argument is not consulted.
        /// </summary>
        public static bool CanPlayerEnter(LocationCharacter locationCharacter, Location location)
        {
            if (Instance.CurrentSettlementHousing != null)
            {


                return Instance.CurrentSettlementHousing.CanPlayerEnter(location);
            }

            return false;
        }

        /// <summary>
        /// Only locations that map to a house in the current settlement are restricted. The
        /// character's hero may enter only if the player owns that house and it is a valid
        /// occupant. Any other location, or no current housing, allows entry.
        /// </summary>
        public static bool CanAiEnter(LocationCharacter locationCharacter, Location location)
        {
            PropertyHouse property = Instance.CurrentSettlementHousing?.GetPropertyByLocationId(location.StringId) as PropertyHouse;

            if (property != null)
            {
                return property.IsPlayerOwner && GlobalHelper.IsValidOccupant(locationCharacter.Character?.HeroObject);
            }
            return true;
        }


        /// <summary>
        /// When the previous owner is not the player, each of their properties in this settlement
        /// passes to the new owner. Example: a lord loses a town and his houses there go to the new
        /// lord. Properties the player owns are never transferred here.
        /// </summary>
        private void OnSettlementOwnerChanged(Settlement settlement, 
            bool openToClaim, 
            Hero newOwner, 
            Hero oldOwner, 
            Hero capturerHero, 
            ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail detail)
        {
            if (!GlobalHelper.IsMainHero(oldOwner) && _settlementHousingDict.TryGetValue(settlement.StringId, out SettlementHousing settlementHousing))
            {
                List<PropertyHandler> propertyHandlers = settlementHousing.GetPropertyHandlersByOwner(oldOwner);
                foreach (PropertyHandler propHandler in propertyHandlers)
                {
                    propHandler.UpdateOwner(newOwner, false);
                }
            }
        }

        /// <summary>
        /// Clears the current housing only when the player's own party leaves the settlement it
        /// belongs to. Other parties leaving, or the player leaving some other settlement, change
        /// nothing.
        /// </summary>
        private void OnSettlementLeft(MobileParty mobileParty, Settlement settlement)
        {
            if (mobileParty.Owner == Hero.MainHero && settlement?.StringId == CurrentSettlementHousing?.Settlement.StringId )
            {
                CurrentSettlementHousing = null;
            }
        }

        /// <summary>
        /// Only won sieges whose capturing party is not led by the player count. The damage roll
        /// uses Settings.PropertyRaidPercentChance, and the result, true or false, is passed on to
        /// RandomizeDamageState.
        /// </summary>
        private void OnSiegeCompleted(Settlement settlement, MobileParty capturerParty, bool isWin, MapEvent.BattleTypes battleTypes)
        {
            if (battleTypes == MapEvent.BattleTypes.Siege && isWin)
            {
                if (!GlobalHelper.IsMainHero(capturerParty.LeaderHero))
                {
                    SettlementHousing settlementHousing = GetSettlementHousing(settlement.StringId);
                    bool damaged = GlobalHelper.Instance.GetRandomBool(Settings.PropertyRaidPercentChance);// Damaged
                    settlementHousing?.RandomizeDamageState(damaged);
                }
            }
        }

        /// <summary>
        /// Unlike a siege, a raid won by the attacker always passes true, with no roll.
        /// </summary>
        private void OnRaidCompleted(BattleSideEnum winnerSide, RaidEventComponent raidEventComponent)
        {
            if(winnerSide == BattleSideEnum.Attacker)
            {
                SettlementHousing settlementHousing = GetSettlementHousing(raidEventComponent.MapEventSettlement.StringId);
                settlementHousing?.RandomizeDamageState(true); // Damage Loot
            }
        }

        /// <summary>
        /// Only the player's cached properties are checked, so a killed hero living in any other
        /// property is not removed here.
        /// </summary>
        private void OnHeroKilled(Hero victim, Hero killer, KillCharacterAction.KillCharacterActionDetail detail, bool showNotification = true)
        {
            foreach (PropertyHandler propertyHandler in PlayerProperties)
            {
                propertyHandler.TryRemoveHero(victim);
            }
        }


        /// <summary>
        /// The randomizing sync comes first, so the daily state is applied to the player properties
        /// it rebuilt.
        /// </summary>
        private void OnDailyTick()
        {
            if (IsNewStart)
            {
                SyncSettlementHousing(true, false);
                TextHelper.DisplayQuickInformation(new TextObject("{=revfaLzG}Houses and taverns are available in Calradia."), "event:/ui/notification/quest_start", 7000);
            }

            for (int i = 0; i < PlayerProperties.Count; i++)
            {
                PropertyHandler propertyHandler = PlayerProperties[i];
                propertyHandler.ApplyState(PropertyHandler.EnumApplyState.DailyTick);
            }
        }

        private void OnWeeklyTick()
        {
            // The sync randomizes and rebuilds PlayerProperties before WeeklyTick is applied, so
            // the weekly state reaches the refreshed list.
            SyncSettlementHousing(true, false);

            for (int i = 0; i < PlayerProperties.Count; i++)
            {
                PropertyHandler propertyHandler = PlayerProperties[i];
                propertyHandler.ApplyState(PropertyHandler.EnumApplyState.WeeklyTick);

            }
        }

        /// <summary>
        /// Compares by reference and removes only the first match. A handler that is not in the
        /// list is ignored.
        /// </summary>
        public void RemovePlayerProperty(PropertyHandler propertyHandler)
        {
            int index = PlayerProperties.FindIndex(p => p == propertyHandler);
            if (index != GlobalHelper.IDX_NOT_FOUND)
            {
                PlayerProperties.RemoveAt(index);
            }

        }

        /// <summary>
        /// Returns the first player-owned house where the hero is an occupant, or null if there is
        /// none.
        /// </summary>
        public PropertyHouse GetPropertyHouseByOccupant(Hero hero)
        {
            return PlayerProperties.Find(p => p.MainProperty is PropertyHouse house && house.FindOccupant(hero.StringId) != null)?.MainProperty as PropertyHouse;
        }

        /// <summary>
        /// Matches the tenant by string id among the player's houses only. Returns null if there is
        /// no match.
        /// </summary>
        public PropertyHouse GetPropertyHouseByTenant(Hero hero)
        {
            return PlayerProperties.Find(p => p.MainProperty is PropertyHouse house && house.TenantStringId == hero.StringId)?.MainProperty as PropertyHouse;
        }

        /// <summary>
        /// Reads the cached id list, so the answer reflects the last SyncAllProperties plus any
        /// RemoveOccupant calls since then.
        /// </summary>
        public bool HeroIsOccupant(Hero hero)
        {
            if (hero != null)
            {
                return OccupantsStringId.Contains(hero.StringId);
            }
            return false;

        }

        /// <summary>
        /// The list holds each id once, so removing the first match removes the hero completely
        /// until the next rebuild.
        /// </summary>
        public void RemoveOccupant(string heroStringId)
        {
            int index = OccupantsStringId.FindIndex(o => o == heroStringId);
            if(index != GlobalHelper.IDX_NOT_FOUND)
            {
                OccupantsStringId.RemoveAt(index);
            }
            
        }

        /// <summary>
        /// Clears the scenes only. The settlement dictionary and the cached lists keep their
        /// contents.
        /// </summary>
        public void OnGameEnd()
        {
            DynamicSceneHandler.ClearScenes();
        }
    }
}
