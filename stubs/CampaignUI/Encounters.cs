// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: player encounter and location encounter (opening a location's mission).
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;

namespace TaleWorlds.CampaignSystem.Encounters;

public partial class PlayerEncounter
{
    private LocationEncounter _locationEncounter;

    public static PlayerEncounter Current { get; set; }

    public static LocationEncounter LocationEncounter
    {
        get => Current?._locationEncounter;
        set => (Current ??= new PlayerEncounter())._locationEncounter = value;
    }
}

public partial class LocationEncounter
{
    public LocationEncounter(Settlement settlement) => Settlement = settlement;

    public Settlement Settlement { get; }
    public List<AccompanyingCharacter> CharactersAccompanyingPlayer { get; } = new List<AccompanyingCharacter>();
    public Location OpenedMissionLocation { get; private set; }
    public Location OpenedMissionPreviousLocation { get; private set; }

    // BeforeMissionOpened is raised while the menu's next and previous locations are still set; an indoor location
    // opens through CampaignMission.OpenIndoorMission, any other as a settlement mission in its scene.
    public void CreateAndOpenMissionController(Location nextLocation, Location previousLocation = null)
    {
        OpenedMissionLocation = nextLocation;
        OpenedMissionPreviousLocation = previousLocation;
        CampaignEvents.BeforeMissionOpenedEvent.Invoke();
        if (nextLocation.IsIndoor)
            CampaignMission.OpenIndoorMission(nextLocation.GetSceneName(0), 0, nextLocation, null);
        else
            CampaignMission.OpenSettlementMission(nextLocation.GetSceneName(0), 0, nextLocation);
    }
}
