using SandBox.Conversation;
using SandBox.Conversation.MissionLogics;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using SandBox.Missions.AgentBehaviors;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Dialogs
{
    /*
     * Script of the player line and lord responses when we want to 'change' a property of a notable or a lord.
     */
    public class PropertyDialogs
    {
        /// <summary>
        /// State tokens that chain the lines together. Each line listens on its input token and
        /// moves the conversation to its output token, so changing one of these values reroutes
        /// every line that uses the constant.
        /// </summary>
        public const string PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN = "property_subjects";
        public const string LORD_GIVE_PROPERTY_OPTIONS_TOKEN = "lord_give_property_options";
        public const string SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN = "settlement_choose_npc_dialog";
        public const string SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN = "settlement_choose_player_dialog";
        public const string NOTABLE_PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN = "notable_property_choose_player_dialog";
        public const string PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN = "property_choose_player_dialog";
        public const string AFTER_PLAYER_CHOOSE_SETTLEMENT_TOKEN = "after_player_choose_settement";
        public const string PLAYER_WANT_TALK_PROPERTY_TOKEN = "player_want_to_talk_property";
        public const string PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN = "player_make_choice_after_property_change_state";
        /// <summary>
        /// The one shared state object for the whole conversation flow. It is replaced wholesale by
        /// `InitDialogsOptions`, which the entry lines and `ResetDialogExplanations` call. Until
        /// one of those runs, it holds the object built here, with option None and the tavern flag
        /// false.
        /// </summary>
        private PropertyDialogsOption _dialogsOptions = new PropertyDialogsOption(new Hero(), false, PropertyDialogsOption.EnumOption.None);

        /// <summary>
        /// The three groups are registered in this order. `AddPropertiesDialogs` reads
        /// `HousingBehavior.Instance` immediately, so that instance and its settlement dictionary
        /// must already exist when this constructor runs.
        /// </summary>
        public PropertyDialogs(CampaignGameStarter campaignGameStarter)
        {
            AddTaverDialogs(campaignGameStarter);
            AddHousingSubjectsDialogs(campaignGameStarter);
            AddPropertiesDialogs(campaignGameStarter);
        }

        // ============================================================================================================
        // Tavern Dialogs

        private void AddTaverDialogs(CampaignGameStarter campaignGameStarter)
        {
            // Tavern keeper player dialog tip.
            VillagerTownDialogs.AddDialogsTips(campaignGameStarter,
                "tavernkeeper_talk", "start", PropertyDialogsOption.EnumHeroStatus.TAVERN_KEEPER);

            // Entry into the tavern flow. The line is shown only when `CanDisplayDialog` finds a
            // hero status other than NONE. Choosing it rebuilds `_dialogsOptions` with the tavern
            // flag set to true. The clickable check can grey the line out with the explanation
            // built by a separate, throwaway options object.
            campaignGameStarter.AddPlayerLine(
                "player_talk_taverne_dialog_start",
                "tavernkeeper_talk", "player_want_to_talk_tavern",
                GameTexts.FindText("p_start_tavern").ToString(),
                () => CanDisplayDialog(),
                () => InitDialogsOptions(true),
                100, (out TextObject explanation) => GetAllPropertiesDialogsExplanation(true, out explanation));


            // The keeper's reply, which leads to the tavern topic list. The back line on
            // `player_give_gold_option` also returns here without rebuilding `_dialogsOptions`, so
            // the option stored earlier is kept until a topic line sets a new one.
            campaignGameStarter.AddDialogLine(
                "companion_talk_to_property",
                "player_want_to_talk_tavern",
                "tavern_subjects",
                GameTexts.FindText("tk_start_tavern_next").ToString(),
                null, null);

            // Buy, upgrade and sell all lead to the same price line. `SetOptionAndTavernChoose`
            // stores both the option and the tavern's handler. If no explanation for the option
            // belongs to a tavern, it stores neither, and the price line keeps whatever handler
            // was already chosen.
            campaignGameStarter.AddPlayerLine(
                "tavern_keeper_talk_to_buy_tavern",
                "tavern_subjects", "tavern_keeper_give_change_price",
                GameTexts.FindText("p_tavern_subject_buy").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Buy),
                () => SetOptionAndTavernChoose(PropertyDialogsOption.EnumOption.Buy),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Buy, out explanation));

            // Renaming skips the price step and goes to the keeper's name prompt.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_name_tavern",
                "tavern_subjects",
                "tavern_keeper_give_change_name",
                GameTexts.FindText("p_tavern_subject_change_name").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.ChangeName),
                () => SetOptionAndTavernChoose(PropertyDialogsOption.EnumOption.ChangeName),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.ChangeName, out explanation));

            campaignGameStarter.AddPlayerLine(
                "player_talk_to_upgrade_tavern",
                "tavern_subjects",
                "tavern_keeper_give_change_price",
                GameTexts.FindText("p_tavern_subject_upgrade").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Upgrade),
                () => SetOptionAndTavernChoose(PropertyDialogsOption.EnumOption.Upgrade),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Upgrade, out explanation));

            campaignGameStarter.AddPlayerLine(
                "player_talk_to_sell_tavern",
                "tavern_subjects",
                "tavern_keeper_give_change_price",
                GameTexts.FindText("p_tavern_subject_sell").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Sell),
                () => SetOptionAndTavernChoose(PropertyDialogsOption.EnumOption.Sell),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Sell, out explanation));

            // Asking for the new name opens a text inquiry. `OpenTavernNameInquiry` looks up the
            // handler by the "tavern" location id in the current settlement, independently of the
            // handler that `SetOptionAndTavernChoose` stored, and replaces the stored one when it
            // finds it.
            campaignGameStarter.AddDialogLine(
                "tavern_keeper_give_tavern_change_name",
                "tavern_keeper_give_change_name",
                "tavern_keeper_dialog_end",
                "{=jG7UYFcv}Yes {HERO_SOCIAL_CLASS}, which name would you like to use?",
                () => GetHeroSocialClass(),
                () => OpenTavernNameInquiry());

            // `CalculateTavernPriceOnCondition` fills the social class, the option wording and the
            // cost. It returns false when no handler is chosen, so the flow has no keeper reply at
            // this state in that case.
            campaignGameStarter.AddDialogLine(
                "tavern_keeper_give_tavern_gold_change_price",
                "tavern_keeper_give_change_price",
                "player_give_gold_option",
                "{=AKtEK41m}Yes {HERO_SOCIAL_CLASS}, {DIALOG_OPTION} {COST}{GOLD_ICON}.",
                () => CalculateTavernPriceOnCondition(),
                null);

            // Accepting runs `OnPropertyChangeStateOnConsequence`. For Buy, that opens the name
            // inquiry first, unless the name was already edited. Other options apply the change
            // directly.
            campaignGameStarter.AddPlayerLine(
                "tavern_keeper_give_tavern_gold_buy_accept",
                "player_give_gold_option",
                "tavern_keeper_dialog_end",
                "{=w9yZmQye}Great, I {STATE_ACTION} it.",
                () => GetStateActionText(),
                () => OnPropertyChangeStateOnConsequence());

            // The four closing lines share one input token, and each condition picks the one
            // matching the stored option. Buy, Sell and ChangeName check the option directly. The
            // upgrade line also accepts Repair and needs a chosen handler. Each lambda calls
            // `GetHeroSocialClass` only to set `HERO_SOCIAL_CLASS` before testing the option.
            campaignGameStarter.AddDialogLine(
                "tavern_keeper_best_wishes_buy",
                "tavern_keeper_dialog_end",
                "close_window",
                "{=yK5bjWtd}This tavern is yours {HERO_SOCIAL_CLASS}. Good health and fortune to you.",
                () => { GetHeroSocialClass(); return _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Buy); },
                null);

            // Shows the renovation time that `CanDisplayDialogAfterUpgradeStateChange` computes.
            // The change itself was already applied by the accept line.
            campaignGameStarter.AddDialogLine(
                "tavern_keeper_best_wishes_upgrade",
                "tavern_keeper_dialog_end",
                "close_window",
                "{=LSt9SYdJ}All right {HERO_SOCIAL_CLASS}, renovations will take {RENOVATION_TIME}.",
                () => CanDisplayDialogAfterUpgradeStateChange(),
                null);

            campaignGameStarter.AddDialogLine(
                "tavern_keeper_best_wishes_sell",
                "tavern_keeper_dialog_end",
                "close_window",
                "{=AfXZXdcW}It was a pleasure to work for you {HERO_SOCIAL_CLASS}. Good health and fortune to you.",
                () => { GetHeroSocialClass(); return _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Sell); },
                null);

            campaignGameStarter.AddDialogLine(
                "tavern_keeper_tavern_buy_best_wishes_name",
                "tavern_keeper_dialog_end",
                "close_window",
                "{=0qKhPdBV}All right {HERO_SOCIAL_CLASS}, I'll change it as soon as possible.",
                () => { GetHeroSocialClass(); return _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.ChangeName); },
                null);

            // Leaves the tavern topics and returns to the generic "start" state without touching
            // `_dialogsOptions`.
            campaignGameStarter.AddPlayerLine(
                "tavern_subjects_never",
                "tavern_subjects",
                "start",
                GameTexts.FindText("p_tavern_subject_back").ToString(),
                null, null);

            // Declining the price returns to the keeper's opening reply rather than to "start", so
            // the player can pick another tavern topic.
            campaignGameStarter.AddPlayerLine(
                "tavern_keeper_give_tavern_gold_denied",
                "player_give_gold_option",
                "player_want_to_talk_tavern",
                GameTexts.FindText("p_tavern_answer_option_back").ToString(),
                null, null);
        }

        // ============================================================================================================
        // Housing subjects Dialogs

        private void AddHousingSubjectsDialogs(CampaignGameStarter campaignGameStarter)
        {
            // Player property informations.
            campaignGameStarter.AddPlayerLine(
                "player_want_to_talk_property_taverne",
                "tavernkeeper_talk",
                PLAYER_WANT_TALK_PROPERTY_TOKEN,
                GameTexts.FindText("p_property_infos_tk").ToString(),
                () => CanDisplayDialog(),
                () => InitDialogsOptions(false),
                100, (out TextObject explanation) => GetAllPropertiesDialogsExplanation(false, out explanation));

            // Adds the same kind of tips as the tavern keeper gets, but on the notable's main
            // options with the NOTABLE status.
            VillagerTownDialogs.AddDialogsTips(campaignGameStarter,
                "hero_main_options", "start", PropertyDialogsOption.EnumHeroStatus.NOTABLE);

            // Entry into the property topics for notables and lords. It mirrors the tavern
            // keeper's entry line but rebuilds `_dialogsOptions` with the tavern flag set to
            // false.
            campaignGameStarter.AddPlayerLine(
                "player_want_to_talk_property_hero",
                "hero_main_options",
                PLAYER_WANT_TALK_PROPERTY_TOKEN,
                GameTexts.FindText("p_property_infos_r").ToString(),
                () => CanDisplayDialog(),
                () => InitDialogsOptions(false),
                100, (out TextObject explanation) => GetAllPropertiesDialogsExplanation(false, out explanation));

            // The reply that opens the topic list. The topic lines below store an option, and the
            // NPC lines on `LORD_GIVE_PROPERTY_OPTIONS_TOKEN` route by that option and the hero's
            // status.
            campaignGameStarter.AddDialogLine(
                "companion_talk_to_property",
                PLAYER_WANT_TALK_PROPERTY_TOKEN,
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("r_property_infos_answer").ToString(),
                null, null);

            // Buy and buy-with-relation both go to `LORD_GIVE_PROPERTY_OPTIONS_TOKEN`. There, a
            // lord asks for a settlement first, while a notable goes straight to the property
            // list. `CanGoToNextDialog` greys the line out when no property, or only one blocked
            // property, is available.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_buy_property",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                GameTexts.FindText("p_property_buy_n").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Buy),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Buy),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Buy, out explanation));

            campaignGameStarter.AddPlayerLine(
                "player_talk_to_buy_with_relation_property",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                GameTexts.FindText("p_property_buy_with_relation_n").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.BuyWithRelation),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.BuyWithRelation),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.BuyWithRelation, out explanation));

            // Recover shares its next state with removing an occupant.
            // `CompanionChangePropertyOnConsequence` tells them apart by the stored option. The
            // condition also fills `SETTLEMENT` on this line's text.
            campaignGameStarter.AddPlayerLine(
                 "player_talk_to_recover_property",
                 PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                 "player_want_to_remove_companion",
                 "{=WnjjQF7F}I need to recover my property at {SETTLEMENT}.",
                 () => CanPlayerRecoverHousing(),
                 () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Recover));

            // Closing reply whose consequence applies the occupant removal or the recovery chosen
            // on the previous line.
            campaignGameStarter.AddDialogLine(
                 "companion_talk_to_leave_property_end",
                 "player_want_to_remove_companion",
                 "close_window",
                 GameTexts.FindText("r_property_option_remove_end").ToString(),
                 null,
                 () => CompanionChangePropertyOnConsequence());

            // Shown only when the hero occupies a house and a valid RemoveOccupant explanation
            // exists. `CanHeroLeaveHousing` fills `HOUSE` and `SETTLEMENT` from the first such
            // explanation.
            campaignGameStarter.AddPlayerLine(
                 "player_talk_to_remove_companion_lord",
                 PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                 "player_want_to_remove_companion",
                 "{=bTW1AvdY}Sorry but you can't stay in {HOUSE} at {SETTLEMENT}, you have to go.",
                 () => CanHeroLeaveHousing(),
                 () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.RemoveOccupant));

            // Changing the occupant's house, adding an occupant and renting all go through the
            // settlement choice. The generated property lines then filter on the option set here.
            campaignGameStarter.AddPlayerLine(
                 "player_talk_to_change_companion_lord",
                 PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                 SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN,
                 GameTexts.FindText("p_property_option_change").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.ChangeOccupantHousing),
                 () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.ChangeOccupantHousing));

            campaignGameStarter.AddPlayerLine(
                 "player_talk_to_add_companion_lord",
                 PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                 SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN,
                 GameTexts.FindText("p_property_option_add").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.AddOccupant),
                 () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.AddOccupant));

            campaignGameStarter.AddPlayerLine(
                 "player_talk_to_rented_property",
                 PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                 SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN,
                 GameTexts.FindText("p_property_option_rented").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Rented),
                 () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Rented),
                 100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Rented, out explanation));

            // Lord branch. For buy, buy-with-relation and sell, the lord first asks which
            // settlement. These three lines require the LORD status, so notables fall through to
            // the property-list replies further down.
            campaignGameStarter.AddDialogLine(
                 "lord_give_property_choose_buy",
                 LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                 SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                 GameTexts.FindText("r_property_which_settlement").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Buy)
                 && _dialogsOptions.HeroStatus == PropertyDialogsOption.EnumHeroStatus.LORD,
                 null);

            campaignGameStarter.AddDialogLine(
                 "lord_give_property_choose_buy_with_relation",
                 LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                 SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                 GameTexts.FindText("r_property_which_settlement").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.BuyWithRelation)
                 && _dialogsOptions.HeroStatus == PropertyDialogsOption.EnumHeroStatus.LORD,
                 null);

            campaignGameStarter.AddDialogLine(
                 "lord_give_property_choose_sale",
                 LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                 SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                 GameTexts.FindText("r_property_which_settlement").ToString(),
                 () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Sell)
                 && _dialogsOptions.HeroStatus == PropertyDialogsOption.EnumHeroStatus.LORD,
                 null);

            // Asks for the settlement. The player's answers are the per-settlement lines that
            // `AddPropertiesDialogs` registers, plus the back line added after the last of them.
            campaignGameStarter.AddDialogLine(
                 "companion_talk_to_settlement",
                 SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN,
                 SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                 GameTexts.FindText("r_property_which_settlement").ToString(),
                 null, null);

            // Reached after a settlement is chosen, or directly from the rename topic line.
            // `STATE_ACTION` is the lower-cased verb for the stored option, or an empty string for
            // options without a verb.
            campaignGameStarter.AddDialogLine(
                "companion_talk_to_settlement_where",
                AFTER_PLAYER_CHOOSE_SETTLEMENT_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                "{=gRbJOWF0}Which property do you want to {STATE_ACTION}?",
                () => GetStateActionText(),
                null);

            // Rename goes straight to the property question without a settlement choice.
            // `CanChangePropertyStateOnCondition` still requires `SettlementHousingChoose` to be
            // set, so properties are listed only if the options object already holds a settlement.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_name_tavern",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                AFTER_PLAYER_CHOOSE_SETTLEMENT_TOKEN,
                GameTexts.FindText("p_tavern_subject_change_property_name").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.ChangeName),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.ChangeName),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.ChangeName, out explanation));

            // Upgrade, repair and sell all reach `LORD_GIVE_PROPERTY_OPTIONS_TOKEN`. The replies
            // below route them to the property list.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_upgrade_property",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                GameTexts.FindText("p_property_option_upgrade").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Upgrade),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Upgrade),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Upgrade, out explanation));

            campaignGameStarter.AddPlayerLine(
                "player_talk_to_repair_property",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                GameTexts.FindText("p_property_option_repair").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Repair),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Repair),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Repair, out explanation));

            campaignGameStarter.AddPlayerLine(
                "player_talk_to_sell_property",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                GameTexts.FindText("p_property_option_sell").ToString(),
                () => _dialogsOptions.IsDialogLineDisplay(PropertyDialogsOption.EnumOption.Sell),
                () => _dialogsOptions.SetOption(PropertyDialogsOption.EnumOption.Sell),
                100, (out TextObject explanation) => CanGoToNextDialog(PropertyDialogsOption.EnumOption.Sell, out explanation));

            // Notable branch. Buy and buy-with-relation go straight to the property list when the
            // NPC is a notable. Sell also accepts a tavern keeper. Upgrade, repair and escort
            // check only the option, whatever the hero's status.
            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_buy",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_buy").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Buy) && _dialogsOptions.IsNotable,
                null);

            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_buy_with_relation",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_buy").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.BuyWithRelation) && _dialogsOptions.IsNotable,
                null);

            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_sale",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_sale").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Sell)
                       && (_dialogsOptions.IsNotable || _dialogsOptions.IsTavernKeeper),
                null);

            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_upgrade",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_upgrade").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Upgrade),
                null);

            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_repair",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_repair").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Repair),
                null);

            campaignGameStarter.AddDialogLine(
                "lord_give_property_choose_escort",
                LORD_GIVE_PROPERTY_OPTIONS_TOKEN,
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                GameTexts.FindText("n_property_which_property_escort").ToString(),
                () => _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.EscortToPosition),
                null);
        }
        // ============================================================================================================
        // Property Dialogs

        private void AddPropertiesDialogs(CampaignGameStarter campaignGameStarter)
        {
            // The dictionary is read once, here. Player lines exist only for the settlements and
            // properties it holds when the constructor runs.
            Dictionary<string, SettlementHousing> settlementsHousing = HousingBehavior.Instance.GetSettlementHousingDict();
            int i = 0; // Don't use keyValueHousing.key, sometime the name can be the same.

            // The foreach variables are scoped per iteration in C#, so each lambda captures its
            // own `keyValueHousing`, `settlementHousing`, `propertyHandler` and `property`, not
            // the last values of the loop.
            foreach (KeyValuePair<string, SettlementHousing> keyValueHousing in settlementsHousing)
            {
                // The per-settlement line is shown only when the options object reports a property
                // option for this dictionary key. Its consequence stores the settlement that the
                // property lines compare by `StringId`.
                SettlementHousing settlementHousing = keyValueHousing.Value;

                // Choose settlement.
                campaignGameStarter.AddPlayerLine(
                    $"player_talk_to_choose_settlement_{i}",
                    SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                    AFTER_PLAYER_CHOOSE_SETTLEMENT_TOKEN,
                    GetSettlementNameLine(settlementHousing.Settlement.Name, false),
                    () => _dialogsOptions.IsSettlementHavePropertyOption(keyValueHousing.Key),
                    () => _dialogsOptions.SetSettlementHousingChoose(settlementHousing));

                // A single back line is added after the last settlement. It uses index i + 1, so
                // its id cannot collide: with three settlements, the ids are `_0`, `_1`, `_2` and
                // the back line is `_3`. An empty dictionary produces no settlement lines and no
                // back line.
                if (i == settlementsHousing.Count - 1) // Back
                    campaignGameStarter.AddPlayerLine(
                        $"player_talk_to_choose_settlement_{i + 1}",
                        SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN,
                        PLAYER_WANT_TALK_PROPERTY_TOKEN,
                        GameTexts.FindText("p_property_choose_settlement_back").ToString(),
                        null, null);

                // `j` restarts for each settlement, so a property line id is unique through the
                // pair i and j, for example `player_talk_to_choose_house_2_0` for the first
                // handler of the third settlement.
                int j = 0; // Don't use property.name, sometime the name can be the same.
                foreach (PropertyHandler propertyHandler in settlementHousing.PropertyHandlers)
                {
                    // The add/change occupant line that follows accepts either option, and passes
                    // this property to `CompanionChangePropertyOnConsequence` only if it is a
                    // `PropertyHouse`. Otherwise it passes null, and the hero is only removed from
                    // their current house.
                    Property property = propertyHandler.MainProperty;

                    // Choose property to change state.
                    campaignGameStarter.AddPlayerLine(
                        $"player_talk_to_choose_house_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "companion_added_enjoy",
                        "{=gZIJIyxo}{PROPERTY_NAME}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.AddOccupant, settlementHousing, propertyHandler)
                        || CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.ChangeOccupantHousing, settlementHousing, propertyHandler),
                        () => CompanionChangePropertyOnConsequence(property as PropertyHouse),
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Renting only records the handler here. The `companion_rented_next` reply
                    // shows the daily income, and `player_choose_choice_ok` applies the change.
                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_rented_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "companion_rented_next",
                        "{=TcyONC48}{PROPERTY_NAME}{FOR}{PRICE}{GOLD_ICON}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.Rented, settlementHousing, propertyHandler),
                        () => _dialogsOptions.PropertyHandlerChoose = propertyHandler,
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Buy records the handler and applies at once. Because the name has not been
                    // edited yet, `OnPropertyChangeStateOnConsequence` opens the name inquiry, and
                    // `OnPropertyNameDone` applies the purchase after the name is entered.
                    campaignGameStarter.AddPlayerLine(
                        $"player_must_choose_house_buy_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "owner_buy_accept_end",
                        "{=ods33VUh}{PROPERTY_TYPE}{SIZE}{AREAS}{FOR}{PRICE}{GOLD_ICON}{SETTLEMENT_NAME}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.Buy, settlementHousing, propertyHandler),
                        () => { _dialogsOptions.PropertyHandlerChoose = propertyHandler; OnPropertyChangeStateOnConsequence(); },
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    campaignGameStarter.AddPlayerLine(
                        $"player_must_choose_house_buy_with_relation_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "owner_buy_accept_end",
                        "{=ods33VUh}{PROPERTY_TYPE}{SIZE}{AREAS}{FOR}{PRICE}{GOLD_ICON}{SETTLEMENT_NAME}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.BuyWithRelation, settlementHousing, propertyHandler),
                        () => { _dialogsOptions.PropertyHandlerChoose = propertyHandler; OnPropertyChangeStateOnConsequence(); },
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Sell applies immediately. Its condition fills `MESSAGE_OCCUPANTS` when the
                    // property is rented or a house has occupants.
                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_sell_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "owner_player_sell_end",
                        "{=LixT290a}{PROPERTY_NAME}{FOR}{PRICE}{GOLD_ICON}.{MESSAGE_OCCUPANTS}",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.Sell, settlementHousing, propertyHandler),
                        () => { _dialogsOptions.PropertyHandlerChoose = propertyHandler; OnPropertyChangeStateOnConsequence(); }, 
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Upgrade and repair only record the handler. Their replies show cost and
                    // duration, and the confirm line applies the change.
                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_upgrade_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "property_upgrade_next",
                        "{=NkKTIFwO}{PROPERTY_NAME}{FOR}{PRICE}{GOLD_ICON}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.Upgrade, settlementHousing, propertyHandler),
                        () => _dialogsOptions.PropertyHandlerChoose = propertyHandler,
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_damage_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "property_repair_next",
                        "{=xE3R4Mpt}{PROPERTY_NAME}{FOR}{PRICE}{GOLD_ICON}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.Repair, settlementHousing, propertyHandler),
                        () => _dialogsOptions.PropertyHandlerChoose = propertyHandler,
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Rename reuses the tavern closing state, whose ChangeName reply ends the
                    // conversation. The consequence opens the name inquiry, and
                    // `OnPropertyNameDone` continues the conversation for ChangeName instead of
                    // calling `HandleChangeState`.
                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_change_name_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "tavern_keeper_dialog_end",
                        "{=4bMzAvPO}{PROPERTY_NAME}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.ChangeName, settlementHousing, propertyHandler),
                        () => { _dialogsOptions.PropertyHandlerChoose = propertyHandler; OnPropertyChangeStateOnConsequence(); },
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    // Escort records the handler and starts the NPC's escort behaviour toward the
                    // property's escort position.
                    campaignGameStarter.AddPlayerLine(
                        $"player_give_house_escort_accept_{i}_{j}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "owner_player_escort_end",
                        "{=lOCFDUYQ}{PROPERTY_NAME}.",
                        () => CanChangePropertyStateOnCondition(PropertyDialogsOption.EnumOption.EscortToPosition, settlementHousing, propertyHandler),
                        () => { _dialogsOptions.PropertyHandlerChoose = propertyHandler; EscortPlayerToProperty(); },
                        100, (out TextObject explanation) => CanChangePropertyStateClickableCondition(propertyHandler, out explanation));

                    j++;
                }

                i++;
            }

            // The clickable check disables this line with an empty explanation when no handler is
            // chosen, and otherwise uses the handler's own explanation for the stored option.
            campaignGameStarter.AddPlayerLine(
                "owner_give_property_price_buy_accept",
                "player_after_give_property_price_never",
                "notable_buy_accept_end",
                GameTexts.FindText("p_property_buy").ToString(),
                null,
                () => OnPropertyChangeStateOnConsequence(),
                100, CanChangePropertyChooseStateClickableCondition);

            // The upgrade and repair replies share `CalculateUpgradeOnCondition`. It hides the
            // reply unless a settlement and a location property are chosen, which leaves the
            // player with no reply to confirm.
            campaignGameStarter.AddDialogLine(
                "talk_property_upgrade_next",
                "property_upgrade_next",
                PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN,
                "{=2n2q2wnJ}Well that will cost {COST}{GOLD_ICON} and will last for {RENOVATION_TIME}.",
                () => CalculateUpgradeOnCondition(),
                null);

            campaignGameStarter.AddDialogLine(
                "talk_property_repair_next",
                "property_repair_next",
                PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN,
                "{=2n2q2wnJ}Well that will cost {COST}{GOLD_ICON} and will last for {RENOVATION_TIME}.",
                () => CalculateUpgradeOnCondition(),
                null);

            // `COST` here is the tenant's daily income for the chosen house, not a price paid by
            // the player.
            campaignGameStarter.AddDialogLine(
                "companion_rented_next",
                "companion_rented_next",
                PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN,
                "{=YgV6ygPe}I can give you {COST}{GOLD_ICON} a day.{MESSAGE_OCCUPANTS}",
                () => CalculateRentedOnCondition(),
                null);

            // The closing reply after a buy that the name inquiry did not interrupt.
            // `GetHeroSocialClass` always returns true, so this line is never hidden by its
            // condition.
            campaignGameStarter.AddDialogLine(
                "owner_buy_best_wishes",
                "owner_buy_accept_end",
                "player_buy_end",
                "{=apdSJwws}This house is yours now {HERO_SOCIAL_CLASS}. Good health and fortune to you.",
                () => GetHeroSocialClass(),
                null);

            campaignGameStarter.AddPlayerLine(
                "player_buy_end",
                "player_buy_end",
                "close_window",
                "{=al0HmiOY}Thank you {HERO_NAME}.",
                () => GetDialogThanksEnd(),
                null);

            // The confirm line shared by the rent, upgrade and repair flows. It applies the stored
            // option to the stored handler and closes the conversation.
            campaignGameStarter.AddPlayerLine(
                "player_choose_choice_ok",
                PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN,
                "close_window",
                GameTexts.FindText("p_property_rented_yes_end").ToString(),
                null, 
                () => OnPropertyChangeStateOnConsequence());

            // Declining jumps to "lord_start" without resetting `_dialogsOptions`. The next topic
            // line overwrites the option, but the chosen settlement and handler remain until an
            // entry line rebuilds the object.
            campaignGameStarter.AddPlayerLine(
                "player_choose_choice_never",
                PLAYER_MAKE_CHOICE_AFTER_PROPERTY_CHANGE_STATE_TOKEN,
                "lord_start",
                GameTexts.FindText("p_property_rented_no").ToString(),
                null, null);

            campaignGameStarter.AddDialogLine(
                "companion_added_accept_end",
                "companion_added_enjoy",
                "close_window",
                GameTexts.FindText("r_property_answer_add_end").ToString(),
                null,
                null);

            // Closing replies for sell and escort. Their consequences ran on the player line, so
            // these only end the conversation.
            campaignGameStarter.AddDialogLine(
                "owner_best_wishes_sell",
                "owner_player_sell_end",
                "close_window",
                GameTexts.FindText("n_property_answer_sell_end").ToString(),
                null,
                null);

            campaignGameStarter.AddDialogLine(
                "owner_best_wishes_escort",
                "owner_player_escort_end",
                "close_window",
                GameTexts.FindText("n_property_answer_escort_end").ToString(),
                null,
                null);

            // Property answer end
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_choose_house_notable_never",
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                PLAYER_WANT_TALK_PROPERTY_TOKEN,
                GameTexts.FindText("p_property_back").ToString(),
                () => !_dialogsOptions.NeedChooseSettlement(),
                () => ResetDialogExplanations(false));

            // Exactly one of these two back lines is shown, depending on `NeedChooseSettlement`.
            // The settlement-flow version keeps the option, so the settlement list shown again
            // still filters by it. The other drops the option and returns to the topic list.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_choose_house_never",
                PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                SETTLEMENT_CHOOSE_NPC_DIALOG_TOKEN,
                GameTexts.FindText("p_property_back").ToString(),
                () => _dialogsOptions.NeedChooseSettlement(),
                () => ResetDialogExplanations(true));

            // Back from the notable property list to the topic list, with the option cleared.
            campaignGameStarter.AddPlayerLine(
                "player_talk_to_sell_house_never",
                NOTABLE_PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                PLAYER_WANT_TALK_PROPERTY_TOKEN,
                GameTexts.FindText("p_property_back").ToString(),
                null,
                () => ResetDialogExplanations(false));

            // Leaves the property topics and returns to "start" without resetting the options
            // object.
            campaignGameStarter.AddPlayerLine(
                "player_talk_property_subjects_never",
                PROPERTY_SUBJECTS_PLAYER_DIALOG_TOKEN,
                "start",
                GameTexts.FindText("p_property_back").ToString(),
                null,
                null);

            // Declining the buy price returns to "start". The options object is rebuilt the next
            // time an entry line is chosen.
            campaignGameStarter.AddPlayerLine(
                "player_property_buy_denied",
                "player_after_give_property_price_never",
                "start",
                GameTexts.FindText("p_property_buy_back").ToString(),
                null,
                null);
        }

        /// <summary>
        /// Replaces the whole options object, which discards any chosen settlement, handler and
        /// name-edit flag. The hero comes from the current one-to-one conversation character, so
        /// this must run during a conversation.
        /// </summary>
        private void InitDialogsOptions(bool isTalkingTavern, PropertyDialogsOption.EnumOption option = PropertyDialogsOption.EnumOption.None)
        {
            _dialogsOptions = new PropertyDialogsOption(CharacterObject.OneToOneConversationCharacter.HeroObject, isTalkingTavern, option);
        }

        private bool CanDisplayDialog()
        {
            // A status of NONE hides every entry line that uses this check.
            PropertyDialogsOption.EnumHeroStatus currentHeroStatus = DialogsHelper.GetCurrentHeroStatus();
            return currentHeroStatus != PropertyDialogsOption.EnumHeroStatus.NONE;
        }

        private bool GetAllPropertiesDialogsExplanation(bool isTalkingTavern, out TextObject explanation)
        {
            // A separate options object is built so that evaluating the clickable explanation does
            // not overwrite the shared `_dialogsOptions` before the player picks the line.
            PropertyDialogsOption dialogsOptions = new PropertyDialogsOption(CharacterObject.OneToOneConversationCharacter.HeroObject, isTalkingTavern);
            dialogsOptions.GetAllPropertyDialogExplanation(isTalkingTavern, out explanation);
            // The line is clickable only when no explanation was produced, that is when the
            // explanation equals `TextObject.Empty`.
            return explanation == TextObject.Empty;
        }

        private void SetOptionAndTavernChoose(PropertyDialogsOption.EnumOption option)
        {
            // Takes the first explanation for this option whose main property is a
            // `PropertyTavern`. Other property types offered for the same option are ignored in
            // the tavern flow.
            PropertyDialogsExplanation chooseTavern = _dialogsOptions.GetDialogsExplanations(option).Find(d => d.PropertyHandler.MainProperty is PropertyTavern);

            if (chooseTavern != null)
            {
                _dialogsOptions.SetOption(option);
                _dialogsOptions.PropertyHandlerChoose = chooseTavern.PropertyHandler;
            }
        }

        /// <summary>
        /// `CanGoToNextDialog` decides from the number of explanations. With 0, the line is greyed
        /// out with the "no properties available" text. With 1, that property's own explanation is
        /// used, so one blocked property disables the topic. With 2 or more, the topic stays
        /// clickable and each property line checks itself.
        /// </summary>
        public bool CanGoToNextDialog(PropertyDialogsOption.EnumOption option, out TextObject explanation)
        {
            explanation = TextObject.Empty;

            List<PropertyDialogsExplanation> dialogsExplanations = _dialogsOptions.GetDialogsExplanations(option);

            if (dialogsExplanations.Count == 0)
            {
                explanation = GameTexts.FindText("mh_property_no_propertys_available");
            }
            else if (dialogsExplanations.Count == 1)  // Skip property choose, go to the next line.
            {
                explanation = dialogsExplanations[0].Explanation;
            }

            return explanation == TextObject.Empty;
        }

        private bool GetHeroSocialClass()
        {
            // The social-class form of address comes from `TextHelper`. Returning true lets this
            // act as a condition that only sets a variable.
            MBTextManager.SetTextVariable("HERO_SOCIAL_CLASS", TextHelper.GetHeroVariationBySocialClass(true));

            return true;
        }

       
        private string GetDialogByOptionChoose()
        {
            // Wording for the tavern price line. Options without a mapped text, such as ChangeName
            // or BuyWithRelation, yield an empty string, so `DIALOG_OPTION` is blank.
            return _dialogsOptions.Option switch
            {
                PropertyDialogsOption.EnumOption.Buy => GameTexts.FindText("tk_tavern_give_price_option_buy").ToString(),
                PropertyDialogsOption.EnumOption.Sell => GameTexts.FindText("tk_tavern_give_price_option_sell").ToString(),
                PropertyDialogsOption.EnumOption.Upgrade => GameTexts.FindText("tk_tavern_give_price_option_upgrade").ToString(),
                PropertyDialogsOption.EnumOption.Repair => GameTexts.FindText("tk_tavern_give_price_option_repair").ToString(),
                _ => TextObject.Empty.ToString(),
            };
        }

        private bool CalculateTavernPriceOnCondition()
        {
            if (_dialogsOptions.PropertyHandlerChoose != null)
            {
                MBTextManager.SetTextVariable("HERO_SOCIAL_CLASS", TextHelper.GetHeroVariationBySocialClass(true));
                MBTextManager.SetTextVariable("DIALOG_OPTION", GetDialogByOptionChoose());
                // The cost uses the handler's price for the stored option without passing the
                // conversation hero, unlike the generic price lines.
                MBTextManager.SetTextVariable("COST", _dialogsOptions.PropertyHandlerChoose.GetPriceByOption(_dialogsOptions.Option));

                return true;
            }

            return false;
        }

        private bool CanDisplayDialogAfterUpgradeStateChange()
        {
            // The reply needs a chosen handler and either Upgrade or Repair, because it reports a
            // duration.
            if (_dialogsOptions.PropertyHandlerChoose != null
                && (_dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Upgrade) || _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Repair)))
            {
                int daysRenovation;
                // Upgrade time is used only for a location property being upgraded. Every other
                // case, including an upgrade of a non-location property, shows the repair time.
                if (_dialogsOptions.PropertyHandlerChoose.MainProperty is PropertyLocation propertyLocation
                    && _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Upgrade))
                {
                    daysRenovation = propertyLocation.GetUpgradeTime();
                }
                else
                {
                    daysRenovation = _dialogsOptions.PropertyHandlerChoose.MainProperty.GetRepairTime();
                }

                MBTextManager.SetTextVariable("HERO_SOCIAL_CLASS", TextHelper.GetHeroVariationBySocialClass(true));
                // The duration reads as the number followed by the lower-cased day word for that
                // value, for example 5 followed by the word that `GetTextDayByValue(5)` returns.
                MBTextManager.SetTextVariable("RENOVATION_TIME", $"{daysRenovation} {TextHelper.GetTextDayByValue(daysRenovation).ToString().ToLower()}");

                return true;
            }

            return false;
        }

        private string GetPropertyStateAction()
        {
            // BuyWithRelation shares the buy verb. The verbs are lower-cased to sit mid-sentence,
            // while the rename phrase is used as stored. Unmapped options give an empty string.
            return _dialogsOptions.Option switch
            {
                PropertyDialogsOption.EnumOption.Buy or PropertyDialogsOption.EnumOption.BuyWithRelation => GameTexts.FindText("w_buy").ToString().ToLower(),
                PropertyDialogsOption.EnumOption.Upgrade => GameTexts.FindText("w_upgrade").ToString().ToLower(),
                PropertyDialogsOption.EnumOption.Sell => GameTexts.FindText("w_sell").ToString().ToLower(),
                PropertyDialogsOption.EnumOption.ChangeName => GameTexts.FindText("v_state_action_change_name").ToString(),
                _ => TextObject.Empty.ToString(),
            };
        }

        private bool GetStateActionText()
        {
            MBTextManager.SetTextVariable("STATE_ACTION", GetPropertyStateAction());

            return true;
        }

        private bool CanPlayerRecoverHousing()
        {
            // Hidden unless the conversation hero exists and is the tenant of some house according
            // to `HousingBehavior`.
            if (_dialogsOptions.HeroTalkingWith is null || HousingBehavior.Instance.GetPropertyHouseByTenant(_dialogsOptions.HeroTalkingWith) is null)
                return false;

            // Uses the first Recover explanation, whether or not it is valid, only to name the
            // settlement on this line's text. The consequence later looks again among the valid
            // explanations only.
            List<PropertyDialogsExplanation> chooseRecoverDialogs = _dialogsOptions.GetDialogsExplanations(PropertyDialogsOption.EnumOption.Recover);
            if (chooseRecoverDialogs.Count > 0)
            {
                TextObject dialogLine = ConversationSentence.SelectedRepeatLine;
                dialogLine.SetTextVariable("SETTLEMENT", chooseRecoverDialogs[0].PropertyHandler.MainProperty.GetSettlementName());
                return true;
            }

            return false;
        }

        private bool CanHeroLeaveHousing()
        {
            // Hidden unless the hero occupies some house. The valid RemoveOccupant explanations
            // then decide, and the first one names the house and settlement.
            if (_dialogsOptions.HeroTalkingWith is null || HousingBehavior.Instance.GetPropertyHouseByOccupant(_dialogsOptions.HeroTalkingWith) is null)
                return false;

            List<PropertyDialogsExplanation> dialogsExplanations = _dialogsOptions.GetAllDialogsExplanationsValid(PropertyDialogsOption.EnumOption.RemoveOccupant);
            if (dialogsExplanations.Count > 0)
            {
                Property property = dialogsExplanations[0].PropertyHandler.MainProperty;
                TextObject dialogLine = ConversationSentence.SelectedRepeatLine;
                dialogLine.SetTextVariable("SETTLEMENT", property.GetSettlementName());
                dialogLine.SetTextVariable("HOUSE", property.Name);

                return true;
            }

            return false;
        }

        private string GetSettlementNameLine(TextObject settlementName, bool toLowerCase)
        {
            // The result is the localised "at" word followed by the settlement name. Lower-casing
            // is used when the phrase sits inside the buy line for lords.
            string at = toLowerCase ? GameTexts.FindText("w_at").ToString().ToLower() : GameTexts.FindText("w_at").ToString();
            return $"{at} {settlementName}";
        }

        /// <summary>
        /// Shared by the upgrade and repair price lines. It requires a chosen settlement and a
        /// location property, and shows the repair time for a repair and the upgrade time otherwise.
        /// </summary>
        private bool CalculateUpgradeOnCondition()
        {
            // The cost passes the conversation hero to `GetPriceByOption`, so the price shown can
            // depend on who the player is talking to. Any non-location property makes this return
            // false.
            if (_dialogsOptions.SettlementHousingChoose != null
                && _dialogsOptions.PropertyHandlerChoose != null
                && _dialogsOptions.PropertyHandlerChoose.MainProperty is PropertyLocation propertyLocation)
            {
                int renovationTime = _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Repair) ? propertyLocation.GetRepairTime() : propertyLocation.GetUpgradeTime();

                MBTextManager.SetTextVariable("COST", _dialogsOptions.PropertyHandlerChoose.GetPriceByOption(_dialogsOptions.Option, _dialogsOptions.HeroTalkingWith));
                MBTextManager.SetTextVariable("RENOVATION_TIME", $"{renovationTime} {TextHelper.GetTextDayByValue(renovationTime).ToString().ToLower()}");

                return true;
            }

            return false;
        }

        private bool CalculateRentedOnCondition()
        {
            // Only houses can be rented out through this line. The occupants warning is added when
            // the house is already rented or has at least one occupant.
            if (_dialogsOptions.PropertyHandlerChoose != null && _dialogsOptions.PropertyHandlerChoose.MainProperty is PropertyHouse propertyHouse)
            {
                MBTextManager.SetTextVariable("COST", _dialogsOptions.PropertyHandlerChoose.GetTenantIncome(_dialogsOptions.HeroTalkingWith));
                MBTextManager.SetTextVariable("MESSAGE_OCCUPANTS", propertyHouse.IsRented || propertyHouse.Occupants.Count > 0
                    ? new TextObject("{=v5T0JBuZ} (All occupants will have to move)")
                    : TextObject.Empty);

                return true;
            }

            return false;
        }

        private void OpenTavernNameInquiry()
        {
            // The null-conditional operator covers the case where there is no current settlement
            // housing. The inquiry then does not open, and the stored handler is left unchanged.
            PropertyHandler propertyHandler = HousingBehavior.Instance.CurrentSettlementHousing
                ?.GetPropertyHandlerByLocationId("tavern");

            if (propertyHandler != null)
            {
                _dialogsOptions.PropertyHandlerChoose = propertyHandler;
                OpenPropertyNameInquiry(propertyHandler);
            }
        }

        private void OpenPropertyNameInquiry(PropertyHandler propertyHandler)
        {
            TextObject textObject = new TextObject("{=Q0SJrFOO}Enter a {PROPERTY_TYPE} Name");
            // The prompt names the property type in lower case, inserted into "Enter a … Name".
            textObject.SetTextVariable("PROPERTY_TYPE", propertyHandler.MainProperty.GetTypeName().ToString().ToLower());

            // Both buttons are shown, `OnPropertyNameDone` receives the text, cancelling calls
            // nothing, and `TextHelper.IsInputNameValid` validates the input before Done can be
            // used.
            InformationManager.ShowTextInquiry(
                new TextInquiryData(
                    textObject.ToString(),
                    string.Empty,
                true,
                true,
                GameTexts.FindText("str_done").ToString(),
                GameTexts.FindText("str_cancel").ToString(),
                new Action<string>(OnPropertyNameDone),
                null, false,
                TextHelper.IsInputNameValid,
                string.Empty,
                string.Empty),
            false);
        }

        private void OnPropertyNameDone(string name)
        {
            // The name is handed to the options object first, so that
            // `OnPropertyChangeStateOnConsequence` runs with the name already edited instead of
            // reopening the inquiry.
            _dialogsOptions.UpdatePropertyName(name);

            // For Buy and BuyWithRelation, this second call applies the purchase. For ChangeName,
            // the conversation is resumed, so the ChangeName closing reply on
            // `tavern_keeper_dialog_end` can play.
            if (_dialogsOptions.Option != PropertyDialogsOption.EnumOption.ChangeName)
            {
                OnPropertyChangeStateOnConsequence();
            }
            else
            {
                Campaign.Current.ConversationManager.ContinueConversation();
            }
        }

        private void CompanionChangePropertyOnConsequence(PropertyHouse propertyToChange = null)
        {
            // Add, remove and change share one path. The hero's current house, from the first
            // valid RemoveOccupant explanation, is passed to `AddOrRemoveOccupant`, and then the
            // newly chosen house gets the same call. A plain removal passes no new house, so only
            // the first call happens.
            if (_dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.AddOccupant)
                || _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.RemoveOccupant)
                || _dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.ChangeOccupantHousing))
            {
                List<PropertyDialogsExplanation> dialogsExplanations = _dialogsOptions.GetAllDialogsExplanationsValid(PropertyDialogsOption.EnumOption.RemoveOccupant);

                if (dialogsExplanations.Count > 0
                    && dialogsExplanations[0].PropertyHandler.MainProperty is PropertyHouse propertyHouse
                    && _dialogsOptions.HeroTalkingWith != null)
                {
                    propertyHouse.AddOrRemoveOccupant(_dialogsOptions.HeroTalkingWith);
                }

                if (propertyToChange != null && _dialogsOptions.HeroTalkingWith != null)
                {
                    propertyToChange.AddOrRemoveOccupant(_dialogsOptions.HeroTalkingWith);
                }

                // All properties are re-synchronised after the occupant changes, passing false.
                HousingBehavior.Instance.SyncAllProperties(false);
            }
            else if (_dialogsOptions.IsOptionChoose(PropertyDialogsOption.EnumOption.Recover))
            {
                // Recover takes the first valid recover explanation, stores its handler and
                // applies the Recover option through the general consequence. With no valid
                // explanation, nothing happens.
                List<PropertyDialogsExplanation> dialogsExplanations = _dialogsOptions.GetAllDialogsExplanationsValid(PropertyDialogsOption.EnumOption.Recover);

                if (dialogsExplanations.Count > 0)
                {
                    _dialogsOptions.PropertyHandlerChoose = dialogsExplanations[0].PropertyHandler;
                    OnPropertyChangeStateOnConsequence();
                }
            }
        }

        private bool CanChangePropertyStateClickableCondition(PropertyHandler propertyHandler, out TextObject explanation)
        {
            // The handler produces the reason this property cannot take the stored option for this
            // hero and status. An empty reason means the line is clickable.
            explanation = propertyHandler.GetChangeStateTextExplanation(_dialogsOptions.Option, _dialogsOptions.HeroTalkingWith, _dialogsOptions.HeroStatus);
            return explanation == TextObject.Empty;
        }

        private bool CanChangePropertyChooseStateClickableCondition(out TextObject explanation)
        {
            // Without a chosen handler the line is disabled, and the explanation stays empty, so
            // no reason is shown.
            if (_dialogsOptions.PropertyHandlerChoose is null)
            {
                explanation = TextObject.Empty;
                return false;
            }

            explanation = _dialogsOptions.PropertyHandlerChoose.GetChangeStateTextExplanation(_dialogsOptions.Option, _dialogsOptions.HeroTalkingWith, _dialogsOptions.HeroStatus);
            return explanation == TextObject.Empty;
        }

        private bool CanChangePropertyStateOnCondition(
            PropertyDialogsOption.EnumOption option, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
        {
            // Three checks must pass for a generated property line to appear. The line's option
            // must equal the stored option. A settlement must be chosen. The chosen settlement
            // must match this line's settlement by `StringId`, not by reference.
            if (option == _dialogsOptions.Option
                && _dialogsOptions.SettlementHousingChoose != null
                && _dialogsOptions.SettlementHousingChoose.Settlement.StringId == settlementHousing.Settlement.StringId)
            {
                // The handler must also appear among the displayable explanations for the option,
                // so a property without one is hidden rather than greyed out.
                List<PropertyDialogsExplanation> dialogsExplanations = _dialogsOptions.GetDialogsExplanations(option).FindAll(d => d.IsLineDisplay && d.PropertyHandler == propertyHandler);
                if (dialogsExplanations.Count == 0) return false;

                Property property = propertyHandler.MainProperty;
                TextObject dialogLine = ConversationSentence.SelectedRepeatLine;
                // Each value starts with a space so the placeholders in the line text concatenate
                // cleanly. For example, "{PROPERTY_NAME}{FOR}{PRICE}{GOLD_ICON}." with a property
                // called Mill and a price of 500 reads "Mill for 500", followed by the gold icon
                // and a full stop.
                dialogLine.SetTextVariable("PROPERTY_NAME", " " + property.Name);
                dialogLine.SetTextVariable("FOR", " " + GameTexts.FindText("w_for").ToString().ToLower());
                // This generic price is overwritten below for Sell, Upgrade, Rented and Repair,
                // which each use their own price method.
                dialogLine.SetTextVariable("PRICE", $" {propertyHandler.GetPriceByOption(option, _dialogsOptions.HeroTalkingWith)}");

                PropertyLocation propertyLocation = property as PropertyLocation;
                PropertyHouse propertyHouse = property as PropertyHouse;

                switch (option)
                {
                    case PropertyDialogsOption.EnumOption.Buy:
                    case PropertyDialogsOption.EnumOption.BuyWithRelation:
                        // Non-location properties get an empty size. The areas sentence is added
                        // only when the property has related area names.
                        dialogLine.SetTextVariable("SIZE", propertyLocation == null ? "" : $" {propertyLocation.GetSizeText().ToString().ToLower()}");
                        string areaNames = property.GetAreasNameRelated();
                        TextObject areaTextObject = GameTexts.FindText("n_property_give_price_areas");
                        areaTextObject.SetTextVariable("AREA_NAMES", areaNames);
                        dialogLine.SetTextVariable("AREAS", areaNames != string.Empty ? $" {areaTextObject}" : "");
                        dialogLine.SetTextVariable("PROPERTY_TYPE", $" {property.GetTypeName()}");
                        // Only lords show the settlement name, in lower case, because a lord's buy
                        // list can span settlements chosen earlier.
                        dialogLine.SetTextVariable("SETTLEMENT_NAME", _dialogsOptions.IsLord ? $" {GetSettlementNameLine(property.GetSettlementName(), true)}" : "");
                        break;
                    case PropertyDialogsOption.EnumOption.Sell:
                        dialogLine.SetTextVariable("PRICE", $" {propertyHandler.GetSalePrice(_dialogsOptions.HeroTalkingWith)}");
                        dialogLine.SetTextVariable("MESSAGE_OCCUPANTS", property.IsRented || (propertyHouse != null && propertyHouse.Occupants.Count > 0)
                            ? new TextObject("{=v5T0JBuZ} (All occupants will have to move)")
                            : TextObject.Empty);
                        break;
                    case PropertyDialogsOption.EnumOption.Upgrade:
                        // A non-location property shows a price of " 0" for an upgrade instead of
                        // calling `GetUpgradePrice`.
                        dialogLine.SetTextVariable("PRICE", propertyLocation == null ? " 0" : $" {propertyHandler.GetUpgradePrice()}");
                        break;
                    case PropertyDialogsOption.EnumOption.Rented:
                        dialogLine.SetTextVariable("PRICE", $" {propertyHandler.GetIncomePrice()}");
                        break;
                    case PropertyDialogsOption.EnumOption.Repair:
                        dialogLine.SetTextVariable("PRICE", $" {propertyHandler.GetRepairPrice()}");
                        break;
                    case PropertyDialogsOption.EnumOption.AddOccupant:
                    case PropertyDialogsOption.EnumOption.ChangeOccupantHousing:
                    case PropertyDialogsOption.EnumOption.ChangeName:
                    case PropertyDialogsOption.EnumOption.EscortToPosition:
                        break;
                    // Any other option, such as Recover, RemoveOccupant or None, hides the line
                    // even though the shared variables were already set.
                    default:
                        return false;
                }

                return true;
            }

            return false;
        }

        private void OnPropertyChangeStateOnConsequence()
        {
            if (_dialogsOptions.PropertyHandlerChoose != null)
            {
                // Buying and renaming first need a name. The inquiry opens until the options
                // object reports the name as edited, and `OnPropertyNameDone` then calls back into
                // this method. For ChangeName, `OnPropertyNameDone` resumes the conversation
                // instead.
                if ((_dialogsOptions.Option == PropertyDialogsOption.EnumOption.Buy
                     || _dialogsOptions.Option == PropertyDialogsOption.EnumOption.BuyWithRelation
                     || _dialogsOptions.Option == PropertyDialogsOption.EnumOption.ChangeName)
                    && !_dialogsOptions.IsPropertyNameEdited)
                {
                    OpenPropertyNameInquiry(_dialogsOptions.PropertyHandlerChoose);
                }
                else _dialogsOptions.PropertyHandlerChoose.HandleChangeState(_dialogsOptions.Option, _dialogsOptions.IsTavernKeeper ? null : _dialogsOptions.HeroTalkingWith);
            }
        }

        private void EscortPlayerToProperty()
        {
            if(_dialogsOptions.PropertyHandlerChoose != null)
            {
                // The conversation agent is cast to `Agent`. An escort behaviour is added to its
                // interrupting behaviour group before the target position is known.
                Agent convAgent = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
                EscortAgentBehavior escortAgentBehavior = convAgent.GetComponent<SandBox.CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<InterruptingBehaviorGroup>().AddBehavior<EscortAgentBehavior>();
                Vec3 posForEscort = _dialogsOptions.PropertyHandlerChoose.MainProperty.GetPositionForEscort();

                // The behaviour is initialised only when the property reports a valid escort
                // position. Otherwise the added behaviour is left without a target.
                if(posForEscort != Vec3.Invalid)
                    escortAgentBehavior.Initialize(Agent.Main, posForEscort, (Agent agent, ref Agent escortedAgent, ref Agent targetAgent, ref UsableMachine targetMachine, ref Vec3? targetPosition) =>
                    {
                        // The callback restarts a conversation with the escorting agent only when
                        // no conversation agents are active. It always returns false.
                        if(ConversationMission.ConversationAgents == null || !ConversationMission.ConversationAgents.Any())
                        {
                            MissionConversationLogic.Current.StartConversation(convAgent, false, false);
                        }
                        return false;
                    });
            }
        }

        private bool GetDialogThanksEnd()
        {
            // Uses the name of the character from the current one-to-one conversation, not of the
            // stored hero.
            MBTextManager.SetTextVariable("HERO_NAME", CharacterObject.OneToOneConversationCharacter.Name);

            return true;
        }

        private void ResetDialogExplanations(bool keepOption)
        {
            // Rebuilds the options object with the same tavern flag. With `keepOption` true the
            // stored option survives, while the chosen settlement, handler and name edit are
            // dropped.
            InitDialogsOptions(_dialogsOptions.IsTalkingTavern, keepOption ? _dialogsOptions.Option : PropertyDialogsOption.EnumOption.None);
        }
    }
}
