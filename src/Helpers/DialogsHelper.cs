/*
 * Sorts the character in the current one-to-one conversation into a
 * PropertyDialogsOption.EnumHeroStatus value, and holds string tokens for dialog states. Heroes
 * are sorted by their hero flags, and characters without a hero object are sorted by their string
 * id.
 */
using LifeInCalradia_Housing.Dialogs;
using TaleWorlds.CampaignSystem;

namespace LifeInCalradia_Housing.Helpers
{
    public class DialogsHelper
    {
        public const string TAVERN_KEEPRER_START_PLAYER_LINE_TOKEN = "tavernkeeper_talk";

        public const string HEROES_START_PLAYER_LINE_TOKEN = "hero_main_options";

        public const string LORD_START_TOKEN = "lord_start";

        public const string LORD_START_CONVERSATION_TOKEN = "lord_start_companion_conversation";

        public const string START_TOKEN = "start";

        public const string TRADER_START_CONVERSATION_TOKEN = "weaponsmith_talk_player";

        public const string CLOSE_WINDOW_TOKEN = "close_window";

        /// <summary>
        /// Matched with Contains rather than as a whole id, so any string id holding this text
        /// counts.
        /// </summary>
        public const string TAVERN_KEEPER_STRING_ID = "tavernkeeper_";

        /// <summary>
        /// The checks run in a fixed order, so a hero that is both notable and lord yields NOTABLE.
        /// NONE comes back when there is no conversation character, when a hero matches none of the
        /// three flags, or when a non-hero fails both id tests.
        /// </summary>
        public static PropertyDialogsOption.EnumHeroStatus GetCurrentHeroStatus()
        {
            if (CharacterObject.OneToOneConversationCharacter is not null)
            {
                Hero? heroObject = CharacterObject.OneToOneConversationCharacter.HeroObject;
                if (heroObject is not null)
                {
                    if (heroObject.IsNotable)
                        return PropertyDialogsOption.EnumHeroStatus.NOTABLE;
                    if (heroObject.IsLord)
                        return PropertyDialogsOption.EnumHeroStatus.LORD;
                    if (heroObject.IsWanderer)
                        return PropertyDialogsOption.EnumHeroStatus.COMPANION;
                }
                else
                {
                    // The employee test comes first, so an id that passes it returns VILLAGER even
                    // if it also contains the tavern keeper prefix.
                    if (GlobalHelper.IsValidEmployee(CharacterObject.OneToOneConversationCharacter.StringId))
                    {
                        return PropertyDialogsOption.EnumHeroStatus.VILLAGER;
                    }
                    else if (CharacterObject.OneToOneConversationCharacter.StringId.Contains(TAVERN_KEEPER_STRING_ID))
                    {
                        return PropertyDialogsOption.EnumHeroStatus.TAVERN_KEEPER;
                    }
                }
            }
            return PropertyDialogsOption.EnumHeroStatus.NONE;
        }
    }
}
