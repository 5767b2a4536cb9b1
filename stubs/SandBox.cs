// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace SandBox
{
    public partial class AgentNavigator
    {
    }
    public partial class CampaignAgentComponent
    {
    }
}

namespace SandBox.AI
{
    public partial class UsablePlaceAI
    {
    }
}

namespace SandBox.Conversation
{
    public partial class ConversationMission
    {
    }
}

namespace SandBox.Conversation.MissionLogics
{
    public partial class MissionConversationLogic
    {
    }
}

namespace SandBox.GauntletUI.Missions
{
    public partial class MissionGauntletNameMarkerView
    {
    }
}

namespace SandBox.Missions.AgentBehaviors
{
    public partial class AgentBehaviorGroup
    {
    }
    public partial class EscortAgentBehavior
    {
    }
    public partial class InterruptingBehaviorGroup
    {
    }
}

namespace SandBox.Missions.MissionLogics
{
    public partial class MissionAgentHandler
    {
    }
}

namespace SandBox.Objects
{
    public partial class PassageUsePoint
    {
    }
}

namespace SandBox.Objects.Usables
{
    public partial class Passage
    {
    }
}

namespace SandBox.View.Map
{
    public partial class MapScreen
    {
    }
}

namespace SandBox.ViewModelCollection.Input
{
    public partial class InputKeyItemVM
    {
    }
}

namespace SandBox.ViewModelCollection.Missions.NameMarker
{
    public partial class MissionNameMarkerTargetVM
    {
    }
    public partial class MissionNameMarkerVM
    {
    }
}

namespace SandBox.ViewModelCollection.Nameplate
{
    public partial class SettlementNameplateEventItemVM
    {
    }
    public partial class SettlementNameplateEventsVM
    {
    }
    public partial class SettlementNameplateVM
    {
    }
}

