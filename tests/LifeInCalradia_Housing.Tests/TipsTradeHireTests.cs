using System;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.ObjectSystem;
using Xunit;
using Xunit.Abstractions;

namespace LifeInCalradia_Housing.Tests
{
    public class TipsTradeHireTests
    {
        private readonly ITestOutputHelper _out;
        public TipsTradeHireTests(ITestOutputHelper o) => _out = o;
        private static ConversationManager Talk => Campaign.Current.ConversationManager;

        [Fact]
        public void Probe()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            PlayerEncounter.EnterSettlement(Settlement.All.First(s => s.StringId == "town_1"));
            foreach (var id in new[] { "tavernkeeper_empire", "notable_artisan_1" })
            {
                Talk.StartConversation(MBObjectManager.Instance.GetObject<CharacterObject>(id));
                foreach (var path in new[] { "player_talk_for_tips_", "player_talk_for_tips_farming", "player_talk_for_tips_furniture", "player_talk_for_tips_horse", "player_talk_for_horse_where", "player_talk_for_horse_never", "player_talk_for_search_mine", "player_talk_for_tips_", "player_talk_for_search_forest", "player_talk_for_tips_", "player_talk_for_search_property","player_talk_for_tips_", "player_talk_for_for_tips_never" })
                {
                    Talk.ChooseOption(Talk.CurrentOptions.FindIndex(o => o.Id.StartsWith(path)));
                    _out.WriteLine(path + " -> " + Talk.CurrentNpcLine + " | " + string.Join(" ; ", Talk.CurrentOptions.Select(o => o.Id)));
                }
                Talk.EndConversation();
            }
        }
    }
}
