using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using Xunit;

namespace LifeInCalradia_Housing.Tests
{
    public class SessionStartTests
    {
        [Fact]
        public void OnlyACampaignGetsTheHousingBehaviorWithItsTenEvents()
        {
            var module = GameHost.LoadModule();
            var otherGame = new CampaignGameStarter();
            module.StartGame(new Game { GameType = new object() }, otherGame);
            Assert.Empty(otherGame.CampaignBehaviors);

            module.StartCampaign();
            Assert.NotNull(HousingBehavior.Instance);
            var events = new MbEventBase<System.Action>[] { CampaignEvents.BeforeMissionOpenedEvent, CampaignEvents.DailyTickEvent, CampaignEvents.WeeklyTickEvent };
            Assert.All(events, e => Assert.Equal(1, e.ListenerCount));
            Assert.Equal(1, CampaignEvents.OnSessionLaunchedEvent.ListenerCount);
            Assert.Equal(1, CampaignEvents.GameMenuOpened.ListenerCount);
            Assert.Equal(1, CampaignEvents.OnSettlementOwnerChangedEvent.ListenerCount);
            Assert.Equal(1, CampaignEvents.OnSettlementLeftEvent.ListenerCount);
            Assert.Equal(1, CampaignEvents.SiegeCompletedEvent.ListenerCount);
            Assert.Equal(1, CampaignEvents.RaidCompletedEvent.ListenerCount);
            Assert.Equal(1, CampaignEvents.HeroKilledEvent.ListenerCount);
        }

        [Fact]
        public void SessionStartLoadsTheDataAndBuildsTheHousingOfEachSettlement()
        {
            var module = GameHost.LoadModule();
            Settings.MaxPlayerHousingCount = 99;
            CampaignGameStarter starter = module.StartCampaign();

            Assert.Equal(10, Settings.MaxPlayerHousingCount);
            Assert.NotEmpty(ItemsHandler.Seeds);
            Assert.NotEmpty(ItemsHandler.Recipes);
            Assert.NotEmpty(ItemsHandler.PrefabItems);
            var housing = HousingBehavior.Instance.GetSettlementHousingDict();
            Assert.Equal(Settlement.All.Select(s => s.StringId).OrderBy(id => id), housing.Keys.OrderBy(id => id));
            Assert.All(housing.Values, h => Assert.NotEmpty(h.Properties));
            Assert.Equal(3, starter.GameMenuOptions.Count(o => o.OptionId == "housing_infos"));
            Assert.Contains(starter.ConversationLines, l => l.InputToken == "town_or_village_player");
            Assert.Contains(starter.ConversationLines, l => l.InputToken == "hero_main_options");
        }

        [Fact]
        public void TheTownMenuShowsThePropertyCountsAfterTheFirstDay()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            Settlement town = Settlement.All.First(s => s.IsTown);
            PlayerEncounter.EnterSettlement(town);

            var properties = HousingBehavior.Instance.GetSettlementHousing(town.StringId).Properties.FindAll(p => p.OwnerAccepted);
            string expected = $"Properties - {properties.Count(p => p.IsPlayerOwner)} bought | {properties.Count(p => p.CanBePurchased)}/{properties.Count(p => p.IsSalable)} vacant";
            Assert.Contains(Campaign.Current.GameMenuManager.GetShownOptions(), o => o.Value == expected);
        }
    }
}
