// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Mat3 (rows s, f, u) and MatrixFrame with real rotations.
using System;

namespace TaleWorlds.Library;

public partial struct Mat3
{
    public Vec3 s;
    public Vec3 f;
    public Vec3 u;

    public Mat3(Vec3 s, Vec3 f, Vec3 u)
    {
        this.s = s;
        this.f = f;
        this.u = u;
    }

    public static Mat3 Identity => new Mat3(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f));

    public void RotateAboutUp(float radian)
    {
        float c = (float)Math.Cos(radian), sn = (float)Math.Sin(radian);
        Vec3 side = s * c + f * sn;
        f = f * c - s * sn;
        s = side;
    }

    public void RotateAboutSide(float radian)
    {
        float c = (float)Math.Cos(radian), sn = (float)Math.Sin(radian);
        Vec3 forward = f * c + u * sn;
        u = u * c - f * sn;
        f = forward;
    }

    public void RotateAboutForward(float radian)
    {
        float c = (float)Math.Cos(radian), sn = (float)Math.Sin(radian);
        Vec3 side = s * c - u * sn;
        u = u * c + s * sn;
        s = side;
    }

    // Euler angles (x about side, y about forward, z about up), applied in the order z, x, y on the local axes.
    public void ApplyEulerAngles(Vec3 eulerAngles)
    {
        RotateAboutUp(eulerAngles.z);
        RotateAboutSide(eulerAngles.x);
        RotateAboutForward(eulerAngles.y);
    }

    public Vec3 GetEulerAngles()
    {
        Vec3 side = s.NormalizedCopy(), forward = f.NormalizedCopy(), up = u.NormalizedCopy();
        float pitch = (float)Math.Asin(Math.Max(-1f, Math.Min(1f, forward.z)));
        if (Math.Abs(forward.z) < 0.99999f)
            return new Vec3(pitch, (float)Math.Atan2(-side.z, up.z), (float)Math.Atan2(-forward.x, forward.y));
        return new Vec3(pitch, 0f, (float)Math.Atan2(side.y, side.x));
    }

    public void OrthonormalizeAccordingToForwardAndKeepUpAsZAxis()
    {
        Vec3 forward = new Vec3(f.x, f.y, 0f);
        if (forward.Normalize() < 1e-6f)
        {
            forward = Vec3.CrossProduct(new Vec3(0f, 0f, 1f), new Vec3(s.x, s.y, 0f));
            if (forward.Normalize() < 1e-6f)
                forward = new Vec3(0f, 1f, 0f);
        }
        f = forward;
        u = new Vec3(0f, 0f, 1f);
        s = Vec3.CrossProduct(f, u);
    }

    public Vec3 TransformToParent(Vec3 v) => s * v.x + f * v.y + u * v.z;

    public Vec3 TransformToLocal(Vec3 v)
    {
        // The rows are inverted through their cross products, so scaled or skewed rotations map
        // back exactly. The game's TransformToLocal instead projects onto the rows, which holds
        // only for orthonormal ones, and it keeps a separate non-orthogonal variant for other
        // rotations.
        float det = Vec3.DotProduct(s, Vec3.CrossProduct(f, u));
        if (Math.Abs(det) < 1e-12f)
            return new Vec3(Vec3.DotProduct(s, v), Vec3.DotProduct(f, v), Vec3.DotProduct(u, v));
        return new Vec3(Vec3.DotProduct(Vec3.CrossProduct(f, u), v) / det, Vec3.DotProduct(Vec3.CrossProduct(u, s), v) / det, Vec3.DotProduct(Vec3.CrossProduct(s, f), v) / det);
    }

    public Mat3 TransformToParent(Mat3 m) => new Mat3(TransformToParent(m.s), TransformToParent(m.f), TransformToParent(m.u));
    public Mat3 TransformToLocal(Mat3 m) => new Mat3(TransformToLocal(m.s), TransformToLocal(m.f), TransformToLocal(m.u));

    public static bool operator ==(Mat3 a, Mat3 b) => a.s == b.s && a.f == b.f && a.u == b.u;
    public static bool operator !=(Mat3 a, Mat3 b) => !(a == b);

    public override bool Equals(object obj) => obj is Mat3 other && this == other;
    public override int GetHashCode() => (s.GetHashCode() * 397 ^ f.GetHashCode()) * 397 ^ u.GetHashCode();
    public override string ToString() => $"s{s} f{f} u{u}";
}

public partial struct MatrixFrame
{
    public Mat3 rotation;
    public Vec3 origin;

    public MatrixFrame(Mat3 rot, Vec3 o)
    {
        rotation = rot;
        origin = o;
    }

    public static MatrixFrame Identity => new MatrixFrame(Mat3.Identity, new Vec3(0f, 0f, 0f));

    public void Scale(Vec3 scalingVector)
    {
        rotation.s = rotation.s * scalingVector.x;
        rotation.f = rotation.f * scalingVector.y;
        rotation.u = rotation.u * scalingVector.z;
    }

    public Vec3 GetScale() => new Vec3(rotation.s.Length, rotation.f.Length, rotation.u.Length);

    public Vec3 TransformToParent(Vec3 v) => origin + rotation.TransformToParent(v);
    public Vec3 TransformToLocal(Vec3 v) => rotation.TransformToLocal(v - origin);
    public MatrixFrame TransformToParent(MatrixFrame m) => new MatrixFrame(rotation.TransformToParent(m.rotation), TransformToParent(m.origin));
    public MatrixFrame TransformToLocal(MatrixFrame m) => new MatrixFrame(rotation.TransformToLocal(m.rotation), TransformToLocal(m.origin));

    public static bool operator ==(MatrixFrame a, MatrixFrame b) => a.origin == b.origin && a.rotation == b.rotation;
    public static bool operator !=(MatrixFrame a, MatrixFrame b) => !(a == b);

    public override bool Equals(object obj) => obj is MatrixFrame other && this == other;
    public override int GetHashCode() => origin.GetHashCode() * 397 ^ rotation.GetHashCode();
    public override string ToString() => $"origin{origin} {rotation}";
}
