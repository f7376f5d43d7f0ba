// Part of the CUE4Parse stand-in (stubs/CUE4Parse): classes, from the dump's typed keys.
namespace CUE4Parse.UE4.Objects.UObject;

public class UStruct : Assets.Exports.UObject
{
    public FPackageIndex SuperStruct => Native<FPackageIndex>("SuperStruct");
}

public class UClass : UStruct
{
    public FPackageIndex ClassDefaultObject => Native("ClassDefaultObject", new FPackageIndex());
}
