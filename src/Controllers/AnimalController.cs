/*
 * Controls one saved animal and the offspring that spawn with it as mission agents, using the
 * shared entity controller for targets and states. The constructor spawns the parent at its
 * restricting target and adds each eligible offspring as an accompanying agent. It then sets up
 * navigation and picks the starting state from whether the parent agent exists. Lookup, info
 * refresh and removal all match an animal by reference, first against the parent field and then
 * against the accompanying list. Name, horse key and baby scale are applied through non-public
 * Agent methods found by reflection, and a method that is not found is skipped.
 */
using System.Collections.Generic;
using System.Reflection;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Controllers
{
    public class AnimalController : EntityController
    {
        public Models.Animals.AnimalSaveable AnimalSaveable;

        public AnimalController(Models.Animals.AnimalSaveable animalSaveable, Models.MissionTarget restrictTarget, List<Models.MissionTarget> targets) : base(EnumAgentType.Animal, restrictTarget, targets)
        {
            this.AnimalSaveable = animalSaveable;

            // Spawning must come before InitializeAgents, which only walks the agents already held
            // in Owner and AccompanyingAgents.
            this.SpawnAllAnimalAtTarget(animalSaveable, restrictTarget);

            this.InitializeAgents();

            // IsValid is true only when the parent agent spawned, and no offspring spawn without
            // it, so a failed spawn leaves the controller in InvalidTarget with no agents.
            if (this.IsValid)
            {
                this.State = EnumState.RestrictTarget;
                this.InitAgentsInfos();
            }
            else this.State = EnumState.InvalidTarget;
        }

        private void InitAgentsInfos()
        {
            this.UpdateAgentInfo(this.Owner, this.AnimalSaveable);

            foreach (var item in this.AccompanyingAgents)
            {
                var animal = item.Entity as Models.Animals.AnimalSaveable;
                if (animal != null)
                {
                    this.UpdateAgentInfo(item.Agent, animal);
                }
            }
        }

        public bool HasAnimal(Models.Animals.AnimalSaveable animalSaveable)
        {
            // This is a reference comparison, so after the parent has been removed (AnimalSaveable
            // set to null), a null argument returns true.
            return this.AnimalSaveable == animalSaveable || this.GetAccompanyingAgentIdx(animalSaveable) != -1;
        }

        private int GetAccompanyingAgentIdx(Models.Animals.AnimalSaveable animalSaveable)
        {
            // Returns -1 when no accompanying entry holds this exact instance, and entries whose
            // Entity is not an AnimalSaveable never match.
            return this.AccompanyingAgents.FindIndex(a =>
            {
                var animal = a.Entity as Models.Animals.AnimalSaveable;
                return animal != null && animal == animalSaveable;
            });
        }

        private void SpawnAllAnimalAtTarget(Models.Animals.AnimalSaveable animalSaveable, Models.MissionTarget target)
        {
            this.Owner = animalSaveable.SpawnAtPoint(target.Frame, false);

            // If the parent fails to spawn, the target slot is not claimed and no offspring are
            // spawned.
            if (this.Owner != null)
            {
                // Claims a slot on the target and makes it the final target, and mounting or
                // removal later releases that slot.
                target.AddAgent();
                this.FinalTarget = target;

                foreach (var item in animalSaveable.GetOffspringsSpawnable())
                {
                    if (item.Animal != null)
                    {
                        // Under a male parent, offspring that have a mother are skipped and only
                        // those without one spawn.
                        if (!animalSaveable.IsFemale && item.Animal.HasMother()) continue;

                        Agent agent = item.Animal.SpawnAtPoint(this.FinalTarget.Frame, true);
                        if (agent != null)
                        {
                            // An offspring whose agent fails to spawn is left out of the list, so
                            // later lookups for it return -1.
                            this.AccompanyingAgents.Add(new AccompanyingAgent(EnumAgentType.Animal, agent, item.Animal));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mounting stops scripted movement and releases the final target slot. Otherwise the
        /// animal waits 5 to 15 seconds before Tick looks for another target.
        /// </summary>
        public void SetInteractWithPlayer(Agent agent, bool isMount)
        {
            if (isMount)
            {
                agent?.DisableScriptedMovement();
                this.State = EnumState.MountByPlayer;
                this.FinalTarget?.RemoveAgent(false);
            }
            else
            {
                this.State = EnumState.Waiting;
                this.ReloadWaitingTime(5, 15);
            }
        }

        public void UpdateAgentInfo(Models.Animals.AnimalSaveable animalSaveable)
        {
            // The parent is checked first and then the accompanying list, and an animal found in
            // neither is ignored.
            if (this.AnimalSaveable == animalSaveable)
            {
                this.UpdateAgentInfo(this.Owner, this.AnimalSaveable);
            }
            else
            {
                int accompIdx = this.GetAccompanyingAgentIdx(animalSaveable);
                if (accompIdx != -1)
                {
                    UpdateAgentInfo(this.AccompanyingAgents[accompIdx].Agent, (Models.Animals.AnimalSaveable)this.AccompanyingAgents[accompIdx].Entity);
                }
            }
        }

        private void UpdateAgentInfo(Agent agent, Models.Animals.AnimalSaveable animalSaveable)
        {
            if (agent != null && animalSaveable != null)
            {
                // The method is looked up on every call, and if it is not found, methodInfo is
                // null and the invoke is skipped.
                var methodInfo = typeof(Agent).GetMethod("SetMountInitialValues", BindingFlags.NonPublic | BindingFlags.Instance);
                methodInfo?.Invoke(agent, new object[] { new TaleWorlds.Localization.TextObject(animalSaveable.Name), animalSaveable.HorseCreationKey });


                // Baby animals are also scaled down to 0.7 after their mount values are set.
                if (animalSaveable.IsBaby)
                {
                    methodInfo = typeof(Agent).GetMethod("SetInitialAgentScale", BindingFlags.NonPublic | BindingFlags.Instance);
                    methodInfo?.Invoke(agent, new object[] { .7f });
                }
            }
        }

        /// <summary>
        /// Removing the parent releases its target slot and clears Owner, which makes IsValid
        /// false. Removing an offspring fades out only that agent and drops its entry.
        /// </summary>
        public void RemoveAnimalAndAgent(Models.Animals.AnimalSaveable animalSaveable, bool isFadeOut)
        {
            if (this.AnimalSaveable == animalSaveable)
            {
                this.FinalTarget?.RemoveAgent(true);

                if (isFadeOut)
                {
                    // A parent that failed to spawn has no agent to fade out.
                    this.Owner?.FadeOut(false, false);
                }

                this.Owner = null;
                this.AnimalSaveable = null;
            }
            else
            {
                int accompIdx = this.GetAccompanyingAgentIdx(animalSaveable);
                if (accompIdx != -1)
                {
                    if (isFadeOut)
                    {
                        this.AccompanyingAgents[accompIdx].Agent.FadeOut(false, false);
                    }

                    this.AccompanyingAgents.RemoveAt(accompIdx);
                }
            }

            // FinalTarget is cleared only once neither the parent nor any offspring remains, so a
            // removed parent with offspring still present keeps the target.
            if (this.AnimalSaveable == null && this.AccompanyingAgents.Count == 0)
            {
                this.FinalTarget = null;
            }
        }


        /// <summary>
        /// After the base clears the target and sets Waiting, losing an AnimalShelter target gives
        /// the parent, if any, a NoLocation cooldown.
        /// </summary>
        public override void RemoveTarget(Models.MissionTarget target)
        {
            base.RemoveTarget(target);

            if (target.TargetType == Models.MissionTarget.EnumTargetType.AnimalShelter)
            {
                this.AnimalSaveable?.AddCooldown(Models.Animals.AnimalSaveable.EnumAttribut.NoLocation);
            }
        }

        /// <summary>
        /// Clears HasSpawn on the parent, if present, and on every accompanying animal.
        /// </summary>
        public void ResetSpawn()
        {
            if (this.AnimalSaveable != null)
            {
                this.AnimalSaveable.HasSpawn = false;
            }

            foreach (var item in AccompanyingAgents)
            {
                var animal = item.Entity as Models.Animals.AnimalSaveable;
                if (animal != null)
                {
                    animal.HasSpawn = false;
                }
            }
        }
    }
}
