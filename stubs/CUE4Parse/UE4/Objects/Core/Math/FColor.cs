// Part of the CUE4Parse stand-in (stubs/CUE4Parse): an 8-bit RGBA colour.
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FColor
{
    public byte R, G, B, A;

    public FColor(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
}
