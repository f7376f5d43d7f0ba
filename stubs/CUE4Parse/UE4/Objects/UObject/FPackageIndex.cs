// Part of the CUE4Parse stand-in (stubs/CUE4Parse): object references and the export map entry.
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets;

namespace CUE4Parse.UE4.Objects.UObject;

/// <summary>A reference to an object; a null reference has no ResolvedObject.</summary>
public class FPackageIndex
{
    public ResolvedObject ResolvedObject { get; }

    public FPackageIndex() { }
    internal FPackageIndex(ResolvedObject resolved) { ResolvedObject = resolved; }

    public bool IsNull => ResolvedObject is null;
    /// <summary>The object's name, kept when it doesn't resolve.</summary>
    public string Name => ResolvedObject?.Name.Text ?? "None";

    /// <summary>The object, or null when the reference is null or its package or export is missing.</summary>
    public Assets.Exports.UObject Load() => ResolvedObject?.Load();
    public T Load<T>() where T : Assets.Exports.UObject => Load() as T;
    public bool TryLoad<T>(out T obj) where T : Assets.Exports.UObject => (obj = Load<T>()) is not null;

    public override string ToString() => ResolvedObject?.ToString() ?? "None";
}

/// <summary>A soft reference: "/Game/X/Y.Y" and a sub path.</summary>
public readonly struct FSoftObjectPath
{
    readonly DefaultFileProvider _provider;

    public FName AssetPathName { get; }
    public string SubPathString { get; }

    internal FSoftObjectPath(FName assetPathName, string subPathString, DefaultFileProvider provider)
    {
        AssetPathName = assetPathName;
        SubPathString = subPathString;
        _provider = provider;
    }

    public bool TryLoad<T>(out T obj) where T : Assets.Exports.UObject
    {
        obj = null;
        return _provider is not null && !AssetPathName.IsNone && AssetPathName.Text != ""
            && _provider.TryLoadPackageObject(AssetPathName.Text, out obj);
    }

    public override string ToString() => AssetPathName.Text;
}

/// <summary>An export map entry of a real UE4 package; offsets count over the .uasset followed by the .uexp.</summary>
public class FObjectExport
{
    public FName ObjectName { get; internal set; }
    public string ClassName { get; internal set; }
    public long SerialOffset { get; internal set; }
    public long SerialSize { get; internal set; }

    public override string ToString() => $"{ClassName}'{ObjectName}'";
}
