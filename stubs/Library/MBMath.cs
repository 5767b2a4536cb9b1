// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: MBMath helpers and the Extensions the module calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library;

public partial class MBMath
{
    public static bool IsBetween(float value, float minValue, float maxValue) => value >= minValue && value < maxValue;
    public static bool IsBetweenInclusive(float value, float minValue, float maxValue) => value >= minValue && value <= maxValue;

    // Moves from valueFrom toward valueTo by amount; once the gap is under minimumDifference, snaps to valueTo.
    public static float Lerp(float valueFrom, float valueTo, float amount, float minimumDifference = 1E-05f)
    {
        if (Math.Abs(valueTo - valueFrom) <= minimumDifference)
            return valueTo;
        return valueFrom + (valueTo - valueFrom) * amount;
    }
}

public partial class Extensions
{
    public static int FindIndex<T>(this IReadOnlyList<T> source, Func<T, bool> predicate)
    {
        for (int i = 0; i < source.Count; i++)
        {
            if (predicate(source[i]))
                return i;
        }
        return -1;
    }
}
