// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.MountAndBlade
{
    public partial class Agent
    {
        /// <summary>
        /// Only the action codes, scripted-frame flags and usage directions named here exist in
        /// this stub; the game's enums have more members, and their numbers need not match.
        /// </summary>
        public enum ActionCodeType
        {
            Guard,
            Idle,
            ReleaseMelee,
        }
        public enum AIScriptedFrameFlags
        {
            DoNotRun,
        }
        public enum UsageDirection
        {
            AttackDown,
            None = -1,
        }
    }
    public partial class AgentController
    {
    }
    public partial struct AttackCollisionData
    {
    }
    public partial struct Blow
    {
    }
    public static partial class GameEntityExtensions
    {
    }
    public static partial class GameNetwork
    {
    }
    public partial interface IFocusable
    {
    }
    public partial class LightCycle
    {
    }
    public static partial class MBExtensions
    {
    }
    public abstract partial class MBSubModuleBase
    {
    }
    public partial class Mission
    {
    }
    public abstract partial class MissionBehavior
    {
    }
    public partial class MissionObject
    {
    }
    public partial class MissionTimer
    {
    }
    public partial struct MissionWeapon
    {
    }
    public partial class StandingPoint
    {
    }
    public partial class SynchedMissionObject
    {
    }
    public partial class Team
    {
    }
    public abstract partial class UsableMachine
    {
    }
    public partial class UsableMachineAIBase
    {
    }
    public abstract partial class UsableMissionObject
    {
    }
    public partial class VolumeBox
    {
    }
}

namespace TaleWorlds.MountAndBlade.View.MissionViews
{
    public partial class MissionMainAgentController
    {
    }
    public partial class MissionView
    {
    }
}

namespace TaleWorlds.MountAndBlade.View.Screens
{
    public partial class MissionScreen
    {
    }
}

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Input
{
    public partial class InputKeyItemVM
    {
    }
}

