// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a 3D vector (UE: X forward, Y right, Z up).
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FVector
{
    public float X, Y, Z;

    public static readonly FVector ZeroVector = new(0, 0, 0);
    public static readonly FVector OneVector = new(1, 1, 1);

    public FVector(float x, float y, float z) { X = x; Y = y; Z = z; }

    public static FVector operator +(FVector a, FVector b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static FVector operator -(FVector a, FVector b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static FVector operator *(FVector a, FVector b) => new(a.X * b.X, a.Y * b.Y, a.Z * b.Z);

    public override string ToString() => $"X={X} Y={Y} Z={Z}";
}
