// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a rotation quaternion (Hamilton product, as UE).
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FQuat
{
    public float X, Y, Z, W;

    public static readonly FQuat Identity = new(0, 0, 0, 1);

    public FQuat(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

    /// <summary>a * b rotates by b first, then by a.</summary>
    public static FQuat operator *(FQuat a, FQuat b) => new(
        a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
        a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
        a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
        a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    /// <summary>q v q⁻¹ for a unit quaternion: v + W·t + q×t with t = 2(q×v).</summary>
    public FVector RotateVector(FVector v)
    {
        float tx = 2 * (Y * v.Z - Z * v.Y), ty = 2 * (Z * v.X - X * v.Z), tz = 2 * (X * v.Y - Y * v.X);
        return new FVector(
            v.X + W * tx + (Y * tz - Z * ty),
            v.Y + W * ty + (Z * tx - X * tz),
            v.Z + W * tz + (X * ty - Y * tx));
    }

    public override string ToString() => $"X={X} Y={Y} Z={Z} W={W}";
}
