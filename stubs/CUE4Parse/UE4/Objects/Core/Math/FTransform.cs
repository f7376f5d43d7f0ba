// Part of the CUE4Parse stand-in (stubs/CUE4Parse): rotation, translation and non-uniform scale.
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FTransform
{
    public FQuat Rotation;
    public FVector Translation;
    public FVector Scale3D;

    public static readonly FTransform Identity = new(FQuat.Identity, FVector.ZeroVector, FVector.OneVector);

    public FTransform(FQuat rotation, FVector translation, FVector scale3D)
    {
        Rotation = rotation; Translation = translation; Scale3D = scale3D;
    }

    /// <summary>Scale, then rotate, then translate.</summary>
    public FVector TransformPosition(FVector v) => Rotation.RotateVector(Scale3D * v) + Translation;

    /// <summary>a * b applies a first, then b (child * parent), as UE's FTransform.</summary>
    public static FTransform operator *(FTransform a, FTransform b) => new(
        b.Rotation * a.Rotation,
        b.Rotation.RotateVector(b.Scale3D * a.Translation) + b.Translation,
        a.Scale3D * b.Scale3D);
}
