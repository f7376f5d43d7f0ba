// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a game folder's files and the packages read from them.
using System.Text;
using CUE4Parse.FileProvider.Objects;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Versions;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.FileProvider;

public interface IFileProvider
{
    IReadOnlyDictionary<string, GameFile> Files { get; }
    IPackage LoadPackage(string path);
    UObject LoadPackageObject(string path);
    T LoadPackageObject<T>(string path) where T : UObject;
    bool TryLoadPackageObject<T>(string path, out T obj) where T : UObject;
    IReadOnlyDictionary<string, byte[]> SavePackage(string path);
}

/// <summary>
/// Indexes every file below a folder as "&lt;folder name&gt;/&lt;path below&gt;". A package P is P.uasset or
/// P.umap; its exports come from the dump P.json beside it. Loaded packages are cached.
/// </summary>
public class DefaultFileProvider : IFileProvider
{
    readonly DirectoryInfo _directory;
    readonly SearchOption _searchOption;
    readonly StringComparer _comparer;
    Dictionary<string, GameFile> _files;
    readonly Dictionary<string, Package> _packages;

    public IReadOnlyDictionary<string, GameFile> Files => _files;

    /// <summary>
    /// The versions argument is ignored in this stub, while CUE4Parse uses the version container
    /// when it reads packages.
    /// </summary>
    public DefaultFileProvider(DirectoryInfo directory, SearchOption searchOption, VersionContainer versions, StringComparer pathComparer)
    {
        _directory = directory;
        _searchOption = searchOption;
        _comparer = pathComparer;
        _files = new(pathComparer);
        _packages = new(pathComparer);
    }

    public void Initialize()
    {
        _files = new(_comparer);
        foreach (var f in _directory.EnumerateFiles("*", _searchOption))
        {
            string key = _directory.Name + "/" + Path.GetRelativePath(_directory.FullName, f.FullName).Replace('\\', '/');
            _files[key] = new GameFile(key, f.FullName);
        }
    }

    /// <summary>
    /// Here Mount only returns the number of files indexed by Initialize and mounts nothing, unlike
    /// CUE4Parse, which mounts the game's archives and returns how many it mounted.
    /// </summary>
    public int Mount() => _files.Count;

    /// <summary>Mount points in file form: /Game/X → &lt;folder&gt;/Content/X, /Engine/X → Engine/Content/X.</summary>
    internal string FixPath(string path)
    {
        path = path.Replace('\\', '/');
        if (path.StartsWith("/Game/", StringComparison.OrdinalIgnoreCase)) return _directory.Name + "/Content/" + path[6..];
        if (path.StartsWith("/Engine/", StringComparison.OrdinalIgnoreCase)) return "Engine/Content/" + path[8..];
        return path;
    }

    static string StripExtension(string path) =>
        path.EndsWith(".uasset", StringComparison.OrdinalIgnoreCase) ? path[..^7]
        : path.EndsWith(".umap", StringComparison.OrdinalIgnoreCase) ? path[..^5] : path;

    string PackageFile(string key) => _files.ContainsKey(key + ".uasset") ? key + ".uasset" : _files.ContainsKey(key + ".umap") ? key + ".umap" : null;

    /// <summary>The package, or null when no .uasset/.umap exists for it.</summary>
    internal Package TryLoadPackage(string path)
    {
        string key = StripExtension(FixPath(path));
        if (_packages.TryGetValue(key, out var cached)) return cached;
        if (PackageFile(key) is not { } file) return null;
        string name = file[..^Path.GetExtension(file).Length];
        byte[] data = _files[file].Read();
        if (data.Length >= 4 && BitConverter.ToUInt32(data) == Package.Magic && _files.TryGetValue(key + ".uexp", out var uexp))
            data = [.. data, .. uexp.Read()];
        var dump = _files.TryGetValue(key + ".json", out var json) ? JArray.Parse(Encoding.UTF8.GetString(json.Read())) : null;
        return _packages[key] = new Package(this, name, data, dump);
    }

    /// <summary>"&lt;package&gt;.&lt;object&gt;" or a bare package path (the object named like the package); null when missing.</summary>
    internal UObject FindObject(string path)
    {
        string pkgPath = StripExtension(FixPath(path)), objectName = null;
        int dot = pkgPath.IndexOf('.', pkgPath.LastIndexOf('/') + 1);
        if (dot >= 0) (pkgPath, objectName) = (pkgPath[..dot], pkgPath[(dot + 1)..]);
        if (TryLoadPackage(pkgPath) is not { } pkg) return null;
        objectName ??= pkgPath[(pkgPath.LastIndexOf('/') + 1)..];
        return pkg.Exports.FirstOrDefault(e => e.InnerPath.Equals(objectName, StringComparison.OrdinalIgnoreCase))
            ?? pkg.Exports.FirstOrDefault(e => e.Name.Equals(objectName, StringComparison.OrdinalIgnoreCase));
    }

    internal UObject LoadExport(string package, int index) => TryLoadPackage(package)?.Exports.ElementAtOrDefault(index);

    public IPackage LoadPackage(string path) => TryLoadPackage(path) ?? throw new FileNotFoundException($"package {path} not found");

    public UObject LoadPackageObject(string path) => FindObject(path) ?? throw new KeyNotFoundException($"object {path} not found");

    public T LoadPackageObject<T>(string path) where T : UObject =>
        LoadPackageObject(path) as T ?? throw new InvalidCastException($"object {path} is not a {typeof(T).Name}");

    public bool TryLoadPackageObject<T>(string path, out T obj) where T : UObject => (obj = FindObject(path) as T) is not null;

    /// <summary>The package's files as they are on disk: .uasset or .umap, .uexp, .ubulk.</summary>
    public IReadOnlyDictionary<string, byte[]> SavePackage(string path)
    {
        string key = StripExtension(FixPath(path));
        if (PackageFile(key) is null) throw new FileNotFoundException($"package {path} not found");
        var result = new Dictionary<string, byte[]>();
        foreach (var ext in new[] { ".uasset", ".umap", ".uexp", ".ubulk" })
            if (_files.TryGetValue(key + ext, out var f)) result[f.Path] = f.Read();
        return result;
    }

    /// <summary>A copy of a dump token with every reference's ObjectPath package in file form.</summary>
    internal JObject FixReferences(JObject token)
    {
        var copy = (JObject)token.DeepClone();
        foreach (var o in copy.DescendantsAndSelf().OfType<JObject>())
            if (o["ObjectPath"] is JValue { Type: JTokenType.String } p)
                p.Value = FixPath((string)p);
        return copy;
    }
}
