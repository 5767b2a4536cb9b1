// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: map conversation, conversation character data, conversation manager.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Conversation;

public partial struct ConversationCharacterData
{
    public readonly CharacterObject Character;
    public readonly PartyBase Party;
    public readonly bool NoHorse;
    public readonly bool NoWeapon;
    public readonly bool SpawnAfterFight;
    public readonly bool IsCivilianEquipmentRequiredForLeader;
    public readonly bool IsCivilianEquipmentRequiredForBodyGuard;
    public readonly bool NoBodyguards;

    public ConversationCharacterData(CharacterObject character, PartyBase party = null, bool noHorse = false, bool noWeapon = false,
        bool spawnAfterFight = false, bool isCivilianEquipmentRequiredForLeader = false,
        bool isCivilianEquipmentRequiredForBodyGuard = false, bool noBodyguards = false)
    {
        Character = character;
        Party = party;
        NoHorse = noHorse;
        NoWeapon = noWeapon;
        SpawnAfterFight = spawnAfterFight;
        IsCivilianEquipmentRequiredForLeader = isCivilianEquipmentRequiredForLeader;
        IsCivilianEquipmentRequiredForBodyGuard = isCivilianEquipmentRequiredForBodyGuard;
        NoBodyguards = noBodyguards;
    }
}

public partial class CampaignMapConversation
{
    public static bool IsOpen { get; private set; }
    public static ConversationCharacterData PlayerData { get; private set; }
    public static ConversationCharacterData PartnerData { get; private set; }

    public static void OpenConversation(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData)
    {
        PlayerData = playerCharacterData;
        PartnerData = conversationPartnerData;
        IsOpen = true;
    }

    public static void Close() => IsOpen = false;
}

public partial class ConversationManager
{
    private readonly List<IAgent> _conversationAgents = new List<IAgent>();

    public IEnumerable<IAgent> ConversationAgents => _conversationAgents;
    public IAgent OneToOneConversationAgent => _conversationAgents.Count > 0 ? _conversationAgents[0] : null;
    public bool IsConversationInProgress { get; private set; }
    public event Action ConversationContinued;

    public void SetupConversation(params IAgent[] agents)
    {
        _conversationAgents.Clear();
        _conversationAgents.AddRange(agents);
        IsConversationInProgress = true;
    }

    public void EndConversation()
    {
        _conversationAgents.Clear();
        IsConversationInProgress = false;
    }

    public void ContinueConversation() => ConversationContinued?.Invoke();
}
