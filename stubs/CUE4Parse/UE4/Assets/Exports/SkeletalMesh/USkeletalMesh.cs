// Part of the CUE4Parse stand-in (stubs/CUE4Parse): skeletal meshes.
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.SkeletalMesh;

public class USkeletalMesh : USkinnedAsset
{
    FSkeletalMaterial[] _skeletalMaterials;
    /// <summary>The "Materials" property.</summary>
    public FSkeletalMaterial[] SkeletalMaterials => _skeletalMaterials ??= GetOrDefault("Materials", Array.Empty<FSkeletalMaterial>());
}

public class FSkeletalMaterial
{
    public FPackageIndex MaterialInterface;
}
