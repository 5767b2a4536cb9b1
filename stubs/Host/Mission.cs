// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the engine's run of a mission (opening it in a scene
// laid out by the host, every sub-module's OnMissionBehaviorInitialize, start, ticks, end), settlement missions opened by
// the location encounter, a location's entry check for characters, and passages used by the main agent.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.MountAndBlade.View.Screens;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.Engine
{
    public partial class Scene
    {
        // Host side: what each engine scene holds (spawn points, the game's passages, tags), by scene name, laid out
        // when a mission loads that scene.
        public static Dictionary<string, Action<Scene>> Contents { get; } = new Dictionary<string, Action<Scene>>();
    }
}

namespace TaleWorlds.MountAndBlade
{
    public partial class Mission
    {
        // Opens a mission in a scene and starts it: the scene's content (Scene.Contents, then layOutScene), the game's
        // behaviours, every sub-module's OnMissionBehaviorInitialize.
        public static Mission Open(string sceneName, Action<Scene> layOutScene = null, params MissionBehavior[] behaviors)
        {
            var mission = new Mission(sceneName);
            ScreenManager.PushScreen(mission.Screen);
            if (Scene.Contents.TryGetValue(mission.SceneName, out Action<Scene> content))
                content(mission.Scene);
            layOutScene?.Invoke(mission.Scene);
            Current = mission;
            foreach (MissionBehavior behavior in behaviors)
                mission.AddMissionBehavior(behavior);
            mission.AddMissionBehavior(new MissionMainAgentController());
            Module.CurrentModule?.SubModules.ForEach(s => s.OnMissionBehaviorInitialize(mission));
            mission.Start();
            return mission;
        }

        // AfterStart on the behaviours in order (the game's agent handler spawns the player in its own), then
        // AfterMissionStart on every mission object of the scene, those made during AfterStart too.
        public void Start()
        {
            for (int i = 0; i < _missionBehaviors.Count; i++)
                _missionBehaviors[i].AfterStart();
            foreach (MissionObject missionObject in SceneScripts().OfType<MissionObject>())
                missionObject.AfterMissionStart();
        }

        // The mission's screen (pushed on ScreenManager while the mission runs): its views read the mouse from it.
        public MissionScreen Screen { get; } = new MissionScreen();

        // One frame: the keys held down in it (pressed/released against the previous frame), the clock advances,
        // behaviours get OnMissionTick, agents walk toward their scripted positions, then the scripts that ask for
        // ticks get OnTick.
        public void Tick(float dt, params InputKey[] keysDown)
        {
            Input.BeginTick(keysDown);
            MissionTimer.ApplicationTime += dt;
            for (int i = 0; i < _missionBehaviors.Count; i++)
                _missionBehaviors[i].OnMissionTick(dt);
            foreach (Agent agent in _agents.ToList())
                agent.WalkToScriptedPosition(dt);
            foreach (ScriptComponentBehavior script in SceneScripts().Where(s => s.ScriptTickRequirement != ScriptComponentBehavior.TickRequirement.None))
                script.OnTick(dt);
        }

        public void EndMission()
        {
            for (int i = 0; i < _missionBehaviors.Count; i++)
                _missionBehaviors[i].OnEndMission();
            foreach (MissionObject missionObject in SceneScripts().OfType<MissionObject>())
                missionObject.OnEndMission();
            if (ScreenManager.TopScreen == Screen)
                ScreenManager.PopScreen();
            if (Current == this)
            {
                Current = null;
                CampaignMission.Current = null;
            }
        }

        private List<ScriptComponentBehavior> SceneScripts() => Scene.AllEntities().SelectMany(e => e.ScriptComponents).ToList();
    }

    public abstract partial class UsableMissionObject
    {
        // What using the object does besides the behaviours hearing OnObjectUsed.
        internal virtual void OnUse(Agent userAgent)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public static partial class CampaignMission
    {
        // Host side: builds and opens a settlement mission, with the game's agent handler as its first behaviour and its
        // conversation logic (talking to an agent there).
        public static IMission OpenSettlementMission(string scene, int upgradeLevel, Location location, CharacterObject talkToChar = null)
        {
            Current = new OpenedCampaignMission(scene, upgradeLevel, location, talkToChar);
            return Mission.Open(scene, null, new MissionAgentHandler(), new SandBox.Conversation.MissionLogics.MissionConversationLogic());
        }
    }
}

namespace TaleWorlds.CampaignSystem.Settlements.Locations
{
    public partial class Location
    {
        // Host side: whether a character may come into this location (its AI entry condition).
        public bool CanAIEnter(LocationCharacter locationCharacter) => CheckCondition(AiCanEnter, locationCharacter);
    }
}

namespace TaleWorlds.CampaignSystem.Encounters
{
    public partial class LocationEncounter
    {
        // Back in the settlement's menu after a mission: a town's or castle's menu opens the pending next location, a
        // village's does not.
        public void ReturnToMenu()
        {
            var menus = Campaign.Current.GameMenuManager;
            menus.OpenMenu(Settlement.IsTown ? "town" : Settlement.IsVillage ? "village" : "castle");
            if (!Settlement.IsVillage && menus.NextLocation != null)
            {
                CreateAndOpenMissionController(menus.NextLocation, menus.PreviousLocation);
                menus.NextLocation = null;
                menus.PreviousLocation = null;
            }
        }
    }
}

namespace SandBox.Missions.MissionLogics
{
    public partial class MissionAgentHandler
    {
        // The player, then outdoors the location's own people (townsfolk, villagers, merchants).
        public override void AfterStart()
        {
            SpawnPlayer(CurrentMission.DoesMissionRequireCivilianEquipment, CampaignMission.Current?.Location?.IsIndoor ?? false);
            if (CampaignMission.Current?.Location?.IsIndoor == false)
                SpawnLocationCharacters();
        }
    }
}

namespace SandBox.Objects
{
    public partial class PassageUsePoint
    {
        // The main agent goes through: the next location is set, the mission ends and the settlement's menu opens it.
        internal override void OnUse(Agent userAgent)
        {
            if (!userAgent.IsMainAgent || ToLocation == null || !ToLocation.CanPlayerEnter())
                return;
            Campaign.Current.GameMenuManager.NextLocation = ToLocation;
            Campaign.Current.GameMenuManager.PreviousLocation = CampaignMission.Current?.Location;
            Mission.Current?.EndMission();
            PlayerEncounter.LocationEncounter?.ReturnToMenu();
        }
    }
}
