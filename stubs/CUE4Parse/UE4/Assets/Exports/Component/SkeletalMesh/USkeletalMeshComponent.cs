// Part of the CUE4Parse stand-in (stubs/CUE4Parse): skeletal mesh components.
namespace CUE4Parse.UE4.Assets.Exports.Component.SkeletalMesh;

public class USkeletalMeshComponent : USceneComponent { }
