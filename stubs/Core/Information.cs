// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: quick information, multi-selection inquiries kept pending, inquiry elements and image identifiers.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.Core;

public static partial class MBInformationManager
{
    public static List<TextObject> QuickInformations { get; } = new List<TextObject>();

    public static MultiSelectionInquiryData PendingMultiSelectionInquiry { get; set; }

    /// <summary>
    /// Only the message is kept, added to the end of QuickInformations; the extra time, announcer
    /// and sound arguments are ignored. The game shows the message on screen instead.
    /// </summary>
    public static void AddQuickInformation(TextObject message, int extraTimeInMs = 0, BasicCharacterObject announcerCharacter = null, string soundEventPath = "") => QuickInformations.Add(message);

    /// <summary>
    /// The data is only stored, and a second call replaces the first. The pause and priority flags
    /// are ignored. No popup appears, so neither action runs unless code reads
    /// PendingMultiSelectionInquiry and calls it. The game opens the inquiry for the player.
    /// </summary>
    public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState = false, bool prioritize = false) => PendingMultiSelectionInquiry = data;
}

public partial class MultiSelectionInquiryData
{
    public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown, int maxSelectableOptionCount,
        string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction, Action<List<InquiryElement>> negativeAction, string soundEventPath = "")
    {
        TitleText = titleText;
        DescriptionText = descriptionText;
        InquiryElements = inquiryElements;
        IsExitShown = isExitShown;
        MaxSelectableOptionCount = maxSelectableOptionCount;
        AffirmativeText = affirmativeText;
        NegativeText = negativeText;
        AffirmativeAction = affirmativeAction;
        NegativeAction = negativeAction;
        SoundEventPath = soundEventPath;
    }

    public string TitleText { get; }
    public string DescriptionText { get; }
    public List<InquiryElement> InquiryElements { get; }
    public bool IsExitShown { get; }
    public int MaxSelectableOptionCount { get; }
    public string AffirmativeText { get; }
    public string NegativeText { get; }
    public Action<List<InquiryElement>> AffirmativeAction { get; }
    public Action<List<InquiryElement>> NegativeAction { get; }
    public string SoundEventPath { get; }
}

public partial class InquiryElement
{
    public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier)
        : this(identifier, title, imageIdentifier, true, string.Empty)
    {
    }

    public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier, bool isEnabled, string hint)
    {
        Identifier = identifier;
        Title = title;
        ImageIdentifier = imageIdentifier;
        IsEnabled = isEnabled;
        Hint = hint;
    }

    public object Identifier { get; }
    public string Title { get; }
    public ImageIdentifier ImageIdentifier { get; }
    public bool IsEnabled { get; }
    public string Hint { get; }
}

public partial class ImageIdentifier
{
    public ImageIdentifier(ItemObject itemObject)
    {
        ImageTypeCode = ImageIdentifierType.Item;
        Id = itemObject?.StringId ?? string.Empty;
    }

    public ImageIdentifier(CharacterCode characterCode)
    {
        ImageTypeCode = ImageIdentifierType.Character;
        Id = characterCode?.Code ?? string.Empty;
    }

    public ImageIdentifierType ImageTypeCode { get; }
    public string Id { get; }
}

public partial class ImageIdentifierVM : ViewModel
{
    public ImageIdentifierVM(ImageIdentifierType imageType)
    {
        ImageTypeCode = imageType;
        Id = string.Empty;
    }

    public ImageIdentifierVM(ItemObject itemObject, string bannerCode = "")
    {
        ImageTypeCode = ImageIdentifierType.Item;
        Id = itemObject?.StringId ?? string.Empty;
    }

    public ImageIdentifierType ImageTypeCode { get; }
    public string Id { get; }
}
