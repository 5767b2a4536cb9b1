// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: locations (scenes, characters, passages), location characters and the location complex.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Settlements.Locations;

public partial class Location
{
    private readonly string[] _sceneNames;
    private readonly List<LocationCharacter> _characters = new List<LocationCharacter>();
    private readonly List<Location> _passages = new List<Location>();

    /// <summary>
    /// doorName, prosperityMax, playerCanSee and aiCanExit are accepted but never stored in this
    /// stub, while the game's Location keeps them.
    /// </summary>
    public Location(string stringId, TextObject name, TextObject doorName, int prosperityMax, bool isIndoor, bool canBeReserved,
        string playerCanEnter, string playerCanSee, string aiCanExit, string aiCanEnter, string[] sceneNames, LocationComplex locationComplex)
    {
        StringId = stringId;
        Name = name;
        IsIndoor = isIndoor;
        CanBeReserved = canBeReserved;
        PlayerCanEnter = playerCanEnter;
        AiCanEnter = aiCanEnter;
        _sceneNames = sceneNames ?? new string[0];
        OwnerComplex = locationComplex;
    }

    public string StringId { get; }
    public TextObject Name { get; private set; }
    public bool IsIndoor { get; }
    public bool CanBeReserved { get; private set; }
    public string PlayerCanEnter { get; }
    public string AiCanEnter { get; }
    public LocationComplex OwnerComplex { get; internal set; }
    public IReadOnlyList<Location> Passages => _passages;

    public int GetSceneCount() => _sceneNames.Count(s => !string.IsNullOrEmpty(s));

    // The scene of an upgrade level; a level past the last scene keeps the last one.
    public string GetSceneName(int upgradeLevel)
    {
        if (_sceneNames.Length == 0)
        {
            return string.Empty;
        }
        return _sceneNames[Math.Max(0, Math.Min(upgradeLevel, _sceneNames.Length - 1))] ?? string.Empty;
    }

    public void AddCharacter(LocationCharacter locationCharacter)
    {
        if (locationCharacter != null && !_characters.Contains(locationCharacter))
        {
            _characters.Add(locationCharacter);
        }
    }

    public bool ContainsCharacter(LocationCharacter locationCharacter) => _characters.Contains(locationCharacter);

    public IEnumerable<LocationCharacter> GetCharacterList() => _characters.ToList();

    public void RemoveAllCharacters() => _characters.Clear();

    public bool CanPlayerEnter() => CheckCondition(PlayerCanEnter, null);

    public Location GetPassageToLocation(string locationId) => _passages.FirstOrDefault(l => l.StringId == locationId);

    /// <summary>
    /// This stub ignores doorName, while the game's ReserveLocation also sets the location's door
    /// name.
    /// </summary>
    public void ReserveLocation(TextObject locationName, TextObject doorName)
    {
        Name = locationName;
    }

    // A condition is "CanAlways", "CanNever", or "Namespace.Type.Method" naming a static bool method taking
    // (LocationCharacter, Location); an empty or unresolved condition lets the character in.
    private bool CheckCondition(string condition, LocationCharacter locationCharacter)
    {
        if (string.IsNullOrEmpty(condition) || condition == "CanAlways")
        {
            return true;
        }
        if (condition == "CanNever")
        {
            return false;
        }
        int dot = condition.LastIndexOf('.');
        if (dot <= 0)
        {
            return true;
        }
        string typeName = condition.Substring(0, dot);
        string methodName = condition.Substring(dot + 1);
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            MethodInfo method = assembly.GetType(typeName, false)?.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(LocationCharacter), typeof(Location) }, null);
            if (method != null && method.ReturnType == typeof(bool))
            {
                return (bool)method.Invoke(null, new object[] { locationCharacter, this });
            }
        }
        return true;
    }

    internal void AddPassageTo(Location location)
    {
        if (location != null && location != this && !_passages.Contains(location))
        {
            _passages.Add(location);
        }
    }

    public override string ToString() => StringId;
}

public partial class LocationCharacter
{
    // Host side: a character placed in a location.
    public LocationCharacter(CharacterObject character, string spawnTag = null,
        CharacterRelations characterRelation = CharacterRelations.Neutral, bool useCivilianEquipment = true)
    {
        Character = character;
        SpawnTag = spawnTag;
        CharacterRelation = characterRelation;
        UseCivilianEquipment = useCivilianEquipment;
    }

    public CharacterObject Character { get; }
    public string SpawnTag { get; }
    public CharacterRelations CharacterRelation { get; }
    public bool UseCivilianEquipment { get; }
}

public partial class AccompanyingCharacter
{
    public AccompanyingCharacter(LocationCharacter locationCharacter, bool isFollowingPlayerAtMissionStart = false)
    {
        LocationCharacter = locationCharacter;
        IsFollowingPlayerAtMissionStart = isFollowingPlayerAtMissionStart;
    }

    public LocationCharacter LocationCharacter { get; }
    public bool IsFollowingPlayerAtMissionStart { get; }
    // The rule set by AllowEntranceToLocations; none allows no location.
    public Func<Location, bool> CanEnterLocation { get; private set; }

    public void AllowEntranceToLocations(Func<Location, bool> predicate) => CanEnterLocation = predicate;

    public bool CanEnter(Location location) => CanEnterLocation != null && CanEnterLocation(location);
}

public partial class LocationComplex
{
    private readonly List<Location> _locations = new List<Location>();

    public static LocationComplex Current { get; set; }

    public IEnumerable<Location> GetListOfLocations() => _locations.ToList();

    public Location GetLocationWithId(string id) => _locations.FirstOrDefault(l => l.StringId == id);

    // Host side: adds a location to the complex (a location id appears once).
    public void AddLocation(Location location)
    {
        if (location != null && !_locations.Contains(location) && GetLocationWithId(location.StringId) == null)
        {
            _locations.Add(location);
            location.OwnerComplex = this;
        }
    }

    // Links two locations both ways, adding either to the complex when it is not there yet.
    public void AddPassage(Location firstLocation, Location secondLocation)
    {
        AddLocation(firstLocation);
        AddLocation(secondLocation);
        firstLocation?.AddPassageTo(secondLocation);
        secondLocation?.AddPassageTo(firstLocation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LocationCharacter FindCharacter(IAgent agent)
    {
        if (agent?.Character == null)
        {
            return null;
        }
        foreach (Location location in _locations)
        {
            foreach (LocationCharacter locationCharacter in location.GetCharacterList())
            {
                if (locationCharacter.Character == agent.Character)
                {
                    return locationCharacter;
                }
            }
        }
        return null;
    }
}
