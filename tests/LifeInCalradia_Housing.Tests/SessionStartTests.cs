/*
 * Checks what starting a session sets up. A game that isn't a campaign gets no behaviors. A
 * campaign gets only HousingBehavior, loaded settings and item data, housing for every settlement,
 * and its menu options and conversation lines.
 */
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
        public void OnlyACampaignGetsTheHousingBehavior()
        {
            var module = GameHost.LoadModule();
            var otherGame = new CampaignGameStarter();
            // The game type is a plain object, so it isn't a campaign and the starter must stay
            // without behaviors.
            module.StartGame(new Game { GameType = new object() }, otherGame);
            Assert.Empty(otherGame.CampaignBehaviors);

            Assert.IsType<HousingBehavior>(Assert.Single(module.StartCampaign().CampaignBehaviors));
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
            // Sorting both key lists makes the comparison ignore order while still requiring
            // exactly one housing entry per settlement.
            Assert.Equal(Settlement.All.Select(s => s.StringId).OrderBy(id => id), housing.Keys.OrderBy(id => id));
            Assert.All(housing.Values, h => Assert.NotEmpty(h.Properties));
            // Exactly three options share the housing_infos id.
            Assert.Equal(3, starter.GameMenuOptions.Count(o => o.OptionId == "housing_infos"));
            Assert.Contains(starter.ConversationLines, l => l.InputToken == "town_or_village_player");
            Assert.Contains(starter.ConversationLines, l => l.InputToken == "hero_main_options");
        }
    }
}
