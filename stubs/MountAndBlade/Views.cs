// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: mission views (input, mission screen), the mission screen's mouse-on-ground and picking ray, input key view models.
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.View.Screens;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.MountAndBlade.View.MissionViews
{
    public partial class MissionView : MissionBehavior
    {
        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Other;

        // Host side: the input context and mission screen the view reads.
        public IInputContext Input { get; set; } = new InputContext();
        public MissionScreen MissionScreen { get => _missionScreen ?? Mission?.Screen; set => _missionScreen = value; }
        private MissionScreen _missionScreen;
    }

    public partial class MissionMainAgentController : MissionView
    {
    }
}

namespace TaleWorlds.MountAndBlade.View.Screens
{
    public partial class MissionScreen : ScreenBase
    {
        // Host side: the ground point under the mouse, and the camera position the picking ray starts from
        // (when unset, the camera is taken 100 m straight above the ground point).
        public Vec3 MouseGroundPosition { get; set; } = Vec3.Zero;
        public Vec3? CameraPosition { get; set; }

        public bool GetProjectedMousePositionOnGround(out Vec3 groundPosition, out Vec3 groundNormal, BodyFlags excludeBodyOwnerFlags, bool checkOccludedSurface)
        {
            groundPosition = MouseGroundPosition;
            groundNormal = new Vec3(0f, 0f, 1f);
            return MouseGroundPosition != Vec3.Invalid;
        }

        // The ray runs from the camera through the mouse's ground point to as far again beyond it.
        public void ScreenPointToWorldRay(Vec2 screenPoint, out Vec3 rayBegin, out Vec3 rayEnd)
        {
            rayBegin = CameraPosition ?? MouseGroundPosition + new Vec3(0f, 0f, 100f);
            rayEnd = rayBegin + (MouseGroundPosition - rayBegin) * 2f;
        }
    }
}

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Input
{
    public partial class InputKeyItemVM : ViewModel
    {
        private string _forcedId;
        private TextObject _forcedName;

        public HotKey HotKey { get; private set; }
        public bool IsConsoleOnly { get; private set; }
        public string KeyID { get; private set; }
        public string KeyName { get; private set; }

        public static InputKeyItemVM CreateFromForcedID(string forcedID, TextObject forcedName, bool isConsoleOnly)
        {
            var vm = new InputKeyItemVM { _forcedId = forcedID, _forcedName = forcedName, IsConsoleOnly = isConsoleOnly };
            vm.RefreshValues();
            return vm;
        }

        public static InputKeyItemVM CreateFromHotKey(HotKey hotKey, bool isConsoleOnly)
        {
            var vm = new InputKeyItemVM { HotKey = hotKey, IsConsoleOnly = isConsoleOnly };
            vm.RefreshValues();
            return vm;
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            KeyID = HotKey != null ? HotKey.Key.ToString() : _forcedId;
            KeyName = _forcedName?.ToString() ?? HotKey?.Id ?? string.Empty;
            OnPropertyChanged(nameof(KeyID));
            OnPropertyChanged(nameof(KeyName));
        }
    }
}
