// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the mission (scene, agents, behaviours in order, mission objects, monster/horse spawning), the mission clock and timers, network flags, hit data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade;

public partial class Mission : IMission
{
    private readonly List<Agent> _agents = new List<Agent>();
    private readonly List<MissionBehavior> _missionBehaviors = new List<MissionBehavior>();

    // Host side: make a mission for a scene and set it as Mission.Current.
    public Mission(string sceneName = "", Scene scene = null)
    {
        SceneName = sceneName ?? string.Empty;
        Scene = scene ?? new Scene(SceneName);
    }

    public static Mission Current { get; set; }

    public Scene Scene { get; set; }
    public string SceneName { get; set; }
    public Agent MainAgent { get; set; }
    public bool DoesMissionRequireCivilianEquipment { get; set; }
    public bool IsFieldBattle { get; set; }
    public IReadOnlyList<Agent> Agents => _agents;
    public IReadOnlyList<MissionBehavior> MissionBehaviors => _missionBehaviors;

    public void AddMissionBehavior(MissionBehavior missionBehavior)
    {
        if (missionBehavior == null || _missionBehaviors.Contains(missionBehavior))
            return;
        missionBehavior.Mission = this;
        _missionBehaviors.Add(missionBehavior);
    }

    public T GetMissionBehavior<T>() where T : class, IMissionBehavior => _missionBehaviors.OfType<T>().FirstOrDefault();

    // Host side: put an agent in the mission (spawns of the stand-in call this too). As in a campaign mission,
    // every agent gets a CampaignAgentComponent.
    public Agent AddAgent(Agent agent)
    {
        if (agent != null && !_agents.Contains(agent))
        {
            agent.Mission = this;
            if (agent.GetComponent<SandBox.CampaignAgentComponent>() == null)
                agent.AddComponent(new SandBox.CampaignAgentComponent(agent));
            _agents.Add(agent);
        }
        return agent;
    }

    internal void RemoveAgent(Agent agent)
    {
        _agents.Remove(agent);
        if (MainAgent == agent)
            MainAgent = null;
    }

    public void OnMissionObjectRemoved(MissionObject missionObject, int removeReason)
    {
        if (missionObject is UsableMissionObject usable)
            usable.UserAgent?.StopUsingGameObject(false);
    }

    // Dropped items and missiles are not kept by the stand-in, so there is nothing to remove.
    public void RemoveSpawnedItemsAndMissiles()
    {
    }

    public Agent SpawnMonster(ItemRosterElement rosterElement, ItemRosterElement harnessRosterElement, ref Vec3 initialPosition, ref Vec2 initialDirection, int forcedAgentIndex = -1) =>
        CreateHorseAgentFromRosterElements(rosterElement.EquipmentElement, harnessRosterElement.EquipmentElement, in initialPosition, in initialDirection, forcedAgentIndex, string.Empty);

    internal Agent SpawnMountFor(Agent rider, EquipmentElement mount, EquipmentElement mountHarness)
    {
        Vec3 position = rider.Position;
        Vec2 direction = rider.Frame.rotation.f.AsVec2;
        Agent mountAgent = CreateHorseAgentFromRosterElements(mount, mountHarness, in position, in direction, -1, string.Empty);
        mountAgent.SetRider(rider);
        return mountAgent;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Agent CreateHorseAgentFromRosterElements(EquipmentElement mount, EquipmentElement mountHarness, in Vec3 initialPosition, in Vec2 initialDirection, int forcedAgentMountIndex, string horseCreationKey)
    {
        var equipment = new Equipment();
        equipment[EquipmentIndex.Horse] = mount;
        equipment[EquipmentIndex.HorseHarness] = mountHarness;
        var agent = new Agent(null, equipment, false, mount.Item?.Name?.ToString() ?? mount.Item?.StringId);
        agent.HorseCreationKey = string.IsNullOrEmpty(horseCreationKey) ? NewHorseCreationKey(mount) : horseCreationKey;
        Vec3 position = initialPosition;
        Vec2 direction = initialDirection;
        agent.SetInitialFrame(ref position, ref direction);
        return AddAgent(agent);
    }

    private static string NewHorseCreationKey(EquipmentElement mount) =>
        $"{mount.Item?.StringId ?? "horse"}:{MBRandom.RandomInt(0, int.MaxValue):X8}{MBRandom.RandomInt(0, int.MaxValue):X8}";
}

public partial class MissionTimer
{
    private readonly float _duration;
    private double _startTime;

    public MissionTimer(float duration)
    {
        _duration = duration;
        _startTime = ApplicationTime;
    }

    // Host side: the mission clock in seconds; whoever ticks the mission advances it. It is kept as a double so that the
    // sum of the ticks' float steps is exact and a timer ending on a tick is not missed by rounding.
    public static double ApplicationTime { get; set; }

    public bool Check(bool resetTimerIfTimeIsUp = false)
    {
        bool timeIsUp = ApplicationTime - _startTime >= _duration;
        if (timeIsUp && resetTimerIfTimeIsUp)
            _startTime = ApplicationTime;
        return timeIsUp;
    }

    public float GetRemainingTimeInSeconds(bool synched = false) => (float)Math.Max(0d, _duration - (ApplicationTime - _startTime));
}

public static partial class GameNetwork
{
    public static bool IsClientOrReplay => false;
}
