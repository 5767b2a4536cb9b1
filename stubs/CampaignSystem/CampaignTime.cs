// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: campaign time (days since the start, settable Now) and explained numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem;

public partial struct CampaignTime
{
    public const int HoursInDay = 24;
    public const int DaysInWeek = 7;
    public const int DaysInYear = 84;

    private readonly double _days;

    private CampaignTime(double days) => _days = days;

    // Host side: the current time, moved forward by the host.
    public static CampaignTime Now { get; set; }

    public static CampaignTime Days(float valueInDays) => new CampaignTime(valueInDays);

    public double ToDays => _days;
    public float ElapsedYearsUntilNow => (float)((Now._days - _days) / DaysInYear);
    public int GetDayOfWeek => (int)(Math.Floor(_days) % DaysInWeek);
    public float CurrentHourInDay => (float)((_days - Math.Floor(_days)) * HoursInDay);
}

public partial struct ExplainedNumber
{
    private List<KeyValuePair<TextObject, float>> _lines;

    public ExplainedNumber(float baseNumber = 0f, bool includeDescriptions = false, TextObject baseText = null)
    {
        BaseNumber = baseNumber;
        IncludeDescriptions = includeDescriptions;
        BaseText = baseText;
        _lines = new List<KeyValuePair<TextObject, float>>();
    }

    public float BaseNumber { get; }
    public bool IncludeDescriptions { get; }
    public TextObject BaseText { get; }
    public IReadOnlyList<KeyValuePair<TextObject, float>> Lines => _lines ?? new List<KeyValuePair<TextObject, float>>();
    /// <summary>
    /// This stub gives only the base plus the added values, while the game's ExplainedNumber also
    /// applies added factors and its minimum and maximum limits.
    /// </summary>
    public float ResultNumber => BaseNumber + (_lines?.Sum(l => l.Value) ?? 0f);

    public void Add(float value, TextObject description = null)
    {
        (_lines ??= new List<KeyValuePair<TextObject, float>>()).Add(new KeyValuePair<TextObject, float>(description, value));
    }
}
