// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: random numbers from a System.Random.
using System;

namespace TaleWorlds.Core;

public static partial class MBRandom
{
    private static Random _random = new Random();

    public static float RandomFloatRanged(float minValue, float maxValue) => minValue + _random.NextFloat() * (maxValue - minValue);

    public static int RandomInt(int minValue, int maxValue) => maxValue <= minValue ? minValue : _random.Next(minValue, maxValue);
}

public static partial class Extensions
{
    public static float NextFloat(this Random random) => (float)random.NextDouble();
}
