/*
 * Drives a hired employee's agent in the mission, reusing the shared target and state logic with
 * employee-specific target rules. Construction takes the given agent or creates one for the
 * employee and registers its navigation. It then optionally places the agent at the restricting
 * target and sends it toward that target's frame. HorseTrainer and Stockbreeder targets are
 * accepted only for the matching role, and only when they are free or are already this
 * controller's restricting target. On removal, the agent is sent to the scene entity tagged
 * npc_common when one exists.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using System.Collections.Generic;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Controllers
{
    public class EmployeeController : EntityController
    {
        public Employee Employee;

        public EmployeeController(Employee employee, Agent agent, bool isTeleport, MissionTarget restrictTarget, List<MissionTarget> targets) : base(EnumAgentType.Employee, restrictTarget, targets)
        {
            this.Employee = employee;

            this.InitializeEmployeeAgent(restrictTarget, agent, isTeleport);
        }

        private void InitializeEmployeeAgent(MissionTarget target, Agent agent, bool isTeleport)
        {
            // If no agent is given and none is returned for the employee, Owner stays unset and
            // IsValid is false.
            if (agent == null) agent = GlobalHelper.GetNewEmployeeAgent(Employee);

            if (agent != null)
            {
                this.Owner = agent;
                this.InitializeAgents();

                // Teleporting only sets the initial frame, and the scripted position below is
                // applied in both cases.
                if (isTeleport)
                {
                    // The target's forward vector, taken as a Vec2, is the facing direction for the
                    // initial frame.
                    Vec2 direction = target.Frame.rotation.f.AsVec2;
                    agent.SetInitialFrame(ref target.Frame.origin, ref direction, false);
                }

                this.SetAgentsScriptedPosition(target.Frame);
            }
        }

        private void SetRandomCommonTarget()
        {
            var entity = this.Mission.Scene.FindEntityWithTag("npc_common");

            // If the scene has no entity tagged npc_common, the agent is left where it is.
            if (entity != null)
            {
                this.SetAgentsScriptedPosition(entity.GetGlobalFrame());
            }
        }

        #region CheckTarget
        public override bool IsTargetAuthorized(MissionTarget target)
        {
            switch (target.TargetType)
            {
                case MissionTarget.EnumTargetType.HorseTrainer:
                    return (!target.HasAgent() || target == this.RestrictTarget) && this.Employee.Role == Employee.EnumRole.HorseTrainer;

                case MissionTarget.EnumTargetType.Stockbreeder:
                    return (!target.HasAgent() || target == this.RestrictTarget) && this.Employee.Role == Employee.EnumRole.Stockbreeder;
            }

            return base.IsTargetAuthorized(target);
        }
        #endregion

        public override void OnControllerRemoved()
        {
            base.OnControllerRemoved();

            // The base call has already cleared the accompanying agents, so only the Owner is
            // moved.
            this.SetRandomCommonTarget();
        }
    }
}
