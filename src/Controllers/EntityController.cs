using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using SandBox;
using SandBox.Missions.AgentBehaviors;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Controllers
{
    public enum EnumAgentType
    {
        Employee,
        Animal
    }

    public enum EnumState
    {
        RestrictTarget,
        Waiting,
        GoToTarget,
        Eat,
        InvalidTarget,
        MountByPlayer
    }

    public struct AccompanyingAgent
    {
        public EnumAgentType AgentType;
        public Agent Agent;
        public object Entity;

        public AccompanyingAgent(EnumAgentType agentType, Agent agent, object accompanyingEntity)
        {
            this.AgentType = agentType;
            this.Agent = agent;
            this.Entity = accompanyingEntity;
        }
    }

    #region GED
    public class EntityController : AgentController
    {
        #region constant
        /// <summary>
        /// Default wait range in seconds; also the time limit for reaching a target.
        /// </summary>
        public const float RANDOM_MIN_VALUE = 30, RANDOM_MAX_VALUE = 120;
        private const float MAX_GOTO_TARGET_VALUE = RANDOM_MAX_VALUE;
        #endregion

        #region struct
        public EnumAgentType AgentType;
        #endregion

        #region mission target
        public EnumState State;

        // Restric Target représente la cible associée à l'agent, ex: cible à manger pour l'animal, cible pour la formation
        public MissionTarget RestrictTarget { get; private set; }

        // Final target représente la cible à laquelle doit aller l'agent, ex: cible à manger pour l'animal nouriture pour l'employé
        public MissionTarget FinalTarget;

        public List<MissionTarget> Targets { get; private set; }
        #endregion

        #region mission timer
        public MissionTimer WaitTimer;
        /// <summary>
        /// If a target is not reached within MAX_GOTO_TARGET_VALUE seconds, Tick searches again and
        /// waits if nothing else is free.
        /// </summary>
        private MissionTimer _goToTargetTimer = new MissionTimer(MAX_GOTO_TARGET_VALUE);
        #endregion

        #region other
        /// <summary>
        /// Blocks repeated searches while the wait timer keeps reporting that it has expired.
        /// </summary>
        private bool _searchingTarget = false;
        public bool IsValid { get => this.Owner != null; }

        private List<MissionTarget> _checkPointTargets = new List<MissionTarget>();

        public List<AccompanyingAgent> AccompanyingAgents = new List<AccompanyingAgent>();
        #endregion

        #region constructor
        public EntityController(EnumAgentType agentType, MissionTarget restrictTarget, List<MissionTarget> lstTarget)
        {
            this.Mission = TaleWorlds.MountAndBlade.Mission.Current;
            this.AgentType = agentType;
            this.Targets = lstTarget;

            this.SetRestrictTarget(restrictTarget);
        }

        public EntityController(EnumAgentType agentType, Agent agent, MissionTarget restrictTarget, List<MissionTarget> lstTarget)
        {
            this.Mission = TaleWorlds.MountAndBlade.Mission.Current;
            this.AgentType = agentType;
            this.Owner = agent;
            this.Targets = lstTarget;

            this.SetRestrictTarget(restrictTarget);
            this.SetAgentsScriptedPosition(restrictTarget.Frame);
        }
        #endregion

        /// <summary>
        /// Intialise les agents associé à cette entité
        /// </summary>
        public void InitializeAgents()
        {
            foreach (var agent in this.GetAllAgent())
            {
                var comp = agent.GetComponent<CampaignAgentComponent>();
                // The navigator must exist before a behavior group can be added to it; agents
                // without CampaignAgentComponent would throw here.
                agent.GetComponent<CampaignAgentComponent>().CreateAgentNavigator();
                comp.AgentNavigator?.AddBehaviorGroup<InterruptingBehaviorGroup>();
            }
        }

        public bool HasAgent(Agent agent)
        {
            if (agent == null) return false;

            return this.Owner == agent || this.AccompanyingAgents.FindIndex(a => a.Agent == agent) != -1;
        }

        /// <summary>
        /// Renvoie l'agent associé a l'entité, agent propriétaire ou un animal d'accompagnement
        /// </summary>
        /// <param name="agent"></param>
        /// <returns></returns>
        public Agent GetAgentOrAccompanyingAgent(Agent agent)
        {
            if (agent == null) return null;

            // For an agent that is not held, Find returns a default struct whose Agent is null, so
            // the result is null.
            return this.Owner == agent ? this.Owner : this.AccompanyingAgents.Find(a => a.Agent == agent).Agent;
        }

        public List<Agent> GetAllAgent()
        {
            var lst = new List<Agent>();

            if (this.Owner != null)
            {
                lst.Add(this.Owner);
            }

            if (this.AccompanyingAgents.Count > 0)
            {
                lst.AddRange(AccompanyingAgents.Select(a => a.Agent));
            }

            return lst;
        }

        /// <summary>
        /// Renvoie l'index de l'animal d'accompagnement par rapport à ses informations global.
        /// </summary>
        /// <param name="entityCompare"></param>
        /// <returns></returns>
        public int GetAccompanyingAgentIdx<T>(T entityCompare) where T : class
        {
            return this.AccompanyingAgents.FindIndex(a =>
            {
                T entity = a.Entity as T;
                return entity != null && entity == entityCompare;
            });
        }

        /// <summary>
        /// Retourne true si MissionTarget appartient au controler
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool HasTarget(MissionTarget target)
        {
            // While a final target is set, only it counts as ours; otherwise the restrict target
            // does.
            return this.FinalTarget != null ? this.FinalTarget == target : this.RestrictTarget == target;
        }

        /// <summary>
        /// Permet de récuperer la vrai target par rapport au checkpoint
        /// </summary>
        /// <returns></returns>
        public MissionTarget GetCurrentTarget()
        {
            if (this.FinalTarget != null)
            {
                // While checkpoints remain, the first one is the spot being walked to, not the
                // final target.
                return this._checkPointTargets.Count == 0 ? this.FinalTarget : this._checkPointTargets[0];
            }
            return this.RestrictTarget;
        }

        /// <summary>
        /// Retourne vrai si target est de même type que RestrictTarget, exemple verifie si la cible est un abreuvoir
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool IsRestrictTarget(MissionTarget target)
        {
            // Requires both a restrict-capable target type and the same instance.
            return MissionTarget.IsRestrictTargetType(target.TargetType) && RestrictTarget == target;
        }

        /// <summary>
        /// Renvoie un mission timer aléatoire
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public MissionTimer GetRandomMissionTimer(float minValue = RANDOM_MIN_VALUE, float maxValue = RANDOM_MAX_VALUE)
        {
            return new MissionTimer(MBRandom.RandomFloatRanged(minValue, maxValue));
        }

        public void ReloadWaitingTime(float minValue = RANDOM_MIN_VALUE, float maxValue = RANDOM_MAX_VALUE)
        {
            this.WaitTimer = this.GetRandomMissionTimer(minValue, maxValue);
            this._searchingTarget = false;
        }

        private void SetWaitTime()
        {
            float minWaitValue = RANDOM_MIN_VALUE, maxWaitValue = RANDOM_MAX_VALUE;

            if (this.FinalTarget != null)
            {
                switch (this.FinalTarget.TargetType)
                {
                    case MissionTarget.EnumTargetType.AnimalEat:
                        minWaitValue = 15;
                        maxWaitValue = 60;
                        break;
                    case MissionTarget.EnumTargetType.AnimalTraining:
                        minWaitValue = 120;
                        maxWaitValue = 180;
                        break;
                    case MissionTarget.EnumTargetType.AnimalShelter: break;
                }
            }

            this.WaitTimer = this.GetRandomMissionTimer(minWaitValue, maxWaitValue);
        }

        /// <summary>
        /// rafraichi les données.
        /// </summary>
        public virtual void Tick()
        {
            // The first wait is 20 to 50 seconds, shorter than the default range.
            if (this.WaitTimer == null) this.WaitTimer = this.GetRandomMissionTimer(20, 50);

            // A moved target relocates its agents only while it is occupied; the flag is then
            // cleared so this runs once.
            if (this.FinalTarget != null && this.FinalTarget.IsUpdate && this.FinalTarget.HasAgent())
            {
                this.SetAgentsScriptedPosition(FinalTarget.Frame);
                this.FinalTarget.IsUpdate = false;
            }

            switch (this.State)
            {
                case EnumState.RestrictTarget:
                case EnumState.Waiting:
                case EnumState.Eat:
                    // The timer is checked without resetting; _searchingTarget stops a second
                    // search until a target is set or the wait is reloaded.
                    if (this.WaitTimer.Check(false) && !this._searchingTarget)
                    {
                        this._searchingTarget = true;
                        this.CheckNextTarget();
                    }
                    break;

                case EnumState.GoToTarget:

                    if (this._goToTargetTimer.Check(false))
                    {
                        // SetAtiveTarget frees the old slot once a new target is found; until then
                        // the agent waits.
                        this.State = EnumState.Waiting;
                        this._searchingTarget = true;

                        this.CheckNextTarget();

                        return;
                    }

                    if (this.FinalTarget != null)
                    {
                        var target = this.GetCurrentTarget();

                        if (target != null)
                        {
                            // A squared distance under 2 means the agent is within about 1.41
                            // units.
                            bool isNextTarget = this.Owner.Position.DistanceSquared(target.Frame.origin) < 2f; // as-il atteint sa cible ?

                            if (isNextTarget)
                            {
                                // permet de verifier s'il reste une position à atteindre.
                                if (this._checkPointTargets.Count > 0)
                                {
                                    this._checkPointTargets.RemoveAt(0);
                                }

                                // on regarde si il reste des point a atteindre pour aller a la target final, sinon on lance la commande pour manger la target
                                if (this._checkPointTargets.Count > 0)
                                {
                                    this.SetAgentsScriptedPosition(this._checkPointTargets[0].Frame);
                                }
                                else
                                {
                                    // Reaching a shelter counts as being home again; any other
                                    // target starts the eating or working stay.
                                    this.State = this.FinalTarget.TargetType == MissionTarget.EnumTargetType.AnimalShelter ? EnumState.RestrictTarget : EnumState.Eat;
                                    this.SetWaitTime();
                                }
                            }

                        }
                    }

                    break;
                case EnumState.InvalidTarget: break;
            }

            // With nothing to go to, an expired wait restarts while Waiting.
            if (this.FinalTarget == null && this.State == EnumState.Waiting && this.WaitTimer.Check(false))
            {
                this.ReloadWaitingTime();
            }
        }

        #region SearchTarget

        /// <summary>
        /// Verifie si la cible est authorisé pour l'agent associé au controlleur.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public virtual bool IsTargetAuthorized(MissionTarget target)
        {
            switch (target.TargetType)
            {
                case MissionTarget.EnumTargetType.AnimalShelter:
                case MissionTarget.EnumTargetType.AnimalTraining:
                case MissionTarget.EnumTargetType.HorseTrainerShelter:
                case MissionTarget.EnumTargetType.Stockbreeder:

                    return target == this.RestrictTarget;

                case MissionTarget.EnumTargetType.AnimalEat:

                    // Feeding spots are for animals only and only while empty.
                    return this.AgentType == EnumAgentType.Animal && !target.HasAgent();

                default: return false;
            }
        }

        /// <summary>
        /// Revnoie la liste des cibles authorisé
        /// </summary>
        /// <returns></returns>
        private List<MissionTarget> GetAllTargetsAuthorized()
        {
            // The current final target is left out so the agent always picks a different spot.
            var lstTarget = this.Targets.FindAll(t => this.IsTargetAuthorized(t) && t != FinalTarget);

            GlobalHelper.Instance.Shuffle(lstTarget);

            return lstTarget;
        }

        /// <summary>
        /// Verifie la prochain cible de libre.
        /// </summary>
        private void CheckNextTarget()
        {
            var lstTarget = this.GetAllTargetsAuthorized();

            if (lstTarget.Count > 0)
            {
                this.SetAtiveTarget(lstTarget[0], false);
                this._goToTargetTimer = new MissionTimer(MAX_GOTO_TARGET_VALUE);
            }
            else
            {
                this.ReloadWaitingTime();
                return;
            }
        }

        /// <summary>
        /// Permet de definir une l'agent à ce possitionner sur des points d'ancrages 
        /// Exemple il  va d'abord vers un evict puis sur le lieux de la target
        /// </summary>
        /// <param name="target"></param>
        /// <returns>Returne une liste des cibles intermédiaire</returns>
        private List<MissionTarget> GetCheckPoints(MissionTarget target)
        {
            var lstTarget = new List<MissionTarget>();

            float ownerDisSqr = this.Owner.Position.DistanceSquared(target.Frame.origin);

            // A checkpoint is kept only if it is closer than the target to both the agent and the
            // target, so it lies roughly between them.
            foreach (var item in this.Targets.FindAll(t => (t.IsCheckPoint)))
            {
                float fOwnerDis = this.Owner.Position.DistanceSquared(item.Frame.origin);
                float fTargetDis = item.Frame.origin.DistanceSquared(target.Frame.origin);

                if (fOwnerDis < ownerDisSqr && fTargetDis < ownerDisSqr)
                {
                    lstTarget.Add(item);
                }
            }

            lstTarget.Sort(delegate (MissionTarget x, MissionTarget y)
                {
                    // Nearer checkpoints come first.
                    return x.Frame.origin.DistanceSquared(this.Owner.Position).CompareTo(y.Frame.origin.DistanceSquared(this.Owner.Position));
                });



            lstTarget.Add(target);
            return lstTarget;
        }

        public void SetAtiveTarget(MissionTarget target, bool isTeleport)
        {
            // Frees the old slot before taking the new one, so occupant counts stay balanced.
            this.FinalTarget?.RemoveAgent(false);

            this.FinalTarget = target;
            this.FinalTarget.AddAgent();

            if (isTeleport)
            {
                TeleportToTarget(target);
            }
            else
            {
                this._checkPointTargets = this.GetCheckPoints(this.FinalTarget);

                // on met l'agent a la premiere position de check ou a la target si il n'y a pas de check point
                var matrixFrame = _checkPointTargets.Count == 0 ? this.FinalTarget.Frame : _checkPointTargets[0].Frame;

                this.SetAgentsScriptedPosition(matrixFrame);
            }

            // A teleported agent is already there, so it starts eating at once.
            this.State = isTeleport ? EnumState.Eat : EnumState.GoToTarget;
            this._searchingTarget = false;
        }


        public void SetRestrictTarget(MissionTarget target)
        {
            RestrictTarget = target;
            RestrictTarget?.AddAgent();

            // No restrict target means Eat if a final target remains, otherwise Waiting.
            this.State = target == null ? this.FinalTarget == null ? EnumState.Waiting : EnumState.Eat : EnumState.RestrictTarget;
        }
        #endregion


        public void SetAgentsScriptedPosition(MatrixFrame matrixFrame)
        {
            WorldPosition nextTargetPos = new WorldPosition(this.Mission.Scene, UIntPtr.Zero, matrixFrame.origin, false);

            foreach (var item in this.GetAllAgent())
            {
                // DoNotRun keeps agents walking to waypoints.
                item.SetScriptedPosition(ref nextTargetPos, false, Agent.AIScriptedFrameFlags.DoNotRun);
            }
        }

        public void UpdateRestrictTargetAndSetActive(MissionTarget target)
        {
            if (this.Owner == null) return;

            SetRestrictTarget(target);
            SetAtiveTarget(target, false);
            this._goToTargetTimer = new MissionTimer(MAX_GOTO_TARGET_VALUE);
        }

        public void SetRestrictTargetAndTeleport(MissionTarget target)
        {
            SetRestrictTarget(target);
            TeleportToTarget(target);
        }

        public void TeleportToTarget(MissionTarget target)
        {
            // The agent faces along the target's forward vector after the teleport.
            this.Owner?.TeleportToPosition(target.Frame.origin);

            var owner= this.Owner;
            
            if (owner == null) return;

            Vec2 direction = target.Frame.rotation.f.AsVec2;
            owner.SetMovementDirection(ref direction);
        }

        /// <summary>
        /// Remove la target de l'entité
        /// </summary>
        /// <param name="target"></param>
        public virtual void RemoveTarget(MissionTarget target)
        {
            // Restrict-type targets clear RestrictTarget; any other type clears FinalTarget
            // without freeing its slot.
            if (MissionTarget.IsRestrictTargetType(target.TargetType))
            {
                this.SetRestrictTarget(null);
            }
            else
            {
                this.FinalTarget = null;
            }

            this.State = EnumState.Waiting;
        }

        public virtual void OnControllerRemoved()
        {
            this.AccompanyingAgents.Clear();
        }
    }
    #endregion
}
