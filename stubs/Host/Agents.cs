// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: agents walking to their scripted position over
// mission ticks, and hits that can kill an agent.
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public partial class Agent
    {
        // An agent told to go somewhere walks there at 3 m/s (a ridden agent goes where its rider takes it).
        internal void WalkToScriptedPosition(float dt)
        {
            if (ScriptedPosition == null || RiderAgent != null)
                return;
            Vec3 step = ScriptedPosition.Value.GetGroundVec3() - _frame.origin;
            _frame.origin += step.Length <= 3f * dt ? step : step * (3f * dt / step.Length);
        }
    }

    public partial class Mission
    {
        // Host side: an agent hits another for some damage; the behaviours hear OnAgentHit and an agent left without
        // health dies and leaves the mission.
        public void HitAgent(Agent affectedAgent, Agent affectorAgent, float damage)
        {
            affectedAgent.Health -= damage;
            foreach (MissionBehavior behavior in _missionBehaviors.ToList())
                behavior.OnAgentHit(affectedAgent, affectorAgent, default, default, default);
            if (affectedAgent.Health <= 0f)
                RemoveAgent(affectedAgent);
        }
    }
}
