// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: campaign view models (HeroVM, ClanLordItemVM, InputKeyItemVM).
using System;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public partial class HeroVM : ViewModel
    {
        public HeroVM(Hero hero, bool useCivilian = false)
        {
            Hero = hero;
            UseCivilian = useCivilian;
        }

        public Hero Hero { get; }
        public bool UseCivilian { get; }
    }

    public static partial class CampaignUIHelper
    {
        /// <summary>
        /// useCivilian is ignored here, so the code always comes from
        /// CharacterCode.CreateFrom(character). In the game this flag picks the civilian outfit.
        /// </summary>
        public static CharacterCode GetCharacterCode(CharacterObject character, bool useCivilian = false) =>
            character == null ? null : CharacterCode.CreateFrom(character);

        public static string GetTownProsperityTooltip(Town town) =>
            town == null ? string.Empty : $"{town.Settlement?.Name}\nProsperity: {(int)town.Prosperity}";

        public static string GetVillageProsperityTooltip(Village village) =>
            village == null ? string.Empty : $"{village.Settlement?.Name}\n{village.Bound?.Name} prosperity: {(int)(village.Bound?.Prosperity ?? 0f)}";
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement
{
    public partial class ClanLordItemVM : ViewModel
    {
        private readonly Action<ClanLordItemVM> _onCharacterSelect;

        public ClanLordItemVM(Hero hero, ITeleportationCampaignBehavior teleportationBehavior, Action<Hero> showHeroOnMap,
            Action<ClanLordItemVM> onCharacterSelect, Action onRecall, Action onTalkTo)
        {
            // Only the select callback is kept. The teleportation behavior and the show-on-map,
            // recall and talk-to callbacks are dropped, so those actions do nothing in this stub.
            // The game view model wires them to its commands.
            Hero = hero;
            _onCharacterSelect = onCharacterSelect;
            Name = HeroName(hero);
        }

        public Hero Hero { get; }
        public string Name { get; set; }

        public void OnCharacterSelect() => _onCharacterSelect?.Invoke(this);

        private static string HeroName(Hero hero) => hero?.Name?.ToString() ?? string.Empty;
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.Input
{
    public partial class InputKeyItemVM : ViewModel
    {
        private InputKeyItemVM(HotKey hotKey, string keyId, string keyName, bool isConsoleOnly)
        {
            HotKey = hotKey;
            KeyID = keyId;
            KeyName = keyName;
            IsConsoleOnly = isConsoleOnly;
        }

        public HotKey HotKey { get; }
        public string KeyID { get; set; }
        public string KeyName { get; set; }
        public bool IsConsoleOnly { get; }

        public static InputKeyItemVM CreateFromForcedID(string forcedID, TextObject forcedName, bool isConsoleOnly = false) =>
            new InputKeyItemVM(null, forcedID, forcedName?.ToString(), isConsoleOnly);

        public static InputKeyItemVM CreateFromHotKey(HotKey hotKey, bool isConsoleOnly) =>
            new InputKeyItemVM(hotKey, hotKey?.Id, hotKey?.Key.ToString(), isConsoleOnly);
    }
}
