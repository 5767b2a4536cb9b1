/*
 * Routes mission events to the animal husbandry properties handed in when the behavior was
 * created. The constructor keeps only the PropertyBoxAnimalHusbandry entries of the property list.
 * Hits that leave an agent at or below zero health are offered to those boxes one by one, and so
 * are the player's mount and dismount events, until a box reports that it handled the agent. The
 * list is emptied when the mission ends.
 */
using LifeInCalradia_Housing.Models.Properties;
using System.Collections.Generic;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Missions
{
	/// <summary>
	///		Wird beim starten eines Missions gestartet. Beim Aufruf im Mission System.
	/// </summary>
    public class AnimalMission : MissionBehavior
    {
        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Other;

        /// <summary>
        /// Filled once by the constructor and cleared in OnEndMission; every handler walks it in
        /// insertion order.
        /// </summary>
        private List<PropertyBoxAnimalHusbandry> _lstAnimalHusbandry = new List<PropertyBoxAnimalHusbandry>();

        public AnimalMission(List<Property> properties)
        {
            foreach (var item in properties)
            {
                // Properties of any other type are skipped, so a list without husbandry boxes
                // leaves the behavior with nothing to do.
                if (item is PropertyBoxAnimalHusbandry animalHusbandry)
                {
                    _lstAnimalHusbandry.Add(animalHusbandry);
                }
            }
        }

        /// <summary>
        ///     Um Agent wenn er getötet wird aus der Animalliste der HusbandryStall zu entfernen.
        ///     und damit auch aus dem Mission.
        /// </summary>
        /// <param name="affectedAgent">Hurt Agent</param>
        /// <param name="affectorAgent">the Killer</param>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            // Only hits that bring health to zero or below count; an animal that survives the hit
            // is ignored.
            if (affectedAgent.Health <= 0f)
            {
                foreach (PropertyBoxAnimalHusbandry item in _lstAnimalHusbandry)
                {
                    // The first box that returns true claims the kill, and later boxes are not
                    // asked about the same agent.
                    if (item.IsAgentKillOnProperty(affectedAgent, affectorAgent))
                    {
                        break;
                    }
                }
            }
        }

        private void OnPlayerInteractWithAgent(Agent agent)
        {
            foreach (PropertyBoxAnimalHusbandry item in _lstAnimalHusbandry)
            {
                // The second argument tells the box whether there is an agent at all, since the
                // caller may pass a null MountAgent.
                if (item.IsPlayerInteractWithAgentProperty(agent, agent != null))
                {
                    break;
                }
            }
        }

        public override void OnAgentMount(Agent agent)
        {
            base.OnAgentMount(agent);
            // Mount and dismount both pass the rider's MountAgent rather than the rider itself.
            OnPlayerInteractWithAgent(agent.MountAgent);
        }

        public override void OnAgentDismount(Agent agent)
        {
            base.OnAgentDismount(agent);
            OnPlayerInteractWithAgent(agent.MountAgent);
        }

        protected override void OnEndMission()
        {
            base.OnEndMission();
            _lstAnimalHusbandry.Clear();  
        }
    }
}
