// Part of the CUE4Parse stand-in (stubs/CUE4Parse): materials and material instances.
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.Material;

/// <summary>
/// Declares no members in this stub, unlike CUE4Parse's UMaterialInterface, which has fields and
/// methods of its own.
/// </summary>
public class UMaterialInterface : UObject { }

public class UMaterial : UMaterialInterface { }

public class UMaterialInstance : UMaterialInterface
{
    /// <summary>The typed key "StaticParameters"; null when absent.</summary>
    public FStaticParameterSet StaticParameters => Native<FStaticParameterSet>("StaticParameters");
}

public class UMaterialInstanceConstant : UMaterialInstance
{
    public FScalarParameterValue[] ScalarParameterValues => GetOrDefault("ScalarParameterValues", Array.Empty<FScalarParameterValue>());
    public FVectorParameterValue[] VectorParameterValues => GetOrDefault("VectorParameterValues", Array.Empty<FVectorParameterValue>());
    public FTextureParameterValue[] TextureParameterValues => GetOrDefault("TextureParameterValues", Array.Empty<FTextureParameterValue>());
}

public class FMaterialParameterInfo
{
    public FName Name;
}

/// <summary>A parameter value named by ParameterInfo.Name, or by ParameterName where that is unset.</summary>
public abstract class FMaterialParameterValue
{
    public FMaterialParameterInfo ParameterInfo;
    public FName ParameterName;

    public string Name => ParameterInfo is { Name.IsNone: false } info ? info.Name.Text : ParameterName.Text;
}

public class FScalarParameterValue : FMaterialParameterValue
{
    public float ParameterValue;
}

public class FVectorParameterValue : FMaterialParameterValue
{
    public FLinearColor? ParameterValue;
}

public class FTextureParameterValue : FMaterialParameterValue
{
    public FPackageIndex ParameterValue;
}

public class FStaticParameterSet
{
    public FStaticSwitchParameter[] StaticSwitchParameters = [];
}

public class FStaticSwitchParameter
{
    public FMaterialParameterInfo ParameterInfo = new();
    public bool Value;
    public bool bOverride;
}
