/*
 * Drives the housing dialogs through the game's conversation manager the way a player would. Each
 * deal is checked for how it changes the property's owner, name, level, state or tenants, and the
 * gold of both sides. Every test loads the shared module, starts a campaign and lets the first day
 * pass before entering a settlement. It then picks a property handler by settlement id and a
 * predicate on the handler's main property. Say walks the options, AnswerName answers a naming
 * inquiry, and ContinueConversation resumes a dialog left waiting; Buy chains these steps for the
 * usual purchase path.
 */
using System;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    public class ConversationTests
    {
        /// <summary>
        /// Read on every use, so it always refers to the manager of the campaign that is running
        /// now, not one captured in an earlier test.
        /// </summary>
        private static ConversationManager Talk => Campaign.Current.ConversationManager;

        /// <summary>
        /// First throws when no handler's main property matches the predicate, so a test stops at
        /// once if the expected property is not in that settlement.
        /// </summary>
        private static PropertyHandler Handler(string settlementId, Func<Property, bool> match) =>
            HousingBehavior.Instance.GetSettlementHousing(settlementId).PropertyHandlers.First(h => match(h.MainProperty));

        // Starts a conversation (unless partner is null) and chooses in turn the options whose id starts with, or text ends with, each given string.
        private void Say(CharacterObject partner, params string[] optionIds)
        {
            // A null partner goes on with the conversation already open, which lets a test check
            // state between choices and then continue it.
            if (partner != null)
                Talk.StartConversation(partner);
            foreach (string id in optionIds)
                Talk.ChooseOption(Talk.CurrentOptions.FindIndex(o => o.Id.StartsWith(id) || o.Text.EndsWith(id)));
        }

        // Buys a property through its seller: a notable of the town, or a lord choosing the settlement first.
        private void Buy(PropertyHandler handler, string name, string settlementName = null)
        {
            // A lord's dialog puts a choice of settlement between the buy request and the
            // acceptance, so the settlement name sits in that position and is matched against the
            // end of the option text.
            Say(handler.MainProperty.Owner.CharacterObject, settlementName == null
                ? new[] { "player_want_to_talk_property_hero", "player_talk_to_buy_property", "player_must_choose_house_buy_accept_" }
                : new[] { "player_want_to_talk_property_hero", "player_talk_to_buy_property", settlementName, "player_must_choose_house_buy_accept_" });
            // The acceptance leaves the conversation waiting on a naming inquiry; once the name is
            // answered, ContinueConversation resumes it so the closing line can be chosen.
            AnswerName(name);
            Talk.ContinueConversation();
            Say(null, "player_buy_end");
        }

        // The furniture a companion needs, as the build mission leaves it in the house.
        private static void Furnish(PropertyHandler house)
        {
            // Each piece is its own saveable, so the chair appears twice; only the prefab is set
            // and every other field keeps its default.
            foreach (string prefab in new[] { "lic_bed", "lic_table", "lic_chair", "lic_chair", "lic_stove_cooking", "lic_decoration_vase" })
                house.MainProperty.GameEntitySaveables.Add(new DynamicGameEntitySaveable { Prefab = prefab });
        }

        private static void AnswerName(string name)
        {
            // A name inquiry must be pending, or inquiry is null and the call below throws. The
            // slot is cleared before the action runs, so an inquiry that the action itself raises
            // stays pending instead of being wiped afterwards.
            TextInquiryData inquiry = InformationManager.PendingTextInquiry;
            InformationManager.PendingTextInquiry = null;
            inquiry.AffirmativeAction(name);
        }

        [Fact]
        public void TheTavernKeeperSellsRenamesUpgradesAndBuysBackTheTavern()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Settlement town = EnterAfterFirstDay();
            PropertyHandler tavern = Handler("town_1", p => p is PropertyTavern);
            CharacterObject keeper = Character("tavernkeeper_empire");
            // Both sides' gold and the price are read before the deal, so each later assertion
            // compares against the amounts at the moment of buying; here the town, not a hero,
            // receives the money.
            int gold = Hero.MainHero.Gold, townGold = town.SettlementComponent.Gold, price = tavern.GetPrice();

            Say(keeper, "player_talk_taverne_dialog_start", "tavern_keeper_talk_to_buy_tavern", "tavern_keeper_give_tavern_gold_buy_accept");
            // The purchase pauses the conversation until the naming inquiry is answered.
            Assert.True(Talk.IsWaiting);
            AnswerName("Golden Boar");
            Talk.ContinueConversation();
            // After naming, the dialog has ended by itself, so the next Say starts a fresh one.
            Assert.False(Talk.IsConversationInProgress);
            Assert.True(tavern.MainProperty.IsPlayerOwner);
            Assert.Equal("Golden Boar", tavern.MainProperty.Name);
            Assert.Equal(gold - price, Hero.MainHero.Gold);
            Assert.Equal(townGold + price, town.SettlementComponent.Gold);

            // Renaming takes no acceptance step: the naming inquiry opens straight from the
            // option, and answering it ends the dialog.
            Say(keeper, "player_talk_taverne_dialog_start", "player_talk_to_name_tavern");
            AnswerName("Silver Boar");
            Assert.Equal("Silver Boar", tavern.MainProperty.Name);
            Assert.False(Talk.IsConversationInProgress);

            var location = (PropertyLocation)tavern.MainProperty;
            // Level and upgrade price are read first; the upgrade flag is set on payment, but the
            // level only rises once the upgrade time has passed.
            int level = location.Level, upgradePrice = tavern.GetUpgradePrice();
            gold = Hero.MainHero.Gold;
            Say(keeper, "player_talk_taverne_dialog_start", "player_talk_to_upgrade_tavern", "tavern_keeper_give_tavern_gold_buy_accept");
            Assert.Equal(gold - upgradePrice, Hero.MainHero.Gold);
            Assert.True(location.IsUpgrade);
            // One campaign day passes per day of upgrade time, counting down, and the level is
            // checked only after the last of them.
            for (int day = location.GetUpgradeTime(); day > 0; day--)
                Campaign.PassDay();
            Assert.Equal(level + 1, location.Level);
            Assert.False(location.IsUpgrade);

            gold = Hero.MainHero.Gold;
            townGold = town.SettlementComponent.Gold;
            // The tavern's sale price is read with a null argument, while the house test passes
            // the notable; the money now flows from the town's gold to the player.
            int salePrice = tavern.GetSalePrice(null);
            Say(keeper, "player_talk_taverne_dialog_start", "player_talk_to_sell_tavern", "tavern_keeper_give_tavern_gold_buy_accept");
            Assert.False(tavern.MainProperty.IsPlayerOwner);
            Assert.Equal(gold + salePrice, Hero.MainHero.Gold);
            Assert.Equal(townGold - salePrice, town.SettlementComponent.Gold);
        }

        [Fact]
        public void ANotableSellsAHouseThenBuysItBackAfterUpgradeRepairAndRename()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            PropertyHandler house = Handler("town_1", p => p is PropertyHouse);
            var location = (PropertyLocation)house.MainProperty;
            Hero notable = house.MainProperty.Owner;
            // The price is computed for this notable as seller, and the gold assertions after the
            // purchase check that the notable, not the town, is paid.
            int gold = Hero.MainHero.Gold, notableGold = notable.Gold, price = house.GetPrice(0, notable);

            Buy(house, "Villa");
            Assert.True(house.MainProperty.IsPlayerOwner);
            Assert.Equal(gold - price, Hero.MainHero.Gold);
            Assert.Equal(notableGold + price, notable.Gold);

            // Unlike the tavern, renaming a house asks for acceptance before the naming inquiry;
            // the option id shared with the tavern dialog is matched as it stands.
            Say(notable.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_name_tavern", "player_give_house_change_name_accept_");
            AnswerName("Casa");
            Assert.Equal("Casa", house.MainProperty.Name);
            Assert.False(Talk.IsConversationInProgress);

            int level = location.Level, upgradePrice = house.GetUpgradePrice(notable);
            gold = Hero.MainHero.Gold;
            // The upgrade needs an acceptance and then a confirming choice before the gold is
            // taken.
            Say(notable.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_upgrade_property", "player_give_house_upgrade_accept_", "player_choose_choice_ok");
            Assert.Equal(gold - upgradePrice, Hero.MainHero.Gold);
            for (int day = location.GetUpgradeTime(); day > 0; day--)
                Campaign.PassDay();
            Assert.Equal(level + 1, location.Level);

            // Damage is applied directly, so that the repair dialog has something to repair.
            house.ApplyState(PropertyHandler.EnumApplyState.Damage);
            gold = Hero.MainHero.Gold;
            int repairPrice = house.GetRepairPrice(notable), repairDays = 0;
            Say(notable.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_repair_property", "player_give_house_damage_accept_");
            // The NPC line that quotes the repair time is checked against the location's
            // GetRepairTime before the player confirms.
            Assert.EndsWith($"will last for {location.GetRepairTime()} days.", Talk.CurrentNpcLine);
            Say(null, "player_choose_choice_ok");
            Assert.Equal(gold - repairPrice, Hero.MainHero.Gold);
            // Paying starts the repair and clears the damage at once; only IsRepair lasts until
            // the days have passed.
            Assert.True(location.IsRepair && !location.IsDamaged);
            // Days are counted until IsRepair turns false, so the next assertion shows that the
            // repair takes exactly GetRepairTime days; for example, a time of 3 means three
            // PassDay calls.
            for (; location.IsRepair; repairDays++)
                Campaign.PassDay();
            Assert.Equal(location.GetRepairTime(), repairDays);

            gold = Hero.MainHero.Gold;
            notableGold = notable.Gold;
            int salePrice = house.GetSalePrice(notable);
            Say(notable.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_sell_property", "player_give_house_sell_accept_");
            Assert.False(house.MainProperty.IsPlayerOwner);
            Assert.Equal(gold + salePrice, Hero.MainHero.Gold);
            Assert.Equal(notableGold - salePrice, notable.Gold);
        }

        [Fact]
        public void ALordSellsHisPropertyAfterThePlayerChoosesTheSettlement()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            // Picks the castle property sold by a lord; talking to that lord first lists the
            // settlements where he sells.
            PropertyHandler house = Handler("castle_1", p => p.IsSaleByLord);
            Hero lord = house.MainProperty.Owner;
            int gold = Hero.MainHero.Gold, lordGold = lord.Gold, price = house.GetPrice(0, lord);

            Say(lord.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_buy_property");
            // The options after the buy request must be exactly one settlement line and the exit,
            // compared with their surrounding whitespace trimmed.
            Assert.Equal(new[] { "At Temnon Castle", "Never mind." }, Talk.CurrentOptions.Select(o => o.Text.Trim()));
            // Buy restarts the dialog with the lord and passes the settlement's option text to
            // pick it.
            Buy(house, "Keep", "Temnon Castle");
            Assert.True(house.MainProperty.IsPlayerOwner);
            Assert.Equal(gold - price, Hero.MainHero.Gold);
            Assert.Equal(lordGold + price, lord.Gold);
        }

        [Fact]
        public void AHouseRentedToACompanionPaysItsWageLessFiveUntilRecovered()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            PropertyHandler house = Handler("town_1", p => p is PropertyHouse);
            Buy(house, "Villa");
            Furnish(house);
            Hero companion = Hero.FindFirst(h => h.IsWanderer);
            // The range keeps the expected gold change, wage minus 5, at 1 or more, and keeps the
            // wage under the house's income price; for example, a wage of 10 expects a daily
            // change of 5.
            Assert.InRange(companion.CharacterObject.TroopWage, 6, house.GetIncomePrice() - 1);

            // Renting goes through a settlement chosen by name, then an acceptance and a
            // confirming choice.
            Say(companion.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_rented_property", "Lycaron", "player_give_house_rented_accept_", "player_choose_choice_ok");
            var property = (PropertyHouse)house.MainProperty;
            Assert.True(property.IsRented);
            Assert.Same(companion, property.Tenant);
            // The clan's gold change is cast to int, which drops any fraction, before it is
            // compared with the wage less five.
            Assert.Equal(companion.CharacterObject.TroopWage - 5, (int)Hero.MainHero.Clan.CalculateGoldChange().ResultNumber);

            Say(companion.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_recover_property");
            Assert.False(property.IsRented);
            Assert.Null(property.Tenant);
            // Recovering the house ends the rent, and the clan's gold change returns to zero.
            Assert.Equal(0, (int)Hero.MainHero.Clan.CalculateGoldChange().ResultNumber);
        }

        [Fact]
        public void ACompanionMovesIntoAHouseThenAnotherThenLeaves()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            PropertyHandler townHouse = Handler("town_1", p => p is PropertyHouse), castleHouse = Handler("castle_1", p => p is PropertyHouse);
            Buy(townHouse, "Villa");
            Buy(castleHouse, "Keep", "Temnon Castle");
            Furnish(townHouse);
            Furnish(castleHouse);
            Hero companion = Hero.FindFirst(h => h.IsWanderer);

            // Adding a companion picks a settlement and then a house; the id prefix selects the
            // first house offered.
            Say(companion.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_add_companion_lord", "Lycaron", "player_talk_to_choose_house_");
            Assert.Contains(companion, ((PropertyHouse)townHouse.MainProperty).Occupants);
            // Changing the companion's house moves them: the town house is emptied as the castle
            // house takes them in.
            Say(companion.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_change_companion_lord", "Temnon Castle", "player_talk_to_choose_house_");
            Assert.Empty(((PropertyHouse)townHouse.MainProperty).Occupants);
            Assert.Contains(companion, ((PropertyHouse)castleHouse.MainProperty).Occupants);
            Say(companion.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_remove_companion_lord");
            Assert.Empty(((PropertyHouse)castleHouse.MainProperty).Occupants);
            // Removing the companion clears both the house's occupant list and the behavior's own
            // occupant check.
            Assert.False(HousingBehavior.Instance.HeroIsOccupant(companion));
        }

        [Fact]
        public void ARentedHouseIsOnlySoldWithRelationAtItsHigherPrice()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // The vacant chance of -1 applies only to the first day, because EnterAfterFirstDay
            // restores the setting afterwards.
            EnterAfterFirstDay(vacantChance: -1);
            PropertyHandler house = Handler("town_1", p => p is PropertyHouse);
            Hero notable = house.MainProperty.Owner;
            // The buy-with-relation price is computed before the dialog, and is later required to
            // exceed the plain price.
            int gold = Hero.MainHero.Gold, notableGold = notable.Gold, price = house.GetPriceByOption(Dialogs.PropertyDialogsOption.EnumOption.BuyWithRelation, notable);

            Say(notable.CharacterObject, "player_want_to_talk_property_hero");
            // The plain buy option is listed but cannot be clicked, so the relation option is the
            // only way in.
            Assert.False(Talk.CurrentOptions.Single(o => o.Id == "player_talk_to_buy_property").IsClickable);
            Say(null, "player_talk_to_buy_with_relation_property", "player_must_choose_house_buy_with_relation_accept_");
            // This purchase ends with the naming inquiry, and no closing line is chosen
            // afterwards.
            AnswerName("Villa");
            Assert.True(house.MainProperty.IsPlayerOwner);
            Assert.True(price > house.GetPrice(0, notable));
            Assert.Equal(gold - price, Hero.MainHero.Gold);
            Assert.Equal(notableGold + price, notable.Gold);
        }

        [Fact]
        public void ANotableRefusesWithTheReasonShownOnTheUnclickableLine()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            PropertyHandler house = Handler("town_1", p => p is PropertyHouse);
            Hero notable = house.MainProperty.Owner;
            // Opens the hub, reads the buy option, ends the conversation and returns the refusal
            // text; the option counts as clickable exactly when its explanation is empty.
            string BuyRefusal()
            {
                Say(notable.CharacterObject, "player_want_to_talk_property_hero");
                ConversationManager.Option buy = Talk.CurrentOptions.Single(o => o.Id == "player_talk_to_buy_property");
                Talk.EndConversation();
                Assert.Equal(buy.IsClickable, buy.Explanation == string.Empty);
                return buy.Explanation;
            }

            // Being one gold short of the price gives the no-money refusal.
            Hero.MainHero.Gold = house.GetPrice(0, notable) - 1;
            Assert.Equal(TaleWorlds.Core.GameTexts.FindText("mh_property_no_money").ToString(), BuyRefusal());
            Hero.MainHero.Gold = 100000;
            // The limit is set to 0 inside try, so finally restores it even when the assertion
            // fails and later tests see the real setting.
            int max = Settings.MaxPlayerHousingCount;
            try
            {
                Settings.MaxPlayerHousingCount = 0;
                Assert.Equal(TaleWorlds.Core.GameTexts.FindText("mh_property_max").ToString(), BuyRefusal());
            }
            finally
            {
                Settings.MaxPlayerHousingCount = max;
            }
            // With enough gold and the limit restored, the option is clickable and its explanation
            // is empty.
            Assert.Equal(string.Empty, BuyRefusal());
            // Damage alone makes the notable refuse; the reason is checked only for containing the
            // word damaged.
            house.ApplyState(PropertyHandler.EnumApplyState.Damage);
            Assert.Contains("damaged", BuyRefusal());
        }

        [Fact]
        public void DecliningAPriceChangesNothingAndLeadsBackToThePartnersHub()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay();
            PropertyHandler house = Handler("town_1", p => p is PropertyHouse);
            Hero notable = house.MainProperty.Owner;
            Buy(house, "Villa");
            int gold = Hero.MainHero.Gold, level = ((PropertyLocation)house.MainProperty).Level;

            // Declining at the final choice leads back to the partner's hub, where the property
            // topic is offered again.
            Say(notable.CharacterObject, "player_want_to_talk_property_hero", "player_talk_to_upgrade_property", "player_give_house_upgrade_accept_", "player_choose_choice_never");
            Assert.Contains(Talk.CurrentOptions, o => o.Id == "player_want_to_talk_property_hero");
            // Opening the topic and backing out with the never option also returns to the hub.
            Say(null, "player_want_to_talk_property_hero", "player_talk_property_subjects_never");
            Assert.Contains(Talk.CurrentOptions, o => o.Id == "player_want_to_talk_property_hero");
            // Neither path takes gold, starts an upgrade or changes the level.
            Assert.Equal(gold, Hero.MainHero.Gold);
            Assert.False(house.MainProperty.IsUpgrade);
            Assert.Equal(level, ((PropertyLocation)house.MainProperty).Level);
        }
    }
}
