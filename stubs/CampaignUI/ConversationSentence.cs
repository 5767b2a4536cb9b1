// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: ConversationSentence (dialog line delegates, the repeat line).
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Conversation;

public partial class ConversationSentence
{
    public delegate bool OnConditionDelegate();
    public delegate void OnConsequenceDelegate();
    public delegate bool OnClickableConditionDelegate(out TextObject explanation);

    public static TextObject SelectedRepeatLine { get; set; }
}
