// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: heroes (gold, relations, family, equipment), characters, clans and cultures.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem;

public partial class Hero
{
    private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();
    private Hero _spouse;

    public Hero() : this(null)
    {
    }

    public Hero(string stringId) : base(stringId)
    {
        CharacterObject = new CharacterObject(stringId) { HeroObject = this };
    }

    public static Hero MainHero { get; set; }

    // Host side: every hero of the world, which FindFirst searches.
    public static List<Hero> All { get; set; } = new List<Hero>();

    public static Hero FindFirst(Func<Hero, bool> predicate) => All.FirstOrDefault(h => h != null && predicate(h));

    public TextObject Name { get; set; } = TextObject.Empty;
    public CharacterObject CharacterObject { get; set; }
    public Occupation Occupation { get; set; }
    /// <summary>
    /// Age is set directly in this stub, while the game's Hero derives it from the birthday and the
    /// current campaign time.
    /// </summary>
    public float Age { get; set; }
    public bool IsFemale { get; set; }
    // Host side: the hero's culture (its CharacterObject's too).
    public CultureObject Culture { get; set; }
    public bool IsAlive { get; set; } = true;
    public bool IsDead => !IsAlive;
    public int Gold { get; set; }
    public float Power { get; set; }
    public Clan Clan { get; set; }
    public Settlement CurrentSettlement { get; set; }
    public Equipment BattleEquipment { get; set; } = new Equipment();
    public Equipment CivilianEquipment { get; set; } = new Equipment();
    public List<Hero> Siblings { get; set; } = new List<Hero>();

    public Hero Spouse
    {
        get => _spouse;
        set
        {
            if (_spouse == value)
            {
                return;
            }
            Hero previous = _spouse;
            _spouse = value;
            if (previous != null && previous._spouse == this)
            {
                previous._spouse = null;
            }
            if (value != null)
            {
                value.Spouse = this;
            }
        }
    }

    public bool IsLord => Occupation == Occupation.Lord;
    public bool IsWanderer => Occupation == Occupation.Wanderer;
    public bool IsNotable => Occupation == Occupation.Merchant || Occupation == Occupation.Artisan || Occupation == Occupation.GangLeader
        || Occupation == Occupation.Preacher || Occupation == Occupation.Headman || Occupation == Occupation.RuralNotable;
    public bool IsPlayerCompanion => MainHero != null && this != MainHero && Clan != null && Clan == MainHero.Clan && IsWanderer;

    public int GetRelation(Hero otherHero) =>
        otherHero == null || otherHero == this ? 0 : _relations.TryGetValue(otherHero, out int value) ? value : 0;

    public float GetRelationWithPlayer() => GetRelation(MainHero);

    public void SetPersonalRelation(Hero otherHero, int value)
    {
        if (otherHero == null || otherHero == this)
        {
            return;
        }
        value = Math.Max(-100, Math.Min(100, value));
        _relations[otherHero] = value;
        otherHero._relations[this] = value;
    }

    public bool IsEnemy(Hero otherHero) =>
        otherHero != null && Clan != null && otherHero.Clan != null && Clan != otherHero.Clan
        && (Clan.ClansAtWarWith.Contains(otherHero.Clan) || otherHero.Clan.ClansAtWarWith.Contains(Clan));

    public override string ToString() => Name?.ToString() ?? string.Empty;
}

public partial class CharacterObject
{
    private TextObject _name = TextObject.Empty;
    private float _age;
    private Occupation _occupation;
    private bool _isFemale;
    private CultureObject _culture;

    public CharacterObject()
    {
    }

    public CharacterObject(string stringId)
    {
        StringId = stringId;
    }

    public static CharacterObject OneToOneConversationCharacter { get; set; }
    public static CharacterObject PlayerCharacter => Hero.MainHero?.CharacterObject;

    public Hero HeroObject { get; set; }
    public bool IsHero => HeroObject != null;
    public int TroopWage { get; set; }

    public TextObject Name
    {
        get => HeroObject != null ? HeroObject.Name : _name;
        set
        {
            if (HeroObject != null)
            {
                HeroObject.Name = value;
            }
            else
            {
                _name = value;
            }
        }
    }

    public float Age
    {
        get => HeroObject != null ? HeroObject.Age : _age;
        set
        {
            if (HeroObject != null)
            {
                HeroObject.Age = value;
            }
            else
            {
                _age = value;
            }
        }
    }

    public Occupation Occupation
    {
        get => HeroObject != null ? HeroObject.Occupation : _occupation;
        set
        {
            if (HeroObject != null)
            {
                HeroObject.Occupation = value;
            }
            else
            {
                _occupation = value;
            }
        }
    }

    // Host side: a hero's character reads and writes these on the hero.
    public bool IsFemale
    {
        get => HeroObject != null ? HeroObject.IsFemale : _isFemale;
        set
        {
            if (HeroObject != null)
            {
                HeroObject.IsFemale = value;
            }
            else
            {
                _isFemale = value;
            }
        }
    }

    public CultureObject Culture
    {
        get => HeroObject != null ? HeroObject.Culture : _culture;
        set
        {
            if (HeroObject != null)
            {
                HeroObject.Culture = value;
            }
            else
            {
                _culture = value;
            }
        }
    }

    public override string ToString() => Name?.ToString() ?? string.Empty;
}

public partial class Clan
{
    public Clan()
    {
    }

    public Clan(string stringId) : base(stringId)
    {
    }

    public TextObject Name { get; set; } = TextObject.Empty;
    public Hero Leader { get; set; }
    // Host side: the clan's culture.
    public CultureObject Culture { get; set; }
    public List<Hero> Heroes { get; } = new List<Hero>();
    // Host side: the clans this clan is at war with (Hero.IsEnemy looks both ways).
    public HashSet<Clan> ClansAtWarWith { get; } = new HashSet<Clan>();

    public override string ToString() => Name?.ToString() ?? string.Empty;
}

public partial class CultureObject
{
    public CultureObject()
    {
    }

    public CultureObject(string stringId) : base(stringId)
    {
    }

    public TextObject Name { get; set; } = TextObject.Empty;
    public CharacterObject Townsman { get; set; }
    public CharacterObject Townswoman { get; set; }
    public CharacterObject Villager { get; set; }
    public CharacterObject VillageWoman { get; set; }
}
