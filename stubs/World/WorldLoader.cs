// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: builds the stand-in's world (items, cultures, characters, clans, heroes, settlements) from World/world.xml and the modules' item files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem;

// Host side: Load resets the world's static state (object manager, hero/settlement lists, main hero and party,
// current settlement/location complex, trash item) and builds a new one, so it can run again for a new campaign.
public static class WorldLoader
{
    // The scene of a location is used for each of its upgrade levels.
    private const int SceneLevelCount = 4;

    // World/world.xml beside the stand-in's assembly (the build copies it there), else beside the application.
    public static string DefaultPath
    {
        get
        {
            string location = typeof(WorldLoader).Assembly.Location;
            string directory = string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : Path.GetDirectoryName(location);
            return Path.Combine(directory, "World", "world.xml");
        }
    }

    // Host side: the item files the loaded modules list as their Items (SubModule.xml), read before the world's own items.
    public static HashSet<string> ModuleItemFiles { get; } = new HashSet<string>();

    public static void Load(string path)
    {
        // The file is read before Reset, so a missing file or one with no root element throws and
        // leaves the previous world in place.
        XElement world = XDocument.Load(path).Root ?? throw new InvalidDataException($"{path}: no root element");
        Reset();
        MBObjectManager objects = MBObjectManager.Instance;

        var categories = new Dictionary<string, ItemCategory>();
        var items = new Dictionary<string, ItemObject>();
        // Module item files are read first, so an id that world.xml repeats replaces the module's
        // entry in the items table that party rosters resolve against.
        foreach (XElement x in ModuleItemFiles.SelectMany(f => XDocument.Load(f).Root.Elements("Item")).Concat(Children(world, "Items", "Item")))
        {
            string categoryId = Str(x, "category");
            // A category is made once per id, so its is_animal flag comes from the first item that
            // names it.
            if (!categories.TryGetValue(categoryId, out ItemCategory category))
            {
                category = objects.RegisterObject(new ItemCategory(categoryId) { IsAnimal = Bool(x, "is_animal") });
                categories.Add(categoryId, category);
            }
            var item = new ItemObject(Str(x, "id"))
            {
                Name = new TextObject(Str(x, "name")),
                Value = Int(x, "value"),
                ItemType = ParseEnum<ItemObject.ItemTypeEnum>(x, "type"),
                ItemCategory = category,
            };
            XElement horse = x.Element("Horse");
            if (horse != null)
            {
                item.HorseComponent = new HorseComponent
                {
                    BodyLength = Int(horse, "body_length"),
                    ChargeDamage = Int(horse, "charge_damage"),
                    HitPoints = Int(horse, "hit_points"),
                    HitPointBonus = Int(horse, "hit_point_bonus"),
                    Maneuver = Int(horse, "maneuver"),
                    Speed = Int(horse, "speed"),
                };
            }
            items[item.StringId] = objects.RegisterObject(item);
            if (Str(x, "default", false) == "Trash")
            {
                DefaultItems.Trash = item;
            }
        }

        var cultures = new Dictionary<string, CultureObject>();
        foreach (XElement x in Children(world, "Cultures", "Culture"))
        {
            var culture = new CultureObject(Str(x, "id")) { Name = new TextObject(Str(x, "name")) };
            cultures[culture.StringId] = objects.RegisterObject(culture);
        }

        var characters = new Dictionary<string, CharacterObject>();
        foreach (XElement x in Children(world, "Characters", "Character"))
        {
            var character = new CharacterObject(Str(x, "id"))
            {
                Name = new TextObject(Str(x, "name")),
                Culture = Ref(cultures, x, "culture"),
                Occupation = ParseEnum<Occupation>(x, "occupation"),
                Age = Float(x, "age"),
                IsFemale = Bool(x, "is_female"),
            };
            characters[character.StringId] = objects.RegisterObject(character);
        }

        // A second pass over the cultures is needed because their town and village characters can
        // only be looked up once every character exists.
        foreach (XElement x in Children(world, "Cultures", "Culture"))
        {
            CultureObject culture = cultures[Str(x, "id")];
            culture.Townsman = Ref(characters, x, "townsman", false);
            culture.Townswoman = Ref(characters, x, "townswoman", false);
            culture.Villager = Ref(characters, x, "villager", false);
            culture.VillageWoman = Ref(characters, x, "village_woman", false);
        }

        var clans = new Dictionary<string, Clan>();
        foreach (XElement x in Children(world, "Clans", "Clan"))
        {
            var clan = new Clan(Str(x, "id")) { Name = new TextObject(Str(x, "name")), Culture = Ref(cultures, x, "culture") };
            clans[clan.StringId] = objects.RegisterObject(clan);
        }

        var heroes = new Dictionary<string, Hero>();
        foreach (XElement x in Children(world, "Heroes", "Hero"))
        {
            var hero = new Hero(Str(x, "id"))
            {
                Name = new TextObject(Str(x, "name")),
                Culture = Ref(cultures, x, "culture"),
                Occupation = ParseEnum<Occupation>(x, "occupation"),
                Age = Float(x, "age"),
                IsFemale = Bool(x, "is_female"),
                Gold = Int(x, "gold"),
                Power = Str(x, "power", false) != null ? Float(x, "power") : 0f,
                Clan = Ref(clans, x, "clan", false),
            };
            hero.Clan?.Heroes.Add(hero);
            hero.CharacterObject.TroopWage = Str(x, "wage", false) != null ? Int(x, "wage") : 0;
            heroes[hero.StringId] = objects.RegisterObject(hero);
            // The hero's character is registered as well and added to the characters table under
            // the hero's id, so locations can place heroes by that id.
            objects.RegisterObject(hero.CharacterObject);
            characters[hero.StringId] = hero.CharacterObject;
            Hero.All.Add(hero);
            if (Str(x, "is_main_hero", false) == "true")
            {
                Hero.MainHero = hero;
            }
        }

        // Leaders are set once all heroes exist, and before the settlements are built, because a
        // settlement takes its owner from its clan's leader.
        foreach (XElement x in Children(world, "Clans", "Clan"))
        {
            clans[Str(x, "id")].Leader = Ref(heroes, x, "leader", false);
        }

        var settlements = new Dictionary<string, Settlement>();
        foreach (XElement x in Children(world, "Settlements", "Settlement"))
        {
            var settlement = new Settlement(Str(x, "id"))
            {
                Name = new TextObject(Str(x, "name")),
                Culture = Ref(cultures, x, "culture"),
                Owner = Ref(clans, x, "owner_clan", false)?.Leader,
            };
            string type = Str(x, "type");
            switch (type)
            {
                case "Town":
                case "Castle":
                    settlement.Town = new Town { IsCastle = type == "Castle" };
                    break;
                case "Village":
                    settlement.Village = new Village();
                    break;
                default:
                    throw new InvalidDataException($"settlement {settlement.StringId}: unknown type '{type}'");
            }
            settlement.Prosperity = Float(x, "prosperity");
            settlement.SettlementComponent.Gold = Int(x, "gold");
            settlement.LocationComplex = BuildLocationComplex(x, characters);
            foreach (XElement notable in Children(x, "Notables", "Notable"))
            {
                Hero hero = Ref(heroes, notable, "hero");
                settlement.Notables.Add(hero);
                hero.CurrentSettlement = settlement;
            }
            settlements[settlement.StringId] = objects.RegisterObject(settlement);
            Settlement.All.Add(settlement);
        }

        // Bound is set in a later pass, so a village may name a settlement that is listed after
        // it.
        foreach (XElement x in Children(world, "Settlements", "Settlement"))
        {
            Settlement settlement = settlements[Str(x, "id")];
            if (settlement.Village != null)
            {
                settlement.Village.Bound = Ref(settlements, x, "bound", false);
            }
        }

        foreach (XElement x in Children(world, "Heroes", "Hero"))
        {
            Hero hero = heroes[Str(x, "id")];
            Settlement settlement = Ref(settlements, x, "settlement", false);
            if (settlement != null)
            {
                // A settlement attribute on the hero replaces the settlement that a Notable entry
                // gave it earlier.
                hero.CurrentSettlement = settlement;
            }
            Hero spouse = Ref(heroes, x, "spouse", false);
            if (spouse != null)
            {
                hero.Spouse = spouse;
            }
            XElement party = x.Element("Party");
            if (hero == Hero.MainHero)
            {
                MobileParty.MainParty = BuildParty(hero, party, items);
            }
        }
    }

    private static void Reset()
    {
        MBObjectManager.Instance = new MBObjectManager();
        Hero.All = new List<Hero>();
        Hero.MainHero = null;
        Settlement.All = new List<Settlement>();
        Settlement.CurrentSettlement = null;
        LocationComplex.Current = null;
        MobileParty.MainParty = null;
        CharacterObject.OneToOneConversationCharacter = null;
        DefaultItems.Trash = new ItemObject("trash_item") { Name = new TextObject("Trash") };
    }

    // Every location but the center is linked to the center both ways; houses can be reserved.
    private static LocationComplex BuildLocationComplex(XElement settlement, Dictionary<string, CharacterObject> characters)
    {
        var complex = new LocationComplex();
        foreach (XElement x in Children(settlement, "Locations", "Location"))
        {
            string id = Str(x, "id");
            var location = new Location(id, new TextObject(id), TextObject.Empty, 0, Bool(x, "indoor"), id.StartsWith("house_"),
                "CanAlways", "CanAlways", "CanAlways", "CanAlways", Enumerable.Repeat(Str(x, "scene"), SceneLevelCount).ToArray(), complex);
            complex.AddLocation(location);
            foreach (XElement character in x.Elements("Character"))
            {
                location.AddCharacter(new LocationCharacter(Ref(characters, character, "id")));
            }
        }
        Location center = complex.GetLocationWithId("center") ?? complex.GetLocationWithId("village_center");
        if (center != null)
        {
            // A complex with neither a center nor a village_center gets no passages at all.
            foreach (Location location in complex.GetListOfLocations().Where(l => l != center))
            {
                complex.AddPassage(center, location);
            }
        }
        return complex;
    }

    private static MobileParty BuildParty(Hero leader, XElement party, Dictionary<string, ItemObject> items)
    {
        var mobileParty = new MobileParty { LeaderHero = leader, Owner = leader };
        foreach (XElement item in Children(party, "ItemRoster", "Item"))
        {
            mobileParty.ItemRoster.AddToCounts(Ref(items, item, "id"), Int(item, "count"));
        }
        return mobileParty;
    }

    private static IEnumerable<XElement> Children(XElement parent, string section, string name) =>
        parent?.Element(section)?.Elements(name) ?? Enumerable.Empty<XElement>();

    private static string Str(XElement x, string attribute, bool required = true)
    {
        string value = x.Attribute(attribute)?.Value;
        if (value == null && required)
        {
            throw new InvalidDataException($"<{x.Name} id=\"{x.Attribute("id")?.Value}\">: missing attribute '{attribute}'");
        }
        return value;
    }

    private static int Int(XElement x, string attribute) => int.Parse(Str(x, attribute), System.Globalization.CultureInfo.InvariantCulture);

    private static float Float(XElement x, string attribute) => float.Parse(Str(x, attribute), System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// A missing attribute reads as false; any text other than true or false, in any letter case,
    /// throws.
    /// </summary>
    private static bool Bool(XElement x, string attribute) => bool.Parse(Str(x, attribute, false) ?? "false");

    private static T ParseEnum<T>(XElement x, string attribute) where T : struct
    {
        string value = Str(x, attribute);
        if (!Enum.TryParse(value, out T result))
        {
            throw new InvalidDataException($"<{x.Name} id=\"{x.Attribute("id")?.Value}\">: '{value}' is not a {typeof(T).Name}");
        }
        return result;
    }

    private static T Ref<T>(Dictionary<string, T> table, XElement x, string attribute, bool required = true) where T : class
    {
        string id = Str(x, attribute, required);
        if (id == null)
        {
            return null;
        }
        if (!table.TryGetValue(id, out T value))
        {
            throw new InvalidDataException($"<{x.Name} id=\"{x.Attribute("id")?.Value}\">: {attribute}=\"{id}\" names no {typeof(T).Name}");
        }
        return value;
    }
}
