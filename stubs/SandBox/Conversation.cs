// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the mission's conversation logic (starting a conversation through the conversation manager) and the agents in conversation.
using System.Collections.Generic;
using System.Linq;
using SandBox.Conversation.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.MountAndBlade;

namespace SandBox.Conversation
{
    public partial class ConversationMission
    {
        public static IEnumerable<Agent> ConversationAgents => MissionConversationLogic.Current?.ConversationManager?.ConversationAgents.OfType<Agent>().ToList();
    }
}

namespace SandBox.Conversation.MissionLogics
{
    public partial class MissionConversationLogic : MissionBehavior
    {
        private ConversationManager _conversationManager;

        public static MissionConversationLogic Current => Mission.Current?.GetMissionBehavior<MissionConversationLogic>();

        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Logic;

        // The campaign's conversation manager unless the host sets another.
        public ConversationManager ConversationManager
        {
            get => _conversationManager ?? Campaign.Current?.ConversationManager;
            set => _conversationManager = value;
        }

        public void StartConversation(Agent agent, bool setActionsInstantly, bool isInitialization = false)
        {
            ConversationManager?.SetupConversation(agent);
        }
    }
}
