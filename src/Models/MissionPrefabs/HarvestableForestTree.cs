/*
 * Lets a forest tree be chopped for wood with an axe or hatchet, applies a penalty for cutting on
 * land the player neither owns nor has access to, and makes the tree fall once it runs out. OnHit
 * checks the hit, harvests through the base class, applies the illegal-harvest rule and, when
 * RemainingCount reaches zero, calls OnDestroy to start the fall. From then on the tick calls Fall
 * every frame with growing speed until the tilt passes 90 degrees. OnGroundTouch then stops the
 * fall and fades the tree out.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using System;
using System.Collections.Generic;
using System.Numerics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class HarvestableForestTree : HarvestablePrefab
    {
        /// <summary>
        /// Fall state shared by OnDestroy, the tick and OnGroundTouch.
        /// </summary>
        private bool _isFall = false;
        private float _fallSpeed = 0;
        private Vec3 _fallDirection = Vec3.Invalid;

        public HarvestableForestTree()
        {
        }

        public override ScriptComponentBehavior.TickRequirement GetTickRequirement()
        {
            // Outside clients and replays the tree always ticks, so Fall can run.
            if (!GameNetwork.IsClientOrReplay) return TickRequirement.Tick;
            return base.GetTickRequirement();
        }

        protected override void OnInit()
        {
            HarvestSoundId = "event:/mission/combat/impact/missile/mud";
            SetScriptComponentToTick(GetTickRequirement());
            // HasValidWeapon also matches these as substrings, so any item id containing "axe" or
            // "hatchet" counts.
            ToolsAuthorized = new List<string> { "axe", "hatchet" };
        }

        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            if (_isFall) Fall(dt);
        }

        public override bool CanBeHit(Agent attackerAgent, MissionWeapon weapon)
        {
            // On top of the base checks, only trees whose saved state is an empty-harvestable
            // entry with CanBeHarvest set can be cut.
            return HarvestableSaveable is GameEntityHarvestableEmptySaveable { CanBeHarvest: true } && base.CanBeHit(attackerAgent, weapon);
        }

        protected override bool OnHit(Agent attackerAgent, int damage, Vec3 impactPosition, Vec3 impactDirection, in MissionWeapon weapon, ScriptComponentBehavior attackerScriptComponentBehavior, out bool reportDamage)
        {
            if (CanBeHit(attackerAgent, weapon))
            {
                if (RemainingCount > 0)
                {
                    // A hit yields wood only when the 40 roll succeeds and the tool is authorized.
                    // Every other hit does nothing.
                    if (GlobalHelper.Instance.GetRandomBool(40) && HasValidWeapon(weapon))
                    {
                        Harvest();
                        // Owned land or temporary access makes the cut legal. A tree with no
                        // property counts as illegal, but ApplyIllegalHarvest acts only on forest
                        // properties.
                        bool isPlayerProperty = HarvestableSaveable?.Property is not null && (HarvestableSaveable.Property.IsPlayerOwner || HarvestableSaveable.Property.HasState(Property.EnumState.TemporaryAccess));
                        if (!isPlayerProperty)
                        {
                            ApplyIllegalHarvest();
                        }

                        if (RemainingCount <= 0)
                        {
                            OnDestroy(impactDirection);
                        }
                    }
                }
            }

            // Hits never report damage, whatever happened above.
            reportDamage = false;
            return false;
        }

        private void ApplyIllegalHarvest()
        {
            if (HarvestableSaveable?.Property is PropertyForest illegalPropertyForest)
            {
                // The first illegal cut only flags the forest and warns. Each later cut lowers
                // relation by 1 with every notable of the settlement.
                if (illegalPropertyForest.HasIllegalHarvest)
                {
                    foreach (Hero notable in illegalPropertyForest.SettlementHousing.Settlement.Notables)
                    {
                        GlobalHelper.ChangeRelationWhithHero(notable, -1);
                    }
                }
                else
                {
                    illegalPropertyForest.HasIllegalHarvest = true;
                    TextHelper.DisplayMessage(new TextObject("{=SrVsdWaH}Illegal harvest! Buy an access or your relation with Notalbes will decrease").ToString(), false);
                }
            }
        }

        private void OnDestroy(Vec3 impactDirection)
        {
            _isFall = true;
            _fallSpeed = 0.00f;
            _fallDirection = impactDirection;
            GameEntity.SetPhysicsState(false, true);
            SoundEvent soundEvent = SoundEvent.CreateEvent(SoundEvent.GetEventIdFromString("event:/mission/siege/door/open"), Mission.Current.Scene);
            soundEvent.PlayInPosition(GameEntity.GlobalPosition);
        }

        private void Fall(float dt)
        {
            TaleWorlds.Library.MatrixFrame frame = GameEntity.GetGlobalFrame();
            // Both branches negate y, so the tree tips along (x, -y, z) of the impact. For
            // example, (0.6, 0.8, 0) becomes (0.6, -0.8, 0), which is already unit length.
            Vector3 direction = new Vector3(_fallDirection.x, _fallDirection.y > 0 ? -_fallDirection.y : Math.Abs(_fallDirection.y), _fallDirection.z);
            Vector3 directionNormalized = Vector3.Normalize(direction);

            // The step grows exponentially with _fallSpeed, which rises by 0.018 per tick. At
            // speed 0 and dt 0.016 the step is 0.0004. After 100 ticks the speed is 1.8, and the
            // step is about six times larger.
            float rotationValue = 0.025f * (float)Math.Exp(_fallSpeed) * dt;
            float rotationX = rotationValue * directionNormalized.X;
            float rotationY = rotationValue * directionNormalized.Y;

            frame.rotation.RotateAboutForward(rotationX);
            frame.rotation.RotateAboutSide(rotationY);
            GameEntity.SetGlobalFrame(ref frame);

            var eulerAngles = GlobalHelper.ConvertToDegree(frame);
            // This amounts to |y| > 90 degrees on the converted angles, which ends the fall.
            if ((eulerAngles.y < 0 && eulerAngles.y < -90f) || (eulerAngles.y > 0 && eulerAngles.y > 90f))
            {
                OnGroundTouch();
            }

            _fallSpeed += 0.018f;
        }

        private void OnGroundTouch()
        {
            // Clearing the flag keeps OnTick from calling Fall again.
            _isFall = false;
            SoundEvent soundEvent = SoundEvent.CreateEvent(SoundEvent.GetEventIdFromString("event:/mission/siege/generic/wood_destroy"), Mission.Current.Scene);
            soundEvent.PlayInPosition(GameEntity.GlobalPosition);
            GameEntity.FadeOut(2f, true);
        }
    }
}
