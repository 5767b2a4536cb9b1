/*
 * Connects the campaign location flow to the mod's missions. The game menu feeds Navigation and
 * can open a village location. InitMissions then marks the mission valid, records whether it is
 * new or continuing, and adds an indoor or outdoor mission behavior. The player and companion
 * spawn hooks read that state to choose civilian or battle equipment and whether to spawn horses.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models;
using System.Collections.Generic;
using System.Reflection;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;

namespace LifeInCalradia_Housing.Handlers
{
    public partial class MissionHandler
    {
        public enum EnumMissionState
        {
            None,
            NewMission,
            ContinuingMission
        }

        public bool IsValidMission = false;
        /// <summary>
        /// One Navigation instance is passed by reference to each LocationMission or OutdoorMission
        /// created here, so they share its context.
        /// </summary>
        public readonly SettlementNavigation Navigation = new();
        public readonly List<HorseSpawn> HorsesSpawn = new();
        public EnumMissionState MissionState = EnumMissionState.None;

        public MissionHandler() { }

        /// <summary>
        /// Returns null when there is no current mission or when it has no PropertyMission
        /// behavior.
        /// </summary>
        public PropertyMission GetPropertyMission()
        {
            return TaleWorlds.MountAndBlade.Mission.Current?.GetMissionBehavior<PropertyMission>();
        }

        public void UpdateNavigation(TaleWorlds.CampaignSystem.GameMenus.GameMenuManager gameMenuManager, TaleWorlds.CampaignSystem.Settlements.Settlement settlement)
        {
            Navigation.UpdateContext(gameMenuManager, settlement);
        }

        public void CheckAndOpenNextLocation(TaleWorlds.CampaignSystem.GameMenus.GameMenuManager gameMenuManager)
        {

            if (Navigation.IsVillage)
            {
                CheckOpenVillageMission(gameMenuManager);
            }
        }

        /// <summary>
        /// The game opens a pending NextLocation only for towns and castles, so in a village the
        /// mission is opened here, then the pending locations are cleared as the game does.
        /// </summary>
        private void CheckOpenVillageMission(GameMenuManager gameMenuManager)
        {
            if (gameMenuManager.NextLocation != null)
            {
                PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(gameMenuManager.NextLocation, gameMenuManager.PreviousLocation);
                gameMenuManager.NextLocation = null;
                gameMenuManager.PreviousLocation = null;
            }
        }

        /// <summary>
        /// Does nothing unless the campaign mission has a location. The state is read from
        /// Navigation.HasLocation() after the current location is set. An indoor location gets
        /// LocationMission, and any other location gets OutdoorMission.
        /// </summary>
        public void InitMissions(Mission mission, SettlementHousing settlementHousing)
        {
            if (CampaignMission.Current?.Location != null)
            {
                IsValidMission = true;
                Navigation.SetCurrentLocation(CampaignMission.Current.Location);
                MissionState = Navigation.HasLocation() ? EnumMissionState.ContinuingMission : EnumMissionState.NewMission;
                if (CampaignMission.Current.Location.IsIndoor)
                {
                    mission.AddMissionBehavior(new LocationMission(mission, Navigation, CampaignMission.Current.Location, settlementHousing));
                }
                else
                {
                    mission.AddMissionBehavior(new OutdoorMission(mission, Navigation, CampaignMission.Current.Location, settlementHousing));
                }
            }
        }

        /// <summary>
        /// In a mission that is not valid, the ref flags keep the values the game passed in.
        /// Otherwise the equipment type follows Navigation, and a horse is allowed only when
        /// CanSpawnHorse passes and the chosen equipment set actually has a horse.
        /// </summary>
        public void OnSpawnPlayer(ref bool civilianEquipment, ref bool noHorses, ref bool noWeapon, ref bool wieldInitialWeapons, ref bool isStealth, ref string spawnTag)
        {
            if (IsValidMission)
            {
                civilianEquipment = Navigation.IsCivilianMission();
                bool canSpawnHorse = CanSpawnHorse();
                if (canSpawnHorse)
                {
                    Equipment equipment = civilianEquipment ? Hero.MainHero.CivilianEquipment : Hero.MainHero.BattleEquipment;
                    canSpawnHorse = !equipment.Horse.IsEmpty;
                }
                noHorses = !canSpawnHorse;
            }
        }

        public void OnSpawnCompanion(ref TaleWorlds.CampaignSystem.Settlements.Locations.LocationCharacter locationCharacter, ref MatrixFrame spawnPointFrame, ref bool noHorses)
        {
            if (IsValidMission)
            {
                // Sets the UseCivilianEquipment property's backing field by reflection. If the
                // field is not found, the ?. skips the write without an error.
                typeof(TaleWorlds.CampaignSystem.Settlements.Locations.LocationCharacter).GetField("<UseCivilianEquipment>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(locationCharacter, Navigation.IsCivilianMission());
                bool canSpawnHorse = CanSpawnHorse();
                if (canSpawnHorse)
                {
                    // The companion must be a hero, because HeroObject is dereferenced to pick its
                    // equipment set.
                    Equipment equipment = Navigation.IsCivilianMission() ? locationCharacter.Character.HeroObject.CivilianEquipment : locationCharacter.Character.HeroObject.BattleEquipment;
                    canSpawnHorse = !equipment.Horse.IsEmpty;
                }
                noHorses = !canSpawnHorse;
            }
        }

        /// <summary>
        /// Allows horses only for a new, outdoor mission. In a village this is always allowed,
        /// while a town or castle needs its setting turned on. For example, a new outdoor town
        /// mission with ActiveHorseInTown off gives no horse, and a continuing mission never gives
        /// one.
        /// </summary>
        private bool CanSpawnHorse()
        {
            return MissionState == EnumMissionState.NewMission && !Navigation.IsIndoor && ((Navigation.IsTown && Settings.ActiveHorseInTown) || Navigation.IsVillage || (Navigation.IsCastle && Settings.ActiveHorseInCastle));
        }
    }
}
