// Part of the CUE4Parse stand-in (stubs/CUE4Parse): static mesh components and instance data.
using CUE4Parse.UE4.Objects.Core.Math;

namespace CUE4Parse.UE4.Assets.Exports.Component.StaticMesh;

public class UStaticMeshComponent : USceneComponent { }

public class FInstancedStaticMeshInstanceData
{
    public FTransform TransformData;

    public FInstancedStaticMeshInstanceData(FMatrix transform) { TransformData = transform.ToTransform(); }
}
