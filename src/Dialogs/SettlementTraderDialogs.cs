/*
 * Adds trading conversations with settlement merchants and tavern workers, each ending in a barter
 * screen stocked from the current settlement's housing data. Choosing a player line stores which
 * goods were asked for in a field, and the NPC then answers through the shared "merchant_response"
 * and "player_trader_talk_close" states. The closing line's consequence reads that stored choice
 * and opens the matching roster. The choice is kept only on this instance, so it holds only the
 * last line picked.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Dialogs
{
    public class SettlementTraderDialogs
    {
        /// <summary>
        /// Input tokens where the player options are attached, so they appear beside the game's
        /// existing start lines for these NPCs.
        /// </summary>
        private const string TRADER_DIALOG_START_PLAYER_LINE_TOKEN = "weaponsmith_talk_player";
        private const string SHOP_WORKER_START_PLAYER_LINE_TOKEN = "shopworker_npc_player";
        /// <summary>
        /// Set by a player line's consequence and read later by OnTradeConsequence; until a line is
        /// picked it holds the default None.
        /// </summary>
        private Trade _tradeChoose;

        public SettlementTraderDialogs(CampaignGameStarter campaignGameStarter)
        {
            AddTraderDialogs(campaignGameStarter);
        }

        /// <summary>
        /// Tokens chain each player line into "merchant_response", then "player_trader_talk_close",
        /// then "close_window", so every trade option shares the same two NPC replies.
        /// </summary>
        private void AddTraderDialogs(CampaignGameStarter campaignGameStarter)
        {
            // DIALOG START
            //PLAYER LINES GOES HERE

            //Trader Food:
            campaignGameStarter.AddPlayerLine(
            "player_talk_trader_food",
            TRADER_DIALOG_START_PLAYER_LINE_TOKEN,
            "merchant_response",
            GameTexts.FindText("p_buy_food_start").ToString(),
            CanTalkTradeFood,
            () => SetTradeChoose(Trade.Food));
            //Trader Farming:
            campaignGameStarter.AddPlayerLine(
            "player_talk_trader_farming",
            TRADER_DIALOG_START_PLAYER_LINE_TOKEN,
            "merchant_response",
            GameTexts.FindText("p_buy_farming_start").ToString(),
            CanTalkTradeFood,
            () => SetTradeChoose(Trade.Farming));
            // Furniture hangs off the shop worker token and is gated by a TavernWench check, while
            // food and farming both use the merchant check.
            campaignGameStarter.AddPlayerLine(
                "player_talk_trader_furniture",
                SHOP_WORKER_START_PLAYER_LINE_TOKEN,
                "merchant_response",
                GameTexts.FindText("p_buy_furniture_start").ToString(),
                CanTalkTradeFurniture,
                () => SetTradeChoose(Trade.Furniture)
                );

            //END PLAYER LINES

            //NPC LINES

            campaignGameStarter.AddDialogLine(
                "trader_talk_merchant_response",
                "merchant_response",
                "player_trader_talk_close",
                GameTexts.FindText("t_buy_answer").ToString(),
                null,
                null
                );

            campaignGameStarter.AddDialogLine(
                "trader_talk_end",
                "player_trader_talk_close",
                "close_window",
                "{=Yh0danUf}Thank you and good day {HERO_SOCIAL_CLASS}.",
                GetHeroSocialClass,
                OnTradeConsequence
                );

            //END NPC LINE

            //END OF DIALOG
        }



        /// <summary>
        /// Both conditions read the current one-to-one conversation character, so they are only
        /// meaningful while such a conversation is running.
        /// </summary>
        private bool CanTalkTradeFood() => CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Merchant;
        private bool CanTalkTradeFurniture() => CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.TavernWench;

        private void SetTradeChoose(Trade trade) => _tradeChoose = trade;

        private bool GetHeroSocialClass()
        {
            // The line must set HERO_SOCIAL_CLASS before its text is shown, so this condition
            // always returns true and acts only as that setup step.
            MBTextManager.SetTextVariable("HERO_SOCIAL_CLASS", TextHelper.GetHeroVariationBySocialClass(true));
            return true;
        }

        private void OnTradeConsequence()
        {
            // With no current settlement housing, the conversation ends without opening any
            // screen.
            var currentSettlementHousing = HousingBehavior.Instance.CurrentSettlementHousing;
            if (currentSettlementHousing != null)
            {
                // If the choice is still None, no case matches and the trade screen opens on this
                // empty roster.
                ItemRoster rosterObject = new ItemRoster();
                switch (_tradeChoose)
                {
                    case Trade.Food:
                        rosterObject = currentSettlementHousing.TraderFoodRoster;
                        break;
                    case Trade.Farming:
                        rosterObject = currentSettlementHousing.TraderFarmingRoster;
                        break;
                    case Trade.Furniture:
                        rosterObject = currentSettlementHousing.TraderFurnitureRoster;
                        break;
                }
                // The town or village is cast to SettlementComponent so both branches of the
                // conditional share one type for the call.
                InventoryManager.OpenScreenAsTrade(rosterObject, currentSettlementHousing.Settlement.IsTown ? (SettlementComponent)currentSettlementHousing.Settlement.Town : currentSettlementHousing.Settlement.Village);
            }
        }

        private enum Trade
        {
            None,
            Food,
            Farming,
            Furniture
        }
    }
}
