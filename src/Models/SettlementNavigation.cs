/*
 * Tracks the player's movement between locations inside a settlement so the right spawn point tag
 * can be chosen. UpdateContext records the settlement type and the previous and next location ids
 * from the game menu manager. SetCurrentLocation records where the player is and whether it is
 * indoors. SetNextPassageNumber keeps the numeric suffix of the passage's spawn tag.
 * GetSpawnCurrentPoint combines these values, so they need to be set before it is called.
 */
using SandBox.Objects;
using LifeInCalradia_Housing.Helpers;
using System.Linq;

using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Engine;

namespace LifeInCalradia_Housing.Models
{
    public class SettlementNavigation
    {
        public string PreviousLocationId { get; private set; } = string.Empty;
        public string CurrentLocationId { get; private set; } = string.Empty;
        public string NextLocationId { get; private set; } = string.Empty;
        /// <summary>
        /// Holds the last underscore-separated part of a passage's spawn tag. It keeps its old
        /// value when a passage has no such tag.
        /// </summary>
        public string NextPassagePointNumber { get; private set; } = string.Empty;
        public bool IsTown { get; private set; }
        public bool IsVillage { get; private set; }
        public bool IsCastle { get; private set; }
        public bool IsIndoor { get; private set; }

        public SettlementNavigation()
        {
        }

        public void UpdateContext(GameMenuManager gameMenuManager, Settlement settlement)
        {
            IsTown = settlement.IsTown;
            IsVillage = settlement.IsVillage;
            IsCastle = settlement.IsCastle;

            // A missing menu location becomes an empty string, which makes HasPreviousLocation and
            // HasNextLocation return false.
            PreviousLocationId = gameMenuManager.PreviousLocation?.StringId ?? string.Empty;
            NextLocationId = gameMenuManager.NextLocation?.StringId ?? string.Empty;
        }

        public void SetCurrentLocation(Location location)
        {
            CurrentLocationId = location.StringId;
            IsIndoor = location.IsIndoor;
        }

        public bool IsCivilianMission()
        {
            // Civilian equipment is decided per settlement type by the matching setting.
            return (IsVillage && Settings.CivilianEquipmentInVillage || IsTown && Settings.CivilianEquipmentInTown || IsCastle && Settings.CivilianEquipmentInCastle);
        }

        public bool HasLocation()
        {
            return HasPreviousLocation() || HasNextLocation();
        }

        public bool HasPreviousLocation()
        {
            return !string.IsNullOrEmpty(PreviousLocationId);
        }

        public bool HasNextLocation()
        {
            return !string.IsNullOrEmpty(NextLocationId);
        }

        public bool IsCurrentLocationCenter()
        {
            return GlobalHelper.IsLocationCenter(CurrentLocationId);
        }

        public bool IsNextLocationHouse()
        {
            return GlobalHelper.IsLocationHouse(NextLocationId);
        }

        public bool IsNextLocationCenter()
        {
            return GlobalHelper.IsLocationCenter(NextLocationId);
        }

        /// <summary>
        /// True only when heading to a center from a house.
        /// </summary>
        public bool IsPreviousLocationHouse()
        {
            return IsNextLocationCenter() && GlobalHelper.IsLocationHouse(PreviousLocationId);
        }

        public string GetPreviousPlayerSpawnTag()
        {
            // Example: previous id "house_1" with point number "2" gives "spawn_player_house_1_2".
            // When the player is not coming from a house into a center, the result is empty.
            return IsPreviousLocationHouse() ? "spawn_player_" + PreviousLocationId + "_" + NextPassagePointNumber : string.Empty;
        }

        public void SetNextPassageNumber(PassageUsePoint passageUsePoint)
        {
            // A passage counts only when it leads somewhere the player may enter. The first tag
            // containing "spawn_player" is used, so "spawn_player_3" stores "3".
            if (passageUsePoint.ToLocation != null && passageUsePoint.ToLocation.CanPlayerEnter())
            {
                string spawnPlayerTag = passageUsePoint.GameEntity.Tags.FirstOrDefault((string t) => t.Contains("spawn_player"));
                if (!string.IsNullOrEmpty(spawnPlayerTag))
                {
                    string[] array = spawnPlayerTag.Split('_');
                    NextPassagePointNumber = array[array.Length - 1];
                }
            }
        }

        public string GetSpawnCurrentPoint()
        {
            if (!string.IsNullOrEmpty(NextPassagePointNumber))
            {
                // Indoors the tag is "spawn_player_" plus the number, for example
                // "spawn_player_3". Outdoors it is the previous-house tag, which can be empty.
                return IsIndoor ? "spawn_player_" + NextPassagePointNumber : GetPreviousPlayerSpawnTag();
            }
            return string.Empty;
        }
    }
}
