// Part of the CUE4Parse stand-in (stubs/CUE4Parse): static meshes.
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.StaticMesh;

public class UStaticMesh : UObject
{
    FStaticMaterial[] _staticMaterials;
    FPackageIndex[] _materials;

    public FStaticMaterial[] StaticMaterials
    {
        get => _staticMaterials ??= GetOrDefault("StaticMaterials", Array.Empty<FStaticMaterial>());
        private set => _staticMaterials = value;
    }

    /// <summary>The StaticMaterials' material interfaces, index-aligned.</summary>
    public FPackageIndex[] Materials
    {
        get => _materials ??= StaticMaterials.Select(m => m?.MaterialInterface).ToArray();
        private set => _materials = value;
    }

    public FPackageIndex BodySetup => GetOrDefault<FPackageIndex>("BodySetup");
}

/// <summary>
/// This stub keeps only MaterialInterface; the library's struct also holds slot names.
/// </summary>
public class FStaticMaterial
{
    public FPackageIndex MaterialInterface;
}
