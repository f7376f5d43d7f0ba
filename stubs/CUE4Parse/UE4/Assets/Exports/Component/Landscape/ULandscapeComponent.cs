// Part of the CUE4Parse stand-in (stubs/CUE4Parse): landscape components.
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.Component.Landscape;

public class ULandscapeComponent : USceneComponent
{
    public FWeightmapLayerAllocationInfo[] GetWeightmapLayerAllocations() =>
        GetOrDefault("WeightmapLayerAllocations", Array.Empty<FWeightmapLayerAllocationInfo>());
}

public class FWeightmapLayerAllocationInfo
{
    public FPackageIndex LayerInfo = new();
}
