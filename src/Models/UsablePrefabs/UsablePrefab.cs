/*
 * Base for placed objects the player can use. While visible on a side that is neither client nor
 * replay, it scans its standing points each tick; when it finds a main-agent user, it records that
 * agent, calls the derived OnUsePrefab and raises OnUsed. While AgentUsingPrefab is set no new use
 * is detected, until StopUsingPrefab clears it. The interaction prompt and the description are
 * both built from NameDisplay.
 */
using LifeInCalradia_Housing.Helpers;
using System;
using SandBox.AI;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public abstract class UsablePrefab : UsableMachine
    {
        /// <summary>
        /// Template shared by every prompt; it is copied before filling so that variables set for
        /// one call do not carry over to the next.
        /// </summary>
        public readonly TextObject TextAction = new TextObject("{=M7eX3PLS}{KEY}{OPEN}{USABLE_NAME}");

        public string NameDisplay = string.Empty;

        private bool _isVisible = true;

        public Agent AgentUsingPrefab = null;

        public event EventHandler OnUsed;

        public abstract void OnUsePrefab();

        protected override void OnInit()
        {
            base.OnInit();

            SetScriptComponentToTick(GetTickRequirement());
            MakeVisibilityCheck = false;
            // Starts from the entity's real visibility, parents included, instead of the field's
            // true default.
            _isVisible = base.GameEntity.IsVisibleIncludeParents();
        }

        public bool IsStandingPointAvailableForAgent(Agent agent)
        {
            return agent.IsMainAgent;
        }

        public void SetVisibility(bool visible)
        {
            this._isVisible = visible;
            // Hiding also stops ticking, so a hidden prefab cannot detect a user.
            this.SetScriptComponentToTick(visible ? this.GetTickRequirement() : ScriptComponentBehavior.TickRequirement.None);
            this.SetVisibleSynched(visible, !visible);
        }

        public override TaleWorlds.Engine.ScriptComponentBehavior.TickRequirement GetTickRequirement()
        {
            // Only sides that are neither client nor replay tick every frame; clients fall back to
            // the base requirement.
            if (!GameNetwork.IsClientOrReplay)
            {
                return ScriptComponentBehavior.TickRequirement.Tick;
            }

            return base.GetTickRequirement();
        }

        public override UsableMachineAIBase CreateAIBehaviorObject()
        {
            return new UsablePlaceAI(this);
        }

        protected override void OnTick(float dt)
        {
            if (!_isVisible) return;

            base.OnTick(dt);
            if (GameNetwork.IsClientOrReplay)
            {
                return;
            }

            // Once an agent is recorded, no new use is detected.
            if (this.AgentUsingPrefab == null)
            {
                foreach (StandingPoint item in base.StandingPoints)
                {
                    if (!item.HasUser) continue;

                    Agent agent = item.UserAgent;
                    if (!item.IsDeactivated && agent != null && GlobalHelper.IsMainAgent(agent))
                    {
                        this.AgentUsingPrefab = agent;
                        this.OnUsePrefab();
                        this.OnUsed?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string GetKeyAction()
        {
            return HyperlinkTexts.GetKeyHyperlinkText(HotKeyManager.GetHotKeyId("CombatHotKeyCategory", 13));
        }

        private TextObject GetUsableTextObject(bool addKeyInteraction, bool addOpen)
        {
            // With both flags the text is the key hyperlink, a space, the open word, a space and
            // then NameDisplay; with neither it is NameDisplay alone.
            TextObject textAction = this.TextAction.CopyTextObject();
            textAction.SetTextVariable("KEY", addKeyInteraction ? $"{this.GetKeyAction()} " : string.Empty);
            textAction.SetTextVariable("OPEN", addOpen ? $"{GameTexts.FindText("w_open")} " : string.Empty);
            textAction.SetTextVariable("USABLE_NAME", this.NameDisplay);
            return textAction;
        }

        public override TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject)
        {
            return GetUsableTextObject(true, true);
        }

        public override string GetDescriptionText(GameEntity gameEntity = null)
        {
            return GetUsableTextObject(false, false).ToString();
        }

        public void StopUsingPrefab()
        {
            // Makes the agent stop using the object and clears the field, so detection resumes on
            // the next tick.
            this.AgentUsingPrefab?.StopUsingGameObject();
            this.AgentUsingPrefab = null;
        }
    }
}
