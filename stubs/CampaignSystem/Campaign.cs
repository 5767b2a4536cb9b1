// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the campaign, its game starter (behaviours, dialog lines, menu options), the save data store and the encyclopedia bookmarks.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encyclopedia;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem;

public partial class Campaign
{
    public Campaign()
    {
        EncyclopediaManager = new EncyclopediaManager { ViewDataTracker = new ViewDataTracker() };
    }

    public static Campaign Current { get; set; }

    // Host side: the behaviours of the running campaign (a host adds those a CampaignGameStarter kept).
    public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

    public GameMenuManager GameMenuManager { get; set; } = new GameMenuManager();
    public ConversationManager ConversationManager { get; set; } = new ConversationManager();
    public MenuContext CurrentMenuContext { get; set; }
    public EncyclopediaManager EncyclopediaManager { get; set; }

    public T GetCampaignBehavior<T>() => CampaignBehaviors.OfType<T>().FirstOrDefault();
}

public partial class CampaignGameStarter
{
    public sealed class ConversationLine
    {
        public bool IsPlayerLine { get; internal set; }
        public string Id { get; internal set; }
        public string InputToken { get; internal set; }
        public string OutputToken { get; internal set; }
        public string Text { get; internal set; }
        public ConversationSentence.OnConditionDelegate Condition { get; internal set; }
        public ConversationSentence.OnConsequenceDelegate Consequence { get; internal set; }
        public int Priority { get; internal set; }
        public ConversationSentence.OnClickableConditionDelegate ClickableCondition { get; internal set; }
    }

    public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();
    public List<ConversationLine> ConversationLines { get; } = new List<ConversationLine>();
    public List<GameMenuOption> GameMenuOptions { get; } = new List<GameMenuOption>();

    public void AddBehavior(CampaignBehaviorBase campaignBehavior)
    {
        if (campaignBehavior != null)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }
    }

    /// <summary>
    /// This stub only records the line in ConversationLines and returns nothing, while the game's
    /// AddPlayerLine also adds the sentence to the campaign's conversations and returns the created
    /// ConversationSentence; AddDialogLine below differs in the same way.
    /// </summary>
    public void AddPlayerLine(string id, string inputToken, string outputToken, string text,
        ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate,
        int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null) =>
        AddLine(true, id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate);

    public void AddDialogLine(string id, string inputToken, string outputToken, string text,
        ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate,
        int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null) =>
        AddLine(false, id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate);

    /// <summary>
    /// This stub only appends the option to GameMenuOptions, while the game adds it to the game
    /// menu whose id is menuId.
    /// </summary>
    public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition,
        GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false) =>
        GameMenuOptions.Add(new GameMenuOption(menuId, optionId, optionText, condition, consequence, isLeave, index, isRepeatable));

    private void AddLine(bool isPlayerLine, string id, string inputToken, string outputToken, string text,
        ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence, int priority,
        ConversationSentence.OnClickableConditionDelegate clickableCondition) =>
        ConversationLines.Add(new ConversationLine
        {
            IsPlayerLine = isPlayerLine,
            Id = id,
            InputToken = inputToken,
            OutputToken = outputToken,
            Text = text,
            Condition = condition,
            Consequence = consequence,
            Priority = priority,
            ClickableCondition = clickableCondition,
        });
}

public partial interface IDataStore
{
    bool SyncData<T>(string key, ref T data);
}

public partial interface IViewDataTracker
{
    bool IsEncyclopediaBookmarked(Settlement settlement);
    void AddEncyclopediaBookmarkToItem(Settlement settlement);
    void RemoveEncyclopediaBookmarkFromItem(Settlement settlement);
}

// Host side: the bookmarks of the encyclopedia, kept as a set of bookmarked objects.
public class ViewDataTracker : IViewDataTracker
{
    public HashSet<object> Bookmarks { get; } = new HashSet<object>();

    public bool IsEncyclopediaBookmarked(Settlement settlement) => settlement != null && Bookmarks.Contains(settlement);

    public void AddEncyclopediaBookmarkToItem(Settlement settlement) => Bookmarks.Add(settlement);

    public void RemoveEncyclopediaBookmarkFromItem(Settlement settlement) => Bookmarks.Remove(settlement);
}
