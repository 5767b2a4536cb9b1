/*
 * Exercises the housing module's dialogs in a loaded campaign: tips from tavern keepers, notables
 * and villagers, the trade screens that merchants and tavern maids open, and hiring and dismissing
 * a villager at the player's horse farm. Each test loads the module, starts a campaign and enters
 * a settlement through GameHost helpers. It then drives the shared ConversationManager through Say
 * and Hear, which pick dialog options by id prefix and return the partner's lines. A null partner
 * continues the conversation already open, so the order of calls within a test must follow the
 * dialog tree. Tests that open a village mission end it in a finally block, so no mission stays
 * current after a failed assertion.
 */
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using SandBox.Conversation.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class TipsTradeHireTests
    {
        /// <summary>
        /// The property is read again on every access, so it always reaches the manager of the
        /// campaign that the running test started.
        /// </summary>
        private static ConversationManager Talk => Campaign.Current.ConversationManager;

        // Starts a conversation (unless partner is null), chooses in turn the options whose id starts with each given
        // string, and returns what the partner said after the last choice.
        private static string[] Say(CharacterObject partner, params string[] optionIds)
        {
            if (partner != null)
                Talk.StartConversation(partner);
            foreach (string id in optionIds)
            {
                // Cleared before each choice, so the returned lines hold only the reply to the
                // last option and not the greeting or earlier answers.
                Talk.NpcLinesSaid.Clear();
                // Matching is by prefix and takes the first option in list order, so
                // "player_talk_for_tips_" opens the tips menu even though the farming option's id
                // also starts with that text.
                Talk.ChooseOption(Talk.CurrentOptions.FindIndex(o => o.Id.StartsWith(id)));
            }
            return Talk.NpcLinesSaid.ToArray();
        }

        /// <summary>
        /// Comparing against the game text, not a literal, keeps these assertions tied to whatever
        /// wording the module's strings define.
        /// </summary>
        private static string Text(string id) => GameTexts.FindText(id).ToString();

        /// <summary>
        /// Walks one branch of the tips tree after another. The later calls pass a null partner, so
        /// they stay in the conversation that the first call started, or that Hear started when the
        /// partner is null.
        /// </summary>
        private static void AssertTips(CharacterObject partner)
        {
            Assert.Equal(Text("n_farming_tips"), Say(partner, "player_talk_for_tips_", "player_talk_for_tips_farming")[0]);
            // After the farming answer the tips options are still on offer, so the furniture tip
            // is chosen directly without reopening the menu.
            Assert.Equal(Text("n_furniture_tips"), Say(null, "player_talk_for_tips_buy_furniture")[0]);
            Say(null, "player_talk_for_tips_horse_breeding");
            Assert.Equal("I heard there were horse breeding in Ortysia.", Say(null, "player_talk_for_horse_where")[0]);
            // Refusing the horse question returns to the start node, and Single checks that the
            // start text is the only line said.
            Assert.Equal(Text("n_start_tips"), Say(null, "player_talk_for_horse_never").Single());
            Talk.EndConversation();
        }

        [Fact]
        public void TheTavernKeeperAndANotableGiveTipsOnFarmingFurnitureAndWhereHorsesAreBred()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            AssertTips(Character("tavernkeeper_empire"));
            AssertTips(Character("notable_artisan_1"));
            PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
            try
            {
                // With a null partner, AssertTips relies on this conversation with the village's
                // villager already being open.
                Hear(OpenVillage());
                AssertTips(null);
            }
            finally
            {
                // Runs even when an assertion fails, so the village mission does not remain
                // Mission.Current.
                Mission.Current?.EndMission();
            }
        }

        [Fact]
        public void TheTipsNameTheSettlementsWithAMineAForestOrAPropertyForSaleThenReturnToTheStart()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            CharacterObject keeper = Character("tavernkeeper_empire");

            // The mine answer returns the dialog to its start node, as the next assertion checks,
            // which lets the forest and property searches reopen the tips menu in the same
            // conversation.
            Assert.Equal(new[] { "You should look in Ortysia." }, Say(keeper, "player_talk_for_tips_", "player_talk_for_search_mine"));
            Assert.Contains(Talk.CurrentOptions, o => o.Id == "player_talk_taverne_dialog_start");
            Assert.Equal(new[] { "You should look in Ortysia." }, Say(null, "player_talk_for_tips_", "player_talk_for_search_forest"));
            // Several matches are listed in one sentence, separated by commas.
            Assert.Equal(new[] { "You should look in Lycaron, Ortysia, Temnon Castle." }, Say(null, "player_talk_for_tips_", "player_talk_for_search_property"));
        }

        [Fact]
        public void TheMerchantAndTheTavernMaidOpenTheirTradeScreensWhereABoughtItemJoinsTheParty()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Settlement town = EnterAfterFirstDay();
            SettlementHousing housing = HousingBehavior.Instance.CurrentSettlementHousing;
            InventoryManager trade = InventoryManager.Instance;
            try
            {
                Talk.StartConversation(Character("merchant_empire"));
                // The merchant offers exactly these two options, in this order.
                Assert.Equal(new[] { "player_talk_trader_food", "player_talk_trader_farming" }, Talk.CurrentOptions.Select(o => o.Id));
                Assert.Equal(Text("t_buy_answer"), Say(null, "player_talk_trader_food")[0]);
                // Choosing a trade option ends the conversation and leaves the inventory manager
                // showing the town's food roster with the town as trader.
                Assert.False(Talk.IsConversationInProgress);
                Assert.True(trade.IsTrade);
                Assert.Same(housing.TraderFoodRoster, trade.OpenedRoster);
                Assert.Same(town.Town, trade.OpenedTrader);
                Assert.Contains(trade.OpenedRoster, e => e.EquipmentElement.Item.StringId == "bread");

                // A new conversation is started because the previous one ended when the trade
                // screen opened.
                Say(Character("merchant_empire"), "player_talk_trader_farming");
                Assert.Same(housing.TraderFarmingRoster, trade.OpenedRoster);
                Assert.Contains(trade.OpenedRoster, e => e.EquipmentElement.Item.StringId == "seed_wheat");

                Talk.StartConversation(Character("tavern_wench_empire"));
                Assert.Equal("player_talk_trader_furniture", Talk.CurrentOptions.Single().Id);
                Say(null, "player_talk_trader_furniture");
                Assert.Same(housing.TraderFurnitureRoster, trade.OpenedRoster);
                ItemObject chair = MBObjectManager.Instance.GetObject<ItemObject>("lic_chair");
                int stock = trade.OpenedRoster.GetElementCopyAtIndex(trade.OpenedRoster.FindIndexOfItem(chair)).Amount;
                ItemRoster party = MobileParty.MainParty.ItemRoster;
                // Amounts and gold are read before buying so that the effect of a single Buy can
                // be checked by difference.
                int owned = party.GetElementCopyAtIndex(party.FindIndexOfItem(chair)).Amount, gold = Hero.MainHero.Gold, townGold = town.Town.Gold;

                Assert.True(trade.Buy(chair));
                Assert.Equal(owned + 1, party.GetElementCopyAtIndex(party.FindIndexOfItem(chair)).Amount);
                Assert.Equal(stock - 1, trade.OpenedRoster.GetElementCopyAtIndex(trade.OpenedRoster.FindIndexOfItem(chair)).Amount);
                // The price is the item's Value, moved from the hero to the town: for a chair
                // valued 40, a hero with 1000 gold ends with 960 and the town gains 40.
                Assert.Equal(gold - chair.Value, Hero.MainHero.Gold);
                Assert.Equal(townGold + chair.Value, town.Town.Gold);
            }
            finally
            {
                trade.CloseScreen();
            }
        }

        [Fact]
        public void WithNothingForSaleOrInATownOfAnotherCultureTheTipsKnowOfNone()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // With vacantChance -1 the property search finds nothing, while the mine search still
            // names Ortysia.
            Settlement town = EnterAfterFirstDay(vacantChance: -1);
            CharacterObject notable = Character("notable_artisan_1");
            Assert.Equal(new[] { Text("n_search_no_settlement") }, Say(notable, "player_talk_for_tips_", "player_talk_for_search_property"));
            Assert.Equal(new[] { "You should look in Ortysia." }, Say(null, "player_talk_for_tips_", "player_talk_for_search_mine"));

            // Changing the town's culture empties both the mine search and the horse-breeding
            // answer, so these tests expect the named settlements to share the culture of the
            // current town.
            town.Culture = new CultureObject("vlandia");
            Assert.Equal(new[] { Text("n_search_no_settlement") }, Say(null, "player_talk_for_tips_", "player_talk_for_search_mine"));
            Say(null, "player_talk_for_tips_", "player_talk_for_tips_horse_breeding");
            Assert.Equal(Text("n_horse_where_no_settlement"), Say(null, "player_talk_for_horse_where")[0]);
        }

        [Fact]
        public void AVillagerIsHiredAtThePlayersHorseFarmPaidDailyAndDismissed()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyBoxAnimalHusbandry farm = OwnFarm("lic_feeder_horse");
                Agent villager = OpenVillage();

                Assert.Contains("Where would you like me to work?", Hear(villager, "player_talk_for_hire_employee"));
                ConversationManager.Option property = Talk.CurrentOptions.Single(o => o.Id.StartsWith("player_talk_to_choose_house_"));
                // The option text begins with a space before the property name.
                Assert.Equal($" {farm.Name}.", property.Text);
                Say(null, "player_talk_to_choose_house_");
                Assert.False(Talk.CurrentOptions.Single(o => o.Id == "player_talk_role_horse_trainer").IsClickable);
                // The wage line contains a {GOLD_ICON} placeholder, which is stripped before
                // comparing.
                Assert.Equal("I see... I'm willing to work for you for only 2.", Say(null, "player_talk_role_stockbreeder").Last().Replace("{GOLD_ICON}", ""));
                Say(null, "player_response_for_hire_yes", "player_thanks_end");

                Assert.False(Talk.IsConversationInProgress);
                Employee employee = Assert.Single(farm.Employees);
                // The employee record keeps the villager's string id and the chosen role, not the
                // agent itself.
                Assert.Equal(("villager_empire", Employee.EnumRole.Stockbreeder), (employee.CharacterStringId, employee.Role));
                Assert.True(farm.ControllerHandler.HasAgent(villager));
                // The clan's daily gold change equals the hired wage of 2, as a negative amount;
                // ResultNumber is cast to int before comparing.
                Assert.Equal(-2, (int)Hero.MainHero.Clan.CalculateGoldChange().ResultNumber);

                Hear(villager);
                // Once the villager works for the player, hiring is no longer offered and
                // dismissal is offered instead, naming the farm.
                Assert.DoesNotContain(Talk.CurrentOptions, o => o.Id == "player_talk_for_hire_employee");
                Assert.Equal($"I no longer need your services at {farm.Name}.", Talk.CurrentOptions.Single(o => o.Id == "player_talk_for_dismiss_employee").Text);
                Say(null, "player_talk_for_dismiss_employee", "player_talk_for_dismiss_employee_end");
                Assert.Empty(farm.Employees);
                Assert.False(farm.ControllerHandler.HasAgent(villager));
                // Dismissal removes the record, the controller's agent and the wage.
                Assert.Equal(0, (int)Hero.MainHero.Clan.CalculateGoldChange().ResultNumber);
            }
            finally
            {
                Mission.Current?.EndMission();
            }
        }

        [Fact]
        public void NoWorkIsOfferedWithoutAFarmReadyForItNorToAVillagerOfSixteen()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
                Hear(OpenVillage());
                ConversationManager.Option hire = Talk.CurrentOptions.Single(o => o.Id == "player_talk_for_hire_employee");
                // Without a property of the player's, the hire option is still shown but cannot be
                // clicked, and its explanation gives the reason.
                Assert.False(hire.IsClickable);
                Assert.Equal(Text("mh_property_no_propertys_available"), hire.Explanation);
                // The mission is ended here so that OwnFarm can re-enter the village and
                // OpenVillage can build a new mission.
                Mission.Current.EndMission();

                // No objects are placed, so the farm is listed but cannot be chosen, unlike the
                // farm with a horse feeder in the previous test.
                OwnFarm();
                Agent villager = OpenVillage();
                Hear(villager, "player_talk_for_hire_employee");
                Assert.Equal("Can't hire employee in this property", Talk.CurrentOptions.Single(o => o.Id.StartsWith("player_talk_to_choose_house_")).Explanation);
                // Backing out returns to the start node, where the hire option appears again.
                Say(null, "player_talk_to_choose_property_hire_never");
                Assert.Contains(Talk.CurrentOptions, o => o.Id == "player_talk_for_hire_employee");

                ((CharacterObject)villager.Character).Age = 16;
                // Re-talking after the age change shows that a villager aged 16 is not offered
                // work.
                Hear(villager);
                Assert.DoesNotContain(Talk.CurrentOptions, o => o.Id == "player_talk_for_hire_employee");
            }
            finally
            {
                Mission.Current?.EndMission();
            }
        }

        // The player's horse farm in the village, with the given objects placed as build mode leaves them saved.
        private static PropertyBoxAnimalHusbandry OwnFarm(params string[] prefabs)
        {
            PlayerEncounter.EnterSettlement(SettlementOf("village_1"));
            // Takes the first property handler of the settlement that holds an animal husbandry
            // property.
            PropertyHandler handler = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.GetProperty<PropertyBoxAnimalHusbandry>() != null);
            handler.UpdateOwner(Hero.MainHero, false);
            // Sync runs after the owner change and before any objects are placed.
            HousingBehavior.Instance.SyncAllProperties();
            var farm = handler.GetProperty<PropertyBoxAnimalHusbandry>();
            foreach (string prefab in prefabs)
                Place(farm, prefab, 4, 28);
            return farm;
        }

        // The player walks into the village center, where its villager stands.
        private static Agent OpenVillage()
        {
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("village_center"));
            // Single throws unless exactly one agent is a villager_empire. The null-conditional
            // skips agents that have no character.
            return Mission.Current.Agents.Single(a => a.Character?.StringId == "villager_empire");
        }

        // The player talks to an agent of the mission, then says the given lines; returns what the agent said last.
        private static string[] Hear(Agent agent, params string[] optionIds)
        {
            // Starts the conversation through the mission's logic rather than
            // ConversationManager.StartConversation, so the partner is the agent standing in the
            // scene.
            MissionConversationLogic.Current.StartConversation(agent, false);
            return Say(null, optionIds);
        }
    }
}
