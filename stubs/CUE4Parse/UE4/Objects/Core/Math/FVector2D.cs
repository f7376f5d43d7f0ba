// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a 2D vector.
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FVector2D
{
    public float X, Y;

    public static readonly FVector2D ZeroVector = new(0, 0);

    public FVector2D(float x, float y) { X = x; Y = y; }
}
