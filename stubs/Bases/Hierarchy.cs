// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the base classes the module derives from,
// with the virtual members it overrides. The stand-in's engine calls them in the game's order.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.MountAndBlade
{
    public abstract partial class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnSubModuleUnloaded() { }
        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
        public virtual void OnGameEnd(Game game) { }
        public virtual void OnMissionBehaviorInitialize(Mission mission) { }
    }

    public abstract partial class MissionBehavior : IMissionBehavior
    {
        public Mission Mission { get; internal set; }
        public abstract MissionBehaviorType BehaviorType { get; }
        public virtual void OnBehaviorInitialize() { }
        public virtual void AfterStart() { }
        public virtual void OnMissionTick(float dt) { }
        protected internal virtual void OnEndMission() { }
        public virtual void OnRenderingStarted() { }
        public virtual void OnObjectUsed(Agent userAgent, UsableMissionObject usedObject) { }
        public virtual void OnAgentMount(Agent agent) { }
        public virtual void OnAgentDismount(Agent agent) { }
        public virtual void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData) { }
        public virtual void OnFocusGained(Agent agent, IFocusable focusableObject, bool isInteractable) { }
        public virtual void OnFocusLost(Agent agent, IFocusable focusableObject) { }
    }

    /// <summary>What the stand-in's mission holds for every behaviour.</summary>
    public interface IMissionBehavior { }

    public enum MissionBehaviorType { Logic, Other }

    public partial class MissionObject : ScriptComponentBehavior
    {
        public virtual void AfterMissionStart() { }
        public virtual void OnEndMission() { }
        protected internal virtual bool OnHit(Agent attackerAgent, int damage, Vec3 impactPosition, Vec3 impactDirection, in MissionWeapon weapon, ScriptComponentBehavior attackerScriptComponentBehavior, out bool reportDamage)
        {
            reportDamage = false;
            return false;
        }
    }

    public partial class SynchedMissionObject : MissionObject { }

    public abstract partial class UsableMissionObject : SynchedMissionObject
    {
        public abstract string GetDescriptionText(GameEntity gameEntity = null);
    }

    public partial class StandingPoint : UsableMissionObject
    {
        public override string GetDescriptionText(GameEntity gameEntity = null) => string.Empty;
    }

    public abstract partial class UsableMachine : SynchedMissionObject
    {
        public abstract string GetDescriptionText(GameEntity gameEntity = null);
        public abstract TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject);
        public virtual UsableMachineAIBase CreateAIBehaviorObject() => null;
    }

    public partial class AgentController
    {
        public virtual void OnControllerRemoved() { }
    }
}

namespace TaleWorlds.Engine
{
    public partial class ScriptComponentBehavior
    {
        protected internal virtual void OnInit() { }
        protected internal virtual void OnTick(float dt) { }
        public virtual TickRequirement GetTickRequirement() => TickRequirement.None;
    }
}

namespace TaleWorlds.CampaignSystem
{
    public abstract partial class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }
}

namespace TaleWorlds.SaveSystem
{
    public abstract partial class SaveableTypeDefiner
    {
        /// <summary>
        /// This stub only stores the base id, while the game's SaveableTypeDefiner adds it to the
        /// id each subclass gives a saveable type to form that type's save id.
        /// </summary>
        protected SaveableTypeDefiner(int saveBaseId) { SaveBaseId = saveBaseId; }
        public int SaveBaseId { get; }
        protected virtual void DefineClassTypes() { }
        protected virtual void DefineContainerDefinitions() { }
    }
}

namespace TaleWorlds.Library
{
    public partial class ViewModel
    {
        public virtual void RefreshValues() { }
    }
}
