// Part of the CUE4Parse stand-in (stubs/CUE4Parse): landscape actors.
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.Actor;

public class ALandscapeProxy : UObject
{
    public FPackageIndex[] LandscapeComponents => GetOrDefault("LandscapeComponents", Array.Empty<FPackageIndex>());
}
