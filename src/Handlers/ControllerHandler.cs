/*
 * Tracks the controllers that drive employee and animal agents, along with the pool of mission
 * targets those agents can occupy. Targets enter the pool through AddMissionTargets and the
 * dynamic entity events. Each new controller gets a free target of the matching agent kind, plus
 * the shared pool itself. A target counts as free while it has no agent, so every lookup filters
 * on HasAgent. Removing an entity's targets first detaches them from the controller that holds
 * them, and ClearController drops both lists at once.
 */
using LifeInCalradia_Housing.Controllers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using static LifeInCalradia_Housing.Models.Employee;

namespace LifeInCalradia_Housing.Handlers;

public class ControllerHandler
{
    public bool HasController => _lstController.Count > 0;
    /// <summary>
    /// Holds both employee and animal controllers; the typed views are built by filtering with is,
    /// so each call returns a new list.
    /// </summary>
    private readonly List<EntityController> _lstController = [];
    /// <summary>
    /// Holds every registered target, free or occupied; this same list instance is passed to each
    /// controller constructor.
    /// </summary>
    private readonly List<MissionTarget> _lstTarget = [];

    public void InitializeEmployeesController(List<Employee> employees)
    {
        List<MissionTarget> targetAvailaible = GetAllMissionTargetAvailaible(EnumAgentType.Employee);
        GlobalHelper.Instance.Shuffle(targetAvailaible);

        foreach (Employee employee in employees)
        {
            // HasAgent is tested again because the list was filtered only once, before the loop;
            // if creating a controller occupies its target, this keeps two employees off the same
            // target.
            MissionTarget missionTarget = targetAvailaible.Find(t => !t.HasAgent() && employee.CanSpawnAtTarget(t));
            if (missionTarget != null)
                AddController(new EmployeeController(employee, null, true, missionTarget, _lstTarget));
        }
    }
    /// <summary>
    /// Returns null when no controller owns the agent or when the owner is not an employee
    /// controller, since as yields null on a type mismatch.
    /// </summary>
    public EmployeeController GetEmployeeController(Agent agent) => _lstController.Find(c => c.HasAgent(agent)) as EmployeeController;

    public EmployeeController GetEmployeeController(string characterStringId, EnumRole role) => _lstController.Find(c => c is EmployeeController a && a.Employee.IsEqual(characterStringId, role)) as EmployeeController;

    public List<EmployeeController> GetAllEmployeeController()
    {
        List<EmployeeController> listController = [];
        foreach (EntityController controller in _lstController)
        {
            if (controller is EmployeeController entityController)
            {
                listController.Add(entityController);
            }
        }
        return listController;
    }
    /// <summary>
    /// Unlike initialization, this takes the first matching free target without shuffling. It
    /// passes agent == null in the slot where initialization passes true.
    /// </summary>
    public void AddEmployeeController(Employee employee, Agent agent)
    {
        List<MissionTarget> targetAvailaible = GetAllMissionTargetAvailaible(EnumAgentType.Employee).FindAll(t => employee.CanSpawnAtTarget(t));

        if (targetAvailaible.Count > 0)
            AddController(new EmployeeController(employee, agent, agent == null, targetAvailaible[0], _lstTarget));
    }
    private List<AnimalController> GetAllAnimalController()
    {
        List<AnimalController> listController = [];
        foreach (EntityController controller in _lstController)
        {
            if (controller is AnimalController entityController)
            {
                listController.Add(entityController);
            }
        }
        return listController;
    }

    public void InitializeAnimalsController(List<AnimalSaveable> animalSaveables)
    {
        // Holds every free animal target, including feeding and training spots, which are
        // filtered by type below.
        List<MissionTarget> animalTargets = GetAllMissionTargetAvailaible(EnumAgentType.Animal);
        // Each animal takes the first free shelter; once one finds none the loop stops, so every
        // later animal gets no controller.
        foreach (AnimalSaveable animalSaveable in animalSaveables)
        {
            // HasAgent is rechecked because the snapshot predates the loop and a shelter may
            // already be taken by an earlier animal.
            MissionTarget shelter = animalTargets.Find(t => !t.HasAgent() && t.TargetType == MissionTarget.EnumTargetType.AnimalShelter);
            if (shelter != null)
            {
                AddController(new AnimalController(animalSaveable, shelter, _lstTarget));
            }
            else
            {
                break;
            }
        }
        // Animals not under training cooldown can be sent to eat; re-querying includes the
        // controllers just created.
        List<AnimalController> animalControllers = GetAllAnimalController().FindAll(c => c.AnimalSaveable != null && !c.AnimalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Training));
        GlobalHelper.Instance.Shuffle(animalControllers);

        List<MissionTarget> feedTargets = animalTargets.FindAll(t => t.TargetType == MissionTarget.EnumTargetType.AnimalEat);
        GlobalHelper.Instance.Shuffle(feedTargets);
        if (feedTargets.Count > 0 && animalControllers.Count > 0)
        {
            // Fills a random number of feeding spots, possibly none. Example: with 4 feed targets,
            // 2 candidates and result 3, candidates 0 and 1 are fed, then the count check breaks
            // before animalControllers[2] is read.
            int result = MBRandom.RandomInt(0, feedTargets.Count);
            for (int i = 0; i < result; i++)
            {
                AnimalController animalController = animalControllers[i];

                animalController.SetAtiveTarget(feedTargets[i], true);

                if (animalControllers.Count == i + 1)
                {
                    break;
                }
            }
        }

        List<AnimalController> animalControllersTrain = GetAllAnimalController().FindAll(c => c.AnimalSaveable != null && c.AnimalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Training));
        GlobalHelper.Instance.Shuffle(animalControllersTrain);

        for (int i = 0; i < animalControllersTrain.Count; i++)
        {
            AnimalController animalController = animalControllersTrain[i];
            MissionTarget trainTarget = animalTargets.Find(t => !t.HasAgent() && t.TargetType == MissionTarget.EnumTargetType.AnimalTraining);
            // The first animal lacking a free training target or an owner agent ends the loop, so
            // the remaining animals stay where they are.
            if (trainTarget != null && animalController.Owner != null)
            {
                animalController.SetRestrictTargetAndTeleport(trainTarget);
            }
            else break;
        }
    }
    public void AddAnimalController(AnimalSaveable animalSaveable)
    {
        List<MissionTarget> targetAvailaible = GetAllMissionTargetAvailaible(EnumAgentType.Animal, MissionTarget.EnumTargetType.AnimalShelter);
        if (targetAvailaible.Count > 0)
            AddController(new AnimalController(animalSaveable, targetAvailaible[0], _lstTarget));
    }

    /// <summary>
    /// Both must be non-null; the controller removes its animal and agent before RemoveController
    /// runs the removal hook and drops it.
    /// </summary>
    public void RemoveAnimalController(AnimalSaveable animalSaveable, bool isFadeOut)
    {
        AnimalController animalController = GetAllAnimalController().Find(c => c.AnimalSaveable == animalSaveable);
        if (animalController != null && animalSaveable != null)
        {
            animalController.RemoveAnimalAndAgent(animalSaveable, isFadeOut);
            RemoveController(animalController);
        }
    }
    /// <summary>
    /// Consumes the caller's list, taking targets[0] for each NoLocation animal and clearing its
    /// flag. Example: 2 targets and 3 flagged animals house the first two, and the third keeps
    /// NoLocation for a later call.
    /// </summary>
    public void TrySetNewShelter(List<MissionTarget> targets)
    {
        if (targets.Count > 0 && _lstController.Count > 0)
        {
            foreach (AnimalController animalController in GetAllAnimalController().FindAll(c => c.AnimalSaveable != null && c.AnimalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.NoLocation)))
            {
                animalController.UpdateRestrictTargetAndSetActive(targets[0]);
                animalController.AnimalSaveable?.RemoveCooldown(AnimalSaveable.EnumAttribut.NoLocation);
                targets.RemoveAt(0);
                if (targets.Count == 0)
                {
                    return;
                }
            }
        }
    }
    public void UpdateAgentName(AnimalSaveable animalSaveable)
    {
        AnimalController animalController = GetAllAnimalController().Find(c => c.AnimalSaveable == animalSaveable);

        animalController?.UpdateAgentInfo(animalSaveable);
    }

    /// <summary>
    /// Nothing changes if no target of that type is free or the animal has no controller.
    /// </summary>
    public void SetAnimalNewRestrictTarget(AnimalSaveable animalSaveable, MissionTarget.EnumTargetType type)
    {
        AnimalController animalController = GetAllAnimalController().Find(c => c.AnimalSaveable == animalSaveable);
        List<MissionTarget> targetAvailaible = GetAllMissionTargetAvailaible(EnumAgentType.Animal, type);
        if (targetAvailaible.Count > 0)
        {
            animalController?.UpdateRestrictTargetAndSetActive(targetAvailaible[0]);
        }
    }
    /// <summary>
    /// A controller in the MountByPlayer state matches even when agent is null or belongs to
    /// another animal; only the first match is notified.
    /// </summary>
    public bool IsPlayerInteractWithAgent(Agent agent, bool isMount)
    {
        foreach (AnimalController animalController in GetAllAnimalController())
        {
            if (animalController.State == EnumState.MountByPlayer || (agent != null && animalController.HasAgent(agent)))
            {
                animalController.SetInteractWithPlayer(agent, isMount);
                return true;
            }
        }
        return false;
    }

    public bool HasAgent(Agent agent) => _lstController.Any(c => c.HasAgent(agent));

    public EntityController GetEntityController(Agent agent) => _lstController.Find(c => c.HasAgent(agent));

    /// <summary>
    /// Rejects invalid controllers and an instance that is already listed.
    /// </summary>
    public void AddController(EntityController entityController)
    {
        if (entityController.IsValid && _lstController.Find(c => c == entityController) == null)
        {
            _lstController.Add(entityController);
        }
    }

    public void RemoveController(EntityController entityController)
    {
        entityController.OnControllerRemoved();
        _lstController.Remove(entityController);
    }

    /// <summary>
    /// Only the first controller holding the target releases it.
    /// </summary>
    public void RemoveControllerTarget(MissionTarget target)
    {
        foreach (EntityController controller in _lstController)
        {
            if (controller.HasTarget(target))
            {
                controller.RemoveTarget(target);
                break;
            }
        }
    }

    public void UpdateAllControllerTick()
    {
        foreach (EntityController controller in _lstController)
        {
            controller.Tick();
        }
    }
    /// <summary>
    /// Any agent kind other than Animal is checked against IsEmployeeTarget; the default None
    /// accepts every target type.
    /// </summary>
    public List<MissionTarget> GetAllMissionTargetAvailaible(EnumAgentType agentType, MissionTarget.EnumTargetType targetType = MissionTarget.EnumTargetType.None)
    {
        return _lstTarget.FindAll(t => !t.HasAgent() && (agentType == EnumAgentType.Animal ? t.IsAnimalTarget : t.IsEmployeeTarget) && (targetType == MissionTarget.EnumTargetType.None || t.TargetType == targetType));
    }
    /// <summary>
    /// Deduplicates by position, so a target whose entity frame matches a registered one is skipped
    /// and the existing object is kept.
    /// </summary>
    public void AddMissionTargets(List<MissionTarget> targets)
    {
        foreach (var target in targets)
        {
            MissionTarget missionTarget = _lstTarget.Find(t => t.HasPosition(target.GameEntity.GetGlobalFrame()));
            if (missionTarget == null)
                _lstTarget.Add(target);
        }
    }


    /// <summary>
    /// A new entity's targets are appended without the position check. For a known entity, only the
    /// targets at registered positions get their point refreshed.
    /// </summary>
    public void OnDynamicGameEnityAdded(DynamicGameEntity dynamicGameEntity, bool isNewEntity)
    {
        if (dynamicGameEntity.HasTargets)
        {
            if (isNewEntity)
                _lstTarget.AddRange(dynamicGameEntity.GetAllMissionTarget());
            else
                UpdateMissionTargets(dynamicGameEntity.GetAllMissionTarget(), false);
            dynamicGameEntity.UpdateMissionTargetPosition();
        }
    }
    public void OnDynamicGameEnityRemoved(DynamicGameEntity dynamicGameEntity)
    {
        if (dynamicGameEntity.HasTargets)
        {
            UpdateMissionTargets(dynamicGameEntity.GetAllMissionTarget(), true);
        }
    }
    private void UpdateMissionTargets(List<MissionTarget> targets, bool isRemove)
    {
        foreach (MissionTarget missionTarget in targets)
        {
            UpdateTarget(missionTarget, isRemove);
        }
    }

    /// <summary>
    /// Scans from the end and acts only on the first target at the same position. On removal, an
    /// occupied target is taken back from its controller, its agent is cleared and the entry is
    /// dropped. No match leaves the pool unchanged.
    /// </summary>
    private void UpdateTarget(MissionTarget missionTarget, bool isRemove)
    {
        for (int i = _lstTarget.Count - 1; i >= 0; i--)
        {
            MissionTarget target = _lstTarget[i];
            if (target.HasPosition(missionTarget.Frame))
            {
                if (isRemove)
                {
                    if (target.HasAgent())
                        RemoveControllerTarget(target);
                    target.RemoveAgent(false);
                    _lstTarget.RemoveAt(i);
                }
                else
                {
                    target.UpdateTargetPoint();
                }
                return;
            }
        }
    }
    /// <summary>
    /// GetAllAnimalController returns a copy, so removing from _lstController inside this loop does
    /// not disturb the enumeration.
    /// </summary>
    public void ClearAllAnimalController()
    {
        foreach (AnimalController animalController in GetAllAnimalController())
        {
            foreach (AccompanyingAgent accompanyingAgent in animalController.AccompanyingAgents)
                accompanyingAgent.Agent.FadeOut(false, false);
            animalController.Owner?.FadeOut(false, false);
            RemoveController(animalController);
        }
    }

    /// <summary>
    /// Unlike RemoveController, this skips OnControllerRemoved and fades no agents.
    /// </summary>
    public void ClearController()
    {
        _lstController.Clear();
        _lstTarget.Clear();
    }
}
