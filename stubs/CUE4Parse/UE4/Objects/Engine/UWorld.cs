// Part of the CUE4Parse stand-in (stubs/CUE4Parse): worlds, levels, blueprint classes, material inputs.
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Objects.Engine;

public class UWorld : Assets.Exports.UObject
{
    public FPackageIndex PersistentLevel => GetOrDefault("PersistentLevel", new FPackageIndex());
    public FPackageIndex[] StreamingLevels => GetOrDefault<FPackageIndex[]>("StreamingLevels");
}

public class ULevel : Assets.Exports.UObject
{
    /// <summary>The typed key "Actors"; null entries are kept (as null references).</summary>
    public FPackageIndex[] Actors => Native("Actors", Array.Empty<FPackageIndex>());
}

public class ULevelStreaming : Assets.Exports.UObject
{
    public FSoftObjectPath? WorldAsset => GetOrDefault<FSoftObjectPath?>("WorldAsset");
}

public class UBlueprintGeneratedClass : UClass
{
    public FPackageIndex SimpleConstructionScript => GetOrDefault<FPackageIndex>("SimpleConstructionScript");
    public FPackageIndex InheritableComponentHandler => GetOrDefault<FPackageIndex>("InheritableComponentHandler");
}

public class FExpressionInput
{
    public FName InputName;
    public FName ExpressionName;
}
