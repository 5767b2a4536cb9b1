/*
 * Gathers localized-text helpers for the housing features: shared captions, message display, and
 * builders that fill TextObject templates with variables. DisplayQuickInformation routes through
 * DisplayMessage, so a quick notice is also written to the message feed. The relation and
 * usable-object builders set every placeholder their templates contain before returning.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Helpers
{
  internal class TextHelper
  {
    /// <summary>
    /// Captions are looked up once, when the class is first used, and are then shared by every
    /// caller.
    /// </summary>
    public static TextObject HouseText = GameTexts.FindText("w_house");

    public static TextObject HousingText = GameTexts.FindText("w_housing");

    public static TextObject TavernText = GameTexts.FindText("w_tavern");

    public static TextObject FieldText = GameTexts.FindText("w_field");

    public static TextObject AnimalHusbandryText = GameTexts.FindText("w_animal_husbandry");

    public static TextObject MineText = GameTexts.FindText("w_mine");

    public static TextObject AreaText = GameTexts.FindText("w_area");

    public static TextObject FarmingAreaText = GameTexts.FindText("w_farming_area");

    public static TextObject FarmHouseText = GameTexts.FindText("w_farmhouse");

    public static TextObject Forest = GameTexts.FindText("w_forest");

    /// <summary>
    /// Default extra display time for quick-information notices, in milliseconds.
    /// </summary>
    public const int MESSAGE_TIME_MS = 5000;

    public static void DisplayMessage(string message, bool debug = false, bool isUser = false)
    {
      // Only an exactly empty string is skipped here; every other value goes on to the flag check
      // below.
      if (message == string.Empty)
        return;
      // Non-debug messages always show, user messages among them; debug messages show only when
      // either debug setting is on.
      if ((Settings.DebugDisplay || Settings.DisplayMissionDebug) & debug || !debug)
        InformationManager.DisplayMessage(new InformationMessage(message));
    }

    /// <summary>
    /// Shows the text as a quick-information popup, then logs the same string as a non-debug
    /// message, so it also appears in the message feed whatever the debug settings are.
    /// </summary>
    public static void DisplayQuickInformation(TextObject textObject, string soundEventPath = "", int extraTimeInMs = MESSAGE_TIME_MS)
    {
      MBInformationManager.AddQuickInformation(textObject, extraTimeInMs, null, soundEventPath);
      DisplayMessage(textObject.ToString());
    }

    /// <summary>
    /// Counts above 1 take the plural word, while 1, 0 and negative counts take the singular: 3
    /// gives w_days and 0 gives w_day.
    /// </summary>
    public static TextObject GetTextDayByValue(int value) => value > 1 ? GameTexts.FindText("w_days") : GameTexts.FindText("w_day");

    public static TextObject GetTextYesOrNo(bool value) => value ? GameTexts.FindText("w_yes") : GameTexts.FindText("w_no");

    /// <summary>
    /// Lowercases only the first character, and only for strings of two or more characters: "My
    /// lord" becomes "my lord", while a one-character or empty string comes back unchanged.
    /// </summary>
    public static string TransformFirstCharToLower(string line) => line.Length > 1 ? string.Concat(char.ToLower(line[0]), line.Substring(1)) : line;

    public static string GetHeroVariationBySocialClass(bool isLowerCase)
    {
      // The form of address is chosen from the main hero's gender alone.
      string line = Hero.MainHero.IsFemale ? GameTexts.FindText("w_my_lady").ToString() : GameTexts.FindText("w_my_lord").ToString();
      return isLowerCase ? TransformFirstCharToLower(line) : line;
    }

    public static TextObject GetTextGender(Hero hero) => hero.IsFemale ? GameTexts.FindText("w_she") : GameTexts.FindText("w_he");

    public static Tuple<bool, string> IsInputNameValid(string name)
    {
      // A name passes when it is 3 to 25 characters long, inclusive, and contains no '|'
      // character: "Al" fails on length, while "Aldric" passes.
      bool isValid = name.Length <= 25 && name.Length >= 3 && !name.Contains("|");
      // The error text is looked up only for an invalid name. Item1 carries the verdict and Item2
      // the message to show.
      TextObject message = TextObject.Empty;
      if (!isValid)
        message = GameTexts.FindText("pop_invalid_name_error");
      return new Tuple<bool, string>(isValid, message.ToString());
    }

    public static TextObject GetRelationText(
      int relationCount,
      string heroName,
      bool useFuture = false)
    {
      TextObject textObject;
      // A zero change uses a shorter template with no STATE or RELATION slots, so only the name
      // and tense get filled.
      if (relationCount == 0)
      {
        textObject = new TextObject("{=2iwCxgpY}Your relation with {HERO_NAME} {IS_OR_WILL} unchanged.");
      }
      else
      {
        textObject = new TextObject("{=AMVMNdpJ}Your relation with {HERO_NAME} {IS_OR_WILL} {STATE} by {RELATION}{MAX_RELATION}{BONUS_PENALTY}");
        textObject.SetTextVariable("STATE", relationCount < 0 ? new TextObject("{=cDX6XQhy}decrease") : new TextObject("{=EimX5DdY}increase"));
        // The count is inserted without its sign, so a drop of 5 reads "decrease by 5".
        textObject.SetTextVariable("RELATION", Math.Abs(relationCount));
        // These two slots are set to empty strings so the template renders without them.
        textObject.SetTextVariable("MAX_RELATION", "");
        textObject.SetTextVariable("BONUS_PENALTY", "");
      }
      // Both branches share the name and tense slots, so these are set after the branch-specific
      // ones.
      textObject.SetTextVariable("HERO_NAME", heroName);
      textObject.SetTextVariable("IS_OR_WILL", useFuture ? new TextObject("{=WeqdaZ1h}will be") : new TextObject("{=60yb8Pe5}is"));
      return textObject;
    }

    public static TextObject GetUsableTextObject(
      string usableName,
      bool addKeyInteraction = true,
      bool addOpen = false)
    {
      // Each optional part carries its own trailing space, so leaving it out adds no gap. With
      // both flags on and the name "Chest", the result is the key link, a space, the open word, a
      // space, then "Chest".
      TextObject textObject = new TextObject("{=M7eX3PLS}{KEY}{OPEN}{USABLE_NAME}");
      // The key link comes from hotkey id 13 in the combat hotkey category.
      textObject.SetTextVariable("KEY", addKeyInteraction ? HyperlinkTexts.GetKeyHyperlinkText(TaleWorlds.InputSystem.HotKeyManager.GetHotKeyId("CombatHotKeyCategory", 13)) + " " : string.Empty);
      textObject.SetTextVariable("OPEN", addOpen ? string.Format("{0} ", GameTexts.FindText("w_open")) : string.Empty);
      textObject.SetTextVariable("USABLE_NAME", usableName);
      return textObject;
    }
  }
}
