// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: InformationManager keeping the shown messages, pending inquiries and tooltip.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library;

public partial class InformationManager
{
    public static List<InformationMessage> DisplayedMessages { get; } = new List<InformationMessage>();
    public static InquiryData PendingInquiry { get; set; }
    public static TextInquiryData PendingTextInquiry { get; set; }
    public static Type TooltipType { get; set; }
    public static object[] TooltipArgs { get; set; }

    /// <summary>
    /// Only records the message in DisplayedMessages, where the game shows it on screen.
    /// </summary>
    public static void DisplayMessage(InformationMessage message)
    {
        if (message != null)
            DisplayedMessages.Add(message);
    }

    /// <summary>
    /// Keeps only the latest inquiry, overwriting any pending one, and ignores pauseGameActiveState
    /// and prioritize; unlike the game, nothing is shown as a popup or queued.
    /// </summary>
    public static void ShowInquiry(InquiryData data, bool pauseGameActiveState = false, bool prioritize = false) => PendingInquiry = data;

    public static void ShowTextInquiry(TextInquiryData textData, bool pauseGameActiveState = false, bool prioritize = false) => PendingTextInquiry = textData;

    public static void ShowTooltip(Type type, params object[] args)
    {
        TooltipType = type;
        TooltipArgs = args;
    }

    public static void HideTooltip()
    {
        TooltipType = null;
        TooltipArgs = null;
    }
}

public partial class InformationMessage
{
    public InformationMessage(string information) => Information = information;

    public string Information { get; set; }

    public override string ToString() => Information;
}

public partial class InquiryData
{
    public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "")
    {
        TitleText = titleText;
        Text = text;
        IsAffirmativeOptionShown = isAffirmativeOptionShown;
        IsNegativeOptionShown = isNegativeOptionShown;
        AffirmativeText = affirmativeText;
        NegativeText = negativeText;
        AffirmativeAction = affirmativeAction;
        NegativeAction = negativeAction;
        SoundEventPath = soundEventPath;
    }

    public string TitleText { get; set; }
    public string Text { get; set; }
    public bool IsAffirmativeOptionShown { get; set; }
    public bool IsNegativeOptionShown { get; set; }
    public string AffirmativeText { get; set; }
    public string NegativeText { get; set; }
    public Action AffirmativeAction { get; set; }
    public Action NegativeAction { get; set; }
    public string SoundEventPath { get; set; }
}

public partial class TextInquiryData
{
    public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action<string> affirmativeAction, Action negativeAction, bool shouldInputBeObfuscated = false, Func<string, Tuple<bool, string>> textCondition = null, string soundEventPath = "", string defaultInputText = "")
    {
        TitleText = titleText;
        Text = text;
        IsAffirmativeOptionShown = isAffirmativeOptionShown;
        IsNegativeOptionShown = isNegativeOptionShown;
        AffirmativeText = affirmativeText;
        NegativeText = negativeText;
        AffirmativeAction = affirmativeAction;
        NegativeAction = negativeAction;
        IsInputObfuscated = shouldInputBeObfuscated;
        TextCondition = textCondition;
        SoundEventPath = soundEventPath;
        DefaultInputText = defaultInputText;
    }

    public string TitleText { get; set; }
    public string Text { get; set; }
    public bool IsAffirmativeOptionShown { get; set; }
    public bool IsNegativeOptionShown { get; set; }
    public string AffirmativeText { get; set; }
    public string NegativeText { get; set; }
    public Action<string> AffirmativeAction { get; set; }
    public Action NegativeAction { get; set; }
    public bool IsInputObfuscated { get; set; }
    public Func<string, Tuple<bool, string>> TextCondition { get; set; }
    public string SoundEventPath { get; set; }
    public string DefaultInputText { get; set; }
}
