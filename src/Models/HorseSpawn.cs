/*
 * Captures what is needed to spawn a rider's horse again: the rider's character id, the horse and
 * harness items from the rider's spawn equipment, the mount's creation key, and its position and
 * facing. UpdatePosition refreshes the position and facing from the live mount agent.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models
{
    public class HorseSpawn
    {
        public string RiderStringId { get; set; } = string.Empty;
        public ItemObject Horse { get; set; }
        public ItemObject Harness { get; set; }
        public Vec3 Position { get; set; }
        public Vec2 Direction { get; set; }
        public string HorseCreationKey { get; set; } = string.Empty;
        public Agent? HorseAgent { get; set; }

        /// <summary>
        /// MountAgent is read without a null check, so the rider must be mounted when this
        /// constructor runs.
        /// </summary>
        public HorseSpawn(Agent agentRider)
        {
            EquipmentElement horse = agentRider.SpawnEquipment.Horse;
            EquipmentElement harness = agentRider.SpawnEquipment.GetEquipmentFromSlot(EquipmentIndex.HorseHarness);

            HorseAgent = agentRider.MountAgent;
            RiderStringId = agentRider.Character.StringId;

            Horse = horse.Item;
            Harness = harness.Item;
            HorseCreationKey = HorseAgent.HorseCreationKey;

            Position = HorseAgent.Position;

            Direction = HorseAgent.GetTargetDirection().AsVec2;
        }

        public void UpdatePosition()
        {
            // Once HorseAgent is null, this does nothing and the last stored values stay.
            if (HorseAgent == null) return;

            Position = HorseAgent.Position;

            MatrixFrame frame = HorseAgent.Frame;
            // The forward vector is levelled with Z kept up, so a tilted horse still gives its
            // heading.
            frame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

            Direction = frame.rotation.f.AsVec2;
        }
    }
}
