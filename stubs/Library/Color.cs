// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Color with channels from 0 to 1.
using System;
using System.Globalization;

namespace TaleWorlds.Library;

public partial struct Color
{
    public float Red;
    public float Green;
    public float Blue;
    public float Alpha;

    public Color(float red, float green, float blue, float alpha = 1f)
    {
        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
    }

    public static Color White => new Color(1f, 1f, 1f, 1f);

    // "#RRGGBB" or "#RRGGBBAA"; text that does not parse gives white.
    public static Color ConvertStringToColor(string color)
    {
        string hex = (color ?? string.Empty).Trim().TrimStart('#');
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            return White;
        if (hex.Length == 6)
            value = (value << 8) | 0xFFu;
        return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
    }

    // Packed as 0xAARRGGBB.
    public uint ToUnsignedInteger() => (ToByte(Alpha) << 24) | (ToByte(Red) << 16) | (ToByte(Green) << 8) | ToByte(Blue);

    private static uint ToByte(float channel) => (uint)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);

    public static bool operator ==(Color a, Color b) => a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue && a.Alpha == b.Alpha;
    public static bool operator !=(Color a, Color b) => !(a == b);

    public override bool Equals(object obj) => obj is Color other && this == other;
    public override int GetHashCode() => (int)ToUnsignedInteger();
    public override string ToString() => $"#{ToByte(Red):X2}{ToByte(Green):X2}{ToByte(Blue):X2}{ToByte(Alpha):X2}";
}
