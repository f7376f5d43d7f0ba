// Part of the CUE4Parse stand-in (stubs/CUE4Parse): skinned assets (the base of skeletal meshes).
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.Engine;

public class USkinnedAsset : UObject
{
    FReferenceSkeleton _referenceSkeleton;
    public FReferenceSkeleton ReferenceSkeleton => _referenceSkeleton ??= FReferenceSkeleton.Read(Json["ReferenceSkeleton"], Pkg);
    public FPackageIndex Skeleton => GetOrDefault("Skeleton", new FPackageIndex());
}
