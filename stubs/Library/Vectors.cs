// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Vec2 and Vec3 with real arithmetic.
using System;

namespace TaleWorlds.Library;

public partial struct Vec2
{
    public float x;
    public float y;

    public Vec2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float X => x;
    public float Y => y;

    public override string ToString() => $"({x}, {y})";
}

public partial struct Vec3 : IEquatable<Vec3>
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = -1f)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Vec3 Zero => new Vec3(0f, 0f, 0f);
    public static Vec3 One => new Vec3(1f, 1f, 1f);
    public static Vec3 Invalid => new Vec3(float.MaxValue, float.MaxValue, float.MaxValue);

    public float X => x;
    public float Y => y;
    public float Z => z;
    public Vec2 AsVec2 => new Vec2(x, y);
    public float LengthSquared => x * x + y * y + z * z;
    public float Length => (float)Math.Sqrt(LengthSquared);

    public float DistanceSquared(Vec3 v) => (this - v).LengthSquared;

    public float Normalize()
    {
        float length = Length;
        if (length > 1e-6f)
        {
            x /= length;
            y /= length;
            z /= length;
        }
        return length;
    }

    public Vec3 NormalizedCopy()
    {
        Vec3 copy = this;
        copy.Normalize();
        return copy;
    }

    public static float DotProduct(Vec3 a, Vec3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vec3 CrossProduct(Vec3 a, Vec3 b) => new Vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vec3 Lerp(Vec3 from, Vec3 to, float amount) => from + (to - from) * amount;

    public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z, a.w);
    public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z, a.w);
    public static Vec3 operator -(Vec3 v) => new Vec3(-v.x, -v.y, -v.z, v.w);
    public static Vec3 operator *(Vec3 v, float f) => new Vec3(v.x * f, v.y * f, v.z * f, v.w);
    public static Vec3 operator *(float f, Vec3 v) => v * f;
    public static Vec3 operator /(Vec3 v, float f) => new Vec3(v.x / f, v.y / f, v.z / f, v.w);
    public static bool operator ==(Vec3 a, Vec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vec3 a, Vec3 b) => !(a == b);

    public bool Equals(Vec3 other) => this == other;
    public override bool Equals(object obj) => obj is Vec3 other && this == other;
    public override int GetHashCode() => (x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode();
    public override string ToString() => $"({x}, {y}, {z})";
}
