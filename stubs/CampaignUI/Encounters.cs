// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: player encounter and location encounter.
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

    public void CreateAndOpenMissionController(Location nextLocation, Location previousLocation = null)
    {
        OpenedMissionLocation = nextLocation;
        OpenedMissionPreviousLocation = previousLocation;
    }
}
