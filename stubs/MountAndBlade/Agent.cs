// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: an in-memory mission agent (character, frame, health, mount/rider link, equipment, components, controllers, actions), its team and controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade;

public partial class Agent : IAgent
{
    private readonly List<object> _components = new List<object>();
    private readonly List<AgentController> _controllers = new List<AgentController>();
    private readonly ActionCodeType[] _actionTypes = { ActionCodeType.Idle, ActionCodeType.Idle };
    private readonly UsageDirection[] _actionDirections = { UsageDirection.None, UsageDirection.None };
    private MatrixFrame _frame = MatrixFrame.Identity;
    private string _name;

    // Host side: agents are made by the stand-in's spawns (MissionAgentHandler, Mission.SpawnMonster) or by the host, then added with Mission.AddAgent.
    public Agent(BasicCharacterObject character, Equipment spawnEquipment = null, bool isHuman = true, string name = null)
    {
        Character = character;
        SpawnEquipment = spawnEquipment ?? new Equipment();
        IsHuman = isHuman;
        _name = name;
        LookRotation = _frame.rotation;
    }

    public static Agent Main => Mission.Current?.MainAgent;

    public Mission Mission { get; internal set; }
    public BasicCharacterObject Character { get; }
    public string Name => _name ?? Character?.ToString() ?? string.Empty;
    public Equipment SpawnEquipment { get; }
    public bool IsHuman { get; }
    public bool IsMainAgent => (Mission ?? Mission.Current)?.MainAgent == this;
    public float Health { get; set; } = 100f;
    public Team Team { get; set; }
    public Agent MountAgent { get; private set; }
    public Agent RiderAgent { get; private set; }
    public bool HasMount => MountAgent != null;
    public string HorseCreationKey { get; internal set; }
    public MissionWeapon WieldedWeapon { get; set; }
    public MatrixFrame Frame => _frame;
    public Vec3 Position => _frame.origin;
    public Mat3 LookRotation { get; set; }
    public WorldPosition? ScriptedPosition { get; private set; }
    public UsableMissionObject CurrentlyUsedGameObject { get; private set; }
    public IReadOnlyList<AgentController> Controllers => _controllers;

    public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

    // Host side: attach a component (e.g. SandBox.CampaignAgentComponent).
    public void AddComponent(object component)
    {
        if (component != null && !_components.Contains(component))
            _components.Add(component);
    }

    // Host side: attach or detach a controller; the controller gets this agent as Owner and its mission.
    public void AddController(AgentController controller)
    {
        if (controller == null || _controllers.Contains(controller))
            return;
        controller.Owner = this;
        controller.Mission = Mission ?? Mission.Current;
        _controllers.Add(controller);
    }

    public void RemoveController(AgentController controller)
    {
        if (controller != null && _controllers.Remove(controller))
            controller.OnControllerRemoved();
    }

    // Host side: put the agent on a mount; behaviours hear OnAgentMount once the link exists.
    public void Mount(Agent mountAgent)
    {
        if (mountAgent == null || mountAgent == this || MountAgent == mountAgent)
            return;
        Dismount();
        mountAgent.RiderAgent?.Dismount();
        MountAgent = mountAgent;
        mountAgent.RiderAgent = this;
        mountAgent._frame = _frame;
        foreach (MissionBehavior behavior in Behaviors())
            behavior.OnAgentMount(this);
    }

    // Host side: leave the mount; behaviours hear OnAgentDismount once the link is cut.
    public void Dismount()
    {
        if (MountAgent == null)
            return;
        MountAgent.RiderAgent = null;
        MountAgent = null;
        foreach (MissionBehavior behavior in Behaviors())
            behavior.OnAgentDismount(this);
    }

    public void TeleportToPosition(Vec3 position)
    {
        _frame.origin = position;
        if (MountAgent != null)
            MountAgent._frame.origin = position;
        if (RiderAgent != null)
            RiderAgent._frame.origin = position;
    }

    public void SetInitialFrame(ref Vec3 initialPosition, ref Vec2 initialDirection, bool canSpawnOutsideOfMissionBoundary = false)
    {
        _frame = new MatrixFrame(RotationFacing(initialDirection, _frame.rotation), initialPosition);
        LookRotation = _frame.rotation;
        if (MountAgent != null)
            MountAgent._frame = _frame;
    }

    public void SetScriptedPosition(ref WorldPosition position, bool addHumanLikeDelay, AIScriptedFrameFlags additionalFlags)
    {
        ScriptedPosition = position;
    }

    public void DisableScriptedMovement()
    {
        ScriptedPosition = null;
    }

    public void SetMovementDirection(ref Vec2 direction)
    {
        _frame.rotation = RotationFacing(direction, _frame.rotation);
        LookRotation = _frame.rotation;
    }

    public Vec3 GetTargetDirection() => LookRotation.f.NormalizedCopy();

    public ActionCodeType GetCurrentActionType(int channelNo) =>
        channelNo >= 0 && channelNo < _actionTypes.Length ? _actionTypes[channelNo] : ActionCodeType.Idle;

    public UsageDirection GetCurrentActionDirection(int channelNo) =>
        channelNo >= 0 && channelNo < _actionDirections.Length ? _actionDirections[channelNo] : UsageDirection.None;

    // Host side: the action an animation channel (0 or 1) is playing, e.g. channel 1 ReleaseMelee/AttackDown after a downward swing.
    public void SetCurrentAction(int channelNo, ActionCodeType actionType, UsageDirection direction)
    {
        if (channelNo < 0 || channelNo >= _actionTypes.Length)
            return;
        _actionTypes[channelNo] = actionType;
        _actionDirections[channelNo] = direction;
    }

    // Host side: the agent starts using an object; behaviours hear OnObjectUsed, then the object does what its use does.
    public void UseGameObject(UsableMissionObject usedObject)
    {
        if (usedObject == null)
            return;
        StopUsingGameObject();
        usedObject.UserAgent?.StopUsingGameObject();
        CurrentlyUsedGameObject = usedObject;
        usedObject.UserAgent = this;
        foreach (MissionBehavior behavior in Behaviors())
            behavior.OnObjectUsed(this, usedObject);
        usedObject.OnUse(this);
    }

    public void StopUsingGameObject(bool isSuccessful = true)
    {
        if (CurrentlyUsedGameObject == null)
            return;
        if (CurrentlyUsedGameObject.UserAgent == this)
            CurrentlyUsedGameObject.UserAgent = null;
        CurrentlyUsedGameObject = null;
    }

    // The agent leaves the mission (its rider/mount link is cut; with hideMount the mount leaves too).
    public void FadeOut(bool hideInstantly, bool hideMount)
    {
        StopUsingGameObject(false);
        Agent mount = MountAgent;
        if (mount != null)
        {
            mount.RiderAgent = null;
            MountAgent = null;
            if (hideMount)
                mount.FadeOut(hideInstantly, false);
        }
        if (RiderAgent != null)
        {
            RiderAgent.MountAgent = null;
            RiderAgent = null;
        }
        Mission?.RemoveAgent(this);
    }

    internal void SetRider(Agent rider)
    {
        RiderAgent = rider;
        if (rider != null)
        {
            rider.MountAgent = this;
            _frame = rider._frame;
        }
    }

    private void SetMountInitialValues(TextObject name, string horseCreationKey)
    {
        _name = name?.ToString();
        HorseCreationKey = horseCreationKey;
    }

    // Reached by the module through reflection; the stand-in draws nothing, so the scale is not kept.
    private void SetInitialAgentScale(float initialScale)
    {
    }

    private List<MissionBehavior> Behaviors() => (Mission ?? Mission.Current)?.MissionBehaviors.ToList() ?? new List<MissionBehavior>();

    private static Mat3 RotationFacing(Vec2 direction, Mat3 fallback)
    {
        var forward = new Vec3(direction.x, direction.y, 0f);
        if (forward.Normalize() < 1e-6f)
            return fallback;
        var up = new Vec3(0f, 0f, 1f);
        return new Mat3(Vec3.CrossProduct(forward, up), forward, up);
    }
}

public partial class Team
{
    public Agent Leader { get; set; }
}

public partial struct MissionWeapon
{
    public MissionWeapon(ItemObject item, short maxAmmo = 0)
    {
        Item = item;
        MaxAmmo = maxAmmo;
    }

    public ItemObject Item { get; }
    public short MaxAmmo { get; }
    public bool IsEmpty => Item == null;
}

public partial class AgentController
{
    public Agent Owner { get; set; }
    public Mission Mission { get; set; }
}
