// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: campaign agent component, agent navigator with behaviour groups, escort behaviour, usable place AI.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.AgentBehaviors;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SandBox
{
    public partial class CampaignAgentComponent
    {
        public CampaignAgentComponent(Agent agent) => Agent = agent;

        public Agent Agent { get; }
        public AgentNavigator AgentNavigator { get; private set; }

        public AgentNavigator CreateAgentNavigator()
        {
            AgentNavigator = new AgentNavigator(Agent);
            return AgentNavigator;
        }
    }

    public partial class AgentNavigator
    {
        private readonly List<AgentBehaviorGroup> _behaviorGroups = new List<AgentBehaviorGroup>();

        public AgentNavigator(Agent ownerAgent) => OwnerAgent = ownerAgent;

        public Agent OwnerAgent { get; }

        public T AddBehaviorGroup<T>() where T : AgentBehaviorGroup
        {
            T existing = GetBehaviorGroup<T>();
            if (existing != null)
                return existing;
            var group = (T)Activator.CreateInstance(typeof(T), this, OwnerAgent?.Mission ?? Mission.Current);
            _behaviorGroups.Add(group);
            return group;
        }

        public T GetBehaviorGroup<T>() where T : AgentBehaviorGroup => _behaviorGroups.OfType<T>().FirstOrDefault();
    }
}

namespace SandBox.AI
{
    public partial class UsablePlaceAI : UsableMachineAIBase
    {
        public UsablePlaceAI(UsableMachine usableMachine) : base(usableMachine)
        {
        }
    }
}

namespace SandBox.Missions.AgentBehaviors
{
    public abstract partial class AgentBehaviorGroup
    {
        private readonly List<object> _behaviors = new List<object>();

        protected AgentBehaviorGroup(AgentNavigator navigator, Mission mission)
        {
            Navigator = navigator;
            Mission = mission;
        }

        public AgentNavigator Navigator { get; }
        public Mission Mission { get; }
        public IReadOnlyList<object> Behaviors => _behaviors;

        // A behaviour is made with this group as its owner (its constructor takes the group).
        public T AddBehavior<T>() where T : class
        {
            T existing = _behaviors.OfType<T>().FirstOrDefault();
            if (existing != null)
                return existing;
            var behavior = (T)Activator.CreateInstance(typeof(T), this);
            _behaviors.Add(behavior);
            return behavior;
        }
    }

    public partial class InterruptingBehaviorGroup : AgentBehaviorGroup
    {
        public InterruptingBehaviorGroup(AgentNavigator navigator, Mission mission) : base(navigator, mission)
        {
        }
    }

    public partial class EscortAgentBehavior
    {
        public delegate bool OnTargetReachedDelegate(Agent agent, ref Agent escortedAgent, ref Agent targetAgent, ref UsableMachine targetMachine, ref Vec3? targetPosition);

        public EscortAgentBehavior(AgentBehaviorGroup behaviorGroup)
        {
        }

        /// <summary>
        /// The arguments are dropped and the body is empty in this stub, so no escort ever starts
        /// and onTargetReached is never called; in the game this sets up the escort.
        /// </summary>
        public void Initialize(Agent escortedAgent, Vec3? targetPosition, OnTargetReachedDelegate onTargetReached = null)
        {
        }
    }
}
