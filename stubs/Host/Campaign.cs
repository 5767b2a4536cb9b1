// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the game's side of a campaign: starting and ending
// the game, the passing of days, entering and leaving a settlement, and showing a game menu with its options.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade
{
    public partial class Module
    {
        // A new campaign: the world is loaded, every sub-module gets OnGameStart with the campaign's game starter, the
        // behaviours it kept join the campaign and register their events, then the session is launched. A loaded game
        // (save from SaveDataStore.Save) hands each behaviour its saved data before the launch.
        public CampaignGameStarter StartCampaign(string worldPath = null, System.Xml.Linq.XElement save = null)
        {
            foreach (PropertyInfo property in typeof(CampaignEvents).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                property.PropertyType.GetMethod("ClearAllListeners")?.Invoke(property.GetValue(null), null);
            }
            WorldLoader.Load(worldPath ?? WorldLoader.DefaultPath);
            var campaign = new Campaign();
            Campaign.Current = campaign;
            CampaignTime.Now = CampaignTime.Days(0f);
            GameStateManager.Current = new GameStateManager { ActiveState = new MapState() };
            while (TaleWorlds.ScreenSystem.ScreenManager.TopScreen != null)
                TaleWorlds.ScreenSystem.ScreenManager.PopScreen();
            TaleWorlds.ScreenSystem.ScreenManager.PushScreen(new SandBox.View.Map.MapScreen());
            var starter = new CampaignGameStarter();
            StartGame(new Game { GameType = campaign }, starter);
            campaign.GameMenuManager.MenuOptions = starter.GameMenuOptions;
            campaign.ConversationManager.Lines = starter.ConversationLines;
            campaign.CampaignBehaviors.AddRange(starter.CampaignBehaviors);
            campaign.CampaignBehaviors.ForEach(b => b.RegisterEvents());
            if (save != null)
                TaleWorlds.SaveSystem.SaveDataStore.Load(save, campaign);
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            return starter;
        }

        public void StartGame(Game game, IGameStarter gameStarter)
        {
            Game.Current = game;
            SubModules.ForEach(s => s.OnGameStart(game, gameStarter));
        }

        public void EndGame()
        {
            SubModules.ForEach(s => s.OnGameEnd(Game.Current));
            Game.Current = null;
            Campaign.Current = null;
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public partial class Campaign
    {
        // One day passes: the daily tick, and the weekly tick when a new week begins.
        public static void PassDay()
        {
            CampaignTime.Now = CampaignTime.Days((float)CampaignTime.Now.ToDays + 1f);
            CampaignEvents.DailyTickEvent.Invoke();
            if (CampaignTime.Now.GetDayOfWeek == 0)
            {
                CampaignEvents.WeeklyTickEvent.Invoke();
            }
        }
    }
}

namespace TaleWorlds.CampaignSystem.Encounters
{
    public partial class PlayerEncounter
    {
        // The main party enters a settlement, which then opens its menu ("town", "village" or "castle").
        public static void EnterSettlement(Settlement settlement)
        {
            Settlement.CurrentSettlement = settlement;
            Hero.MainHero.CurrentSettlement = settlement;
            LocationComplex.Current = settlement.LocationComplex;
            Current = new PlayerEncounter();
            LocationEncounter = new LocationEncounter(settlement);
            Campaign.Current.GameMenuManager.OpenMenu(settlement.IsTown ? "town" : settlement.IsVillage ? "village" : "castle");
        }

        public static void LeaveSettlement()
        {
            Settlement settlement = Settlement.CurrentSettlement;
            Settlement.CurrentSettlement = null;
            Hero.MainHero.CurrentSettlement = null;
            LocationComplex.Current = null;
            Current = null;
            CampaignEvents.OnSettlementLeftEvent.Invoke(MobileParty.MainParty, settlement);
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public partial class GameMenuManager
    {
        public List<GameMenuOption> MenuOptions { get; set; } = new List<GameMenuOption>();

        public string CurrentMenuId { get; private set; }

        public void OpenMenu(string menuId)
        {
            CurrentMenuId = menuId;
            Campaign.Current.CurrentMenuContext ??= new MenuContext();
            CampaignEvents.GameMenuOpened.Invoke(new MenuCallbackArgs(Campaign.Current.CurrentMenuContext));
        }

        // The options the open menu shows, in their order, each with its text filled in after its condition ran.
        public List<KeyValuePair<GameMenuOption, string>> GetShownOptions()
        {
            var shown = new List<KeyValuePair<GameMenuOption, string>>();
            foreach (GameMenuOption option in MenuOptions.Where(o => o.MenuId == CurrentMenuId).OrderBy(o => o.Index))
            {
                if (option.OnCondition == null || option.OnCondition(new MenuCallbackArgs(Campaign.Current.CurrentMenuContext)))
                {
                    shown.Add(new KeyValuePair<GameMenuOption, string>(option, new TextObject(option.Text).ToString()));
                }
            }
            return shown;
        }

        public void ChooseOption(string optionId) =>
            GetShownOptions().First(o => o.Key.OptionId == optionId).Key.OnConsequence?.Invoke(new MenuCallbackArgs(Campaign.Current.CurrentMenuContext));
    }
}
