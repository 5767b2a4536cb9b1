// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: map conversation, conversation character data, the conversation manager running the dialog lines.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Conversation;

public partial struct ConversationCharacterData
{
    public readonly CharacterObject Character;
    public readonly PartyBase Party;

    public ConversationCharacterData(CharacterObject character, PartyBase party = null, bool noHorse = false, bool noWeapon = false,
        bool spawnAfterFight = false, bool isCivilianEquipmentRequiredForLeader = false,
        bool isCivilianEquipmentRequiredForBodyGuard = false, bool noBodyguards = false)
    {
        Character = character;
        Party = party;
    }
}

public partial class CampaignMapConversation
{
    public static bool IsOpen { get; private set; }

    public static void OpenConversation(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData)
    {
        IsOpen = true;
        Campaign.Current?.ConversationManager.StartConversation(conversationPartnerData.Character);
    }

    public static void Close() => IsOpen = false;
}

// The game's conversation, run from the lines the game starter kept: a conversation starts at the hub of the partner's
// kind, says the first NPC line of a token whose condition holds, then shows the player lines whose condition holds
// (their text filled in, clickable or not with the reason); a chosen line's consequence runs and the NPC answers at its
// output token. "start" leads to the hub, "close_window" ends it. A consequence that opens an inquiry makes the
// conversation wait there until ContinueConversation.
public partial class ConversationManager
{
    public sealed class Option
    {
        public CampaignGameStarter.ConversationLine Line { get; internal set; }
        public string Id => Line.Id;
        public string Text { get; internal set; }
        public bool IsClickable { get; internal set; }
        public string Explanation { get; internal set; }
    }

    private readonly List<IAgent> _conversationAgents = new List<IAgent>();
    private string _npcHub, _playerHub;
    private CampaignGameStarter.ConversationLine _waitingLine;

    public IEnumerable<IAgent> ConversationAgents => _conversationAgents;
    public IAgent OneToOneConversationAgent => _conversationAgents.Count > 0 ? _conversationAgents[0] : null;
    public bool IsConversationInProgress { get; private set; }
    // Host side: the starter's lines (set when the campaign starts), the NPC line last said (null at the game's own
    // hub) and all it said in this conversation, the player options shown, and whether the conversation waits for
    // ContinueConversation.
    public List<CampaignGameStarter.ConversationLine> Lines { get; set; } = new List<CampaignGameStarter.ConversationLine>();
    public string CurrentNpcLine { get; private set; }
    public List<string> NpcLinesSaid { get; } = new List<string>();
    public List<Option> CurrentOptions { get; } = new List<Option>();
    public bool IsWaiting => _waitingLine != null;

    public void SetupConversation(params IAgent[] agents)
    {
        _conversationAgents.Clear();
        _conversationAgents.AddRange(agents);
        if (agents.Length > 0 && agents[0].Character is CharacterObject character)
            StartConversation(character);
    }

    public void StartConversation(Hero hero) => StartConversation(hero.CharacterObject);

    public void StartConversation(CharacterObject character)
    {
        CharacterObject.OneToOneConversationCharacter = character;
        IsConversationInProgress = true;
        NpcLinesSaid.Clear();
        _waitingLine = null;
        (_npcHub, _playerHub) = character.IsHero ? ("lord_start", "hero_main_options") : character.Occupation switch
        {
            Occupation.Tavernkeeper => (null, "tavernkeeper_talk"),
            Occupation.Merchant => (null, "weaponsmith_talk_player"),
            Occupation.TavernWench => (null, "shopworker_npc_player"),
            _ => ("town_or_village_talk", "town_or_village_player"),
        };
        NpcTurn("start");
    }

    public void EndConversation()
    {
        _conversationAgents.Clear();
        CurrentOptions.Clear();
        _waitingLine = null;
        IsConversationInProgress = false;
        CharacterObject.OneToOneConversationCharacter = null;
        CampaignMapConversation.Close();
    }

    public void ContinueConversation()
    {
        CampaignGameStarter.ConversationLine line = _waitingLine;
        _waitingLine = null;
        if (IsConversationInProgress && line != null)
            Next(line);
    }

    public void ChooseOption(int index)
    {
        Option option = CurrentOptions[index];
        if (option.IsClickable)
        {
            CurrentOptions.Clear();
            Say(option.Line);
        }
    }

    public void ChooseOption(string id) =>
        ChooseOption(CurrentOptions.FindIndex(o => o.Id == id) is int i && i >= 0 ? i : throw new InvalidOperationException($"No shown option {id}"));

    private bool Holds(CampaignGameStarter.ConversationLine line, out TextObject text)
    {
        ConversationSentence.SelectedRepeatLine = text = new TextObject(line.Text);
        try { return line.Condition == null || line.Condition(); }
        finally { ConversationSentence.SelectedRepeatLine = null; }
    }

    private void NpcTurn(string token)
    {
        if (token == "close_window") { EndConversation(); return; }
        token = token == "start" ? _npcHub ?? _playerHub : token;
        foreach (CampaignGameStarter.ConversationLine line in Lines.Where(l => !l.IsPlayerLine && l.InputToken == token).OrderByDescending(l => l.Priority))
        {
            if (Holds(line, out TextObject text))
            {
                CurrentNpcLine = text.ToString();
                NpcLinesSaid.Add(CurrentNpcLine);
                Say(line);
                return;
            }
        }
        CurrentNpcLine = null;
        PlayerTurn(token == _npcHub ? _playerHub : token, false);
    }

    private void PlayerTurn(string token, bool npcMayGoOn = true)
    {
        if (token == "close_window") { EndConversation(); return; }
        CurrentOptions.Clear();
        foreach (CampaignGameStarter.ConversationLine line in Lines.Where(l => l.IsPlayerLine && l.InputToken == token).OrderByDescending(l => l.Priority))
        {
            if (Holds(line, out TextObject text))
            {
                TextObject explanation = null;
                bool clickable = line.ClickableCondition == null || line.ClickableCondition(out explanation);
                CurrentOptions.Add(new Option { Line = line, Text = text.ToString(), IsClickable = clickable, Explanation = explanation?.ToString() ?? string.Empty });
            }
        }
        if (CurrentOptions.Count == 0 && npcMayGoOn)
            NpcTurn(token);
    }

    private void Say(CampaignGameStarter.ConversationLine line)
    {
        object[] before = PendingInquiries();
        line.Consequence?.Invoke();
        object[] after = PendingInquiries();
        if (!IsConversationInProgress)
            return;
        if (after.Where((inquiry, i) => inquiry != null && inquiry != before[i]).Any())
            _waitingLine = line;
        else
            Next(line);
    }

    private void Next(CampaignGameStarter.ConversationLine line)
    {
        if (line.IsPlayerLine)
            NpcTurn(line.OutputToken);
        else
            PlayerTurn(line.OutputToken);
    }

    private static object[] PendingInquiries() =>
        new object[] { InformationManager.PendingInquiry, InformationManager.PendingTextInquiry, MBInformationManager.PendingMultiSelectionInquiry };
}
