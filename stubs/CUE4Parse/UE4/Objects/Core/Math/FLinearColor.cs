// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a float RGBA colour.
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FLinearColor
{
    public float R, G, B, A;

    public FLinearColor(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
}
