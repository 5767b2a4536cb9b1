/*
 * Hooks the housing feature into the game's module lifecycle. Harmony patches are applied once,
 * when the initial module screen is set up. At game start, only a campaign registers a new
 * HousingBehavior and sets the flag that later mission and game-end hooks rely on. Missions then
 * forward to the behavior's shared instance only when a settlement is current and the mission is
 * not a field battle.
 */
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing
{
    public class SubModule : MBSubModuleBase
    {
        /// <summary>
        /// Stays null until the first call to OnBeforeInitialModuleScreenSetAsRoot creates it.
        /// </summary>
        private Harmony harmony;

        /// <summary>
        /// Set at each game start; OnMissionBehaviorInitialize reads it, so it keeps the last
        /// game's value until the next OnGameStart.
        /// </summary>
        private bool isGameTypeValid = false;

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
        }

        protected override void OnSubModuleUnloaded()
        {
            base.OnSubModuleUnloaded();
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();

            // The null check stops repeated calls to this hook from patching a second time.
            if (harmony == null)
            {
                harmony = new Harmony("Bannerlord.LifeInCalradia_Housing");
                try
                {
                    // A failure while patching is shown as an in-game message instead of stopping
                    // module load.
                    harmony.PatchAll();
                }
                catch (System.Exception ex)
                {
                    InformationManager.DisplayMessage(new InformationMessage(ex.ToString()));
                }
            }
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            isGameTypeValid = game.GameType is Campaign;
            if (isGameTypeValid)
            {
                // The cast relies on the campaign check above, because only a campaign game is
                // handed a CampaignGameStarter here.
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new HousingBehavior());
            }
        }

        public override void OnMissionBehaviorInitialize(Mission mission)
        {
            base.OnMissionBehaviorInitialize(mission);
            // Do not apply on maps or scene without a current settlement
            if (isGameTypeValid && !mission.IsFieldBattle && Settlement.CurrentSettlement != null)
            {
                HousingBehavior.Instance.OnMissionBehaviorInitialize(mission);
            }
        }

        public override void OnGameEnd(Game game)
        {
            // Checks the game type directly instead of using isGameTypeValid.
            if (game.GameType is Campaign)
            {
                HousingBehavior.Instance.OnGameEnd();
            }
        }
    }
}
