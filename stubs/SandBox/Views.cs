// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the map screen's recruitment flag, SandBox input keys, mission name markers, settlement nameplates and their events.
using System.Linq;
using SandBox.ViewModelCollection.Missions.NameMarker;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.ScreenSystem;

namespace SandBox.View.Map
{
    public partial class MapScreen : ScreenBase
    {
        public bool IsInRecruitment { get; private set; }

        public void SetIsInRecruitment(bool isInRecruitment) => IsInRecruitment = isInRecruitment;
    }
}

namespace SandBox.ViewModelCollection.Input
{
    public partial class InputKeyItemVM : ViewModel
    {
        private string _forcedId;
        private TextObject _forcedName;

        public HotKey HotKey { get; private set; }
        public bool IsConsoleOnly { get; private set; }
        public string KeyID { get; private set; }
        public string KeyName { get; private set; }

        public static InputKeyItemVM CreateFromForcedID(string forcedID, TextObject forcedName)
        {
            var vm = new InputKeyItemVM { _forcedId = forcedID, _forcedName = forcedName };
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

namespace SandBox.ViewModelCollection.Missions.NameMarker
{
    public partial class MissionNameMarkerTargetVM : ViewModel
    {
        // Host side (and the name marker view): a marker for an id at a world position.
        public MissionNameMarkerTargetVM(string id, Vec3 worldPosition, string name, string iconType)
        {
            Id = id;
            WorldPosition = worldPosition;
            Name = name;
            IconType = iconType;
        }

        public string Id { get; }
        public Vec3 WorldPosition { get; set; }
        public string Name { get; set; }
        public string IconType { get; set; }
    }

    public partial class MissionNameMarkerVM : ViewModel
    {
        public MBBindingList<MissionNameMarkerTargetVM> Targets { get; } = new MBBindingList<MissionNameMarkerTargetVM>();

        public override void RefreshValues()
        {
            base.RefreshValues();
            foreach (MissionNameMarkerTargetVM target in Targets)
                target.RefreshValues();
            OnPropertyChanged(nameof(Targets));
        }
    }
}

namespace SandBox.GauntletUI.Missions
{
    public partial class MissionGauntletNameMarkerView : MissionView
    {
        private readonly MissionNameMarkerVM _dataSource = new MissionNameMarkerVM();

        public void AddGenericMarker(string markerIdentifier, Vec3 markerPosition, string name, string iconType)
        {
            RemoveGenericMarker(markerIdentifier);
            _dataSource.Targets.Add(new MissionNameMarkerTargetVM(markerIdentifier, markerPosition, name, iconType));
        }

        public void RemoveGenericMarker(string markerIdentifier)
        {
            MissionNameMarkerTargetVM target = _dataSource.Targets.FirstOrDefault(t => t.Id == markerIdentifier);
            if (target != null)
                _dataSource.Targets.Remove(target);
        }
    }
}

namespace SandBox.ViewModelCollection.Nameplate
{
    public partial class SettlementNameplateVM : ViewModel
    {
        public SettlementNameplateVM(Settlement settlement)
        {
            Settlement = settlement;
            SettlementEvents = new SettlementNameplateEventsVM(settlement);
        }

        public Settlement Settlement { get; }
        public SettlementNameplateEventsVM SettlementEvents { get; }
        // Host side: whether the camera is close enough for the nameplate's events to show.
        public bool IsInRange { get; set; }

        // No camera here: refreshing the bound values only notifies the view of them.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshBindValues()
        {
            OnPropertyChanged(nameof(IsInRange));
            OnPropertyChanged(nameof(SettlementEvents));
        }
    }

    public partial class SettlementNameplateEventsVM : ViewModel
    {
        public SettlementNameplateEventsVM(Settlement settlement) => Settlement = settlement;

        public Settlement Settlement { get; }
        public MBBindingList<SettlementNameplateEventItemVM> EventsList { get; } = new MBBindingList<SettlementNameplateEventItemVM>();
    }

    public partial class SettlementNameplateEventItemVM : ViewModel
    {
        public SettlementNameplateEventItemVM(string additionalParameters) => AdditionalParameters = additionalParameters ?? string.Empty;

        public string AdditionalParameters { get; }
    }
}
