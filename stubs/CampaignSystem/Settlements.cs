// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: settlements, their town/village components (gold, prosperity, market prices).
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Settlements;

public partial class Settlement
{
    private float _prosperity;
    private Town _town;
    private Village _village;

    public Settlement() : this(null)
    {
    }

    public Settlement(string stringId) : base(stringId)
    {
        Party = new PartyBase(this);
    }

    // Host side: every settlement of the world.
    public static List<Settlement> All { get; set; } = new List<Settlement>();
    public static Settlement CurrentSettlement { get; set; }

    public TextObject Name { get; set; } = TextObject.Empty;
    public CultureObject Culture { get; set; }
    public Hero Owner { get; set; }
    public PartyBase Party { get; }
    public List<Hero> Notables { get; set; } = new List<Hero>();
    public LocationComplex LocationComplex { get; set; } = new LocationComplex();

    public Town Town
    {
        get => _town;
        set => _town = Attach(value);
    }

    public Village Village
    {
        get => _village;
        set => _village = Attach(value);
    }

    public SettlementComponent SettlementComponent => (SettlementComponent)_town ?? (SettlementComponent)_village;

    public bool IsTown => _town != null && !_town.IsCastle;
    public bool IsCastle => _town != null && _town.IsCastle;
    public bool IsVillage => _village != null;

    // A town or castle keeps its prosperity on its Town component.
    public float Prosperity
    {
        get => _town != null ? _town.Prosperity : _prosperity;
        set
        {
            if (_town != null)
            {
                _town.Prosperity = value;
            }
            else
            {
                _prosperity = value;
            }
        }
    }

    public override string ToString() => Name?.ToString() ?? string.Empty;

    private T Attach<T>(T component) where T : SettlementComponent
    {
        if (component != null)
        {
            component.Settlement = this;
        }
        return component;
    }
}

public partial class SettlementComponent
{
    public Settlement Settlement { get; internal set; }
    public int Gold { get; set; }
}

public partial class Town
{
    public bool IsCastle { get; set; }
    public float Prosperity { get; set; }
    public IMarketData MarketData { get; set; } = new MarketData();
}

public partial class Village
{
    public Settlement Bound { get; set; }
    public IMarketData MarketData { get; set; } = new MarketData();
}

public partial interface IMarketData
{
    int GetPrice(ItemObject item, MobileParty tradingParty = null, bool isSelling = false, PartyBase merchantParty = null);
}

// Host side: a market's prices: an item's value (at least 1).
public class MarketData : IMarketData
{
    /// <summary>
    /// This stub always prices an item at its value, with a floor of 1, ignoring the parties and
    /// whether it is bought or sold; the game's market price depends on local supply and demand and
    /// on the direction of the trade.
    /// </summary>
    public int GetPrice(ItemObject item, MobileParty tradingParty = null, bool isSelling = false, PartyBase merchantParty = null)
    {
        if (item == null)
        {
            return 0;
        }
        return Math.Max(1, item.Value);
    }
}
