// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a package, its exports from the JSON dump and,
// for a real UE4.18 package, its header (name, import and export maps).
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Readers;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets;

public interface IPackage
{
    string Name { get; }
    IEnumerable<UObject> GetExports();
}

public class Package : IPackage
{
    internal const uint Magic = 0x9E2A83C1;

    /// <summary>The package path in file form: &lt;game folder&gt;/Content/X/Y.</summary>
    public string Name { get; }
    public FName[] NameMap { get; private set; } = [];
    public FObjectExport[] ExportMap { get; private set; } = [];
    internal readonly DefaultFileProvider Provider;
    internal readonly List<UObject> Exports = [];

    public IEnumerable<UObject> GetExports() => Exports;

    internal Package(DefaultFileProvider provider, string name, byte[] data, JArray dump)
    {
        Provider = provider;
        Name = name;
        bool real = data.Length >= 4 && BitConverter.ToUInt32(data) == Magic;
        if (real) ReadHeader(new FAssetArchive(data, this));
        foreach (var j in (dump ?? []).OfType<JObject>())
        {
            string type = (string)j["Type"] ?? "Object";
            var obj = (UObject)Activator.CreateInstance(ObjectTypeRegistry.Resolve(type, out _), true);
            obj.Init(this, j, Exports.Count);
            Exports.Add(obj);
        }
        // An export's outer is named in its entry; with several of that name the nearest one before it wins.
        foreach (var e in Exports)
            if ((string)e.Json["Outer"] is { } outer)
            {
                var named = Exports.Where(x => x != e && x.Name == outer).ToList();
                e.OuterObject = named.LastOrDefault(x => x.ExportIndex < e.ExportIndex) ?? named.FirstOrDefault();
            }
        if (!real) return;
        foreach (var e in Exports)
        {
            ObjectTypeRegistry.Resolve(e.ExportType, out bool registered);
            var entry = ExportMap.ElementAtOrDefault(e.ExportIndex) is { } x && x.ObjectName.Text == e.Name ? x
                : ExportMap.FirstOrDefault(x => x.ObjectName.Text == e.Name);
            if (!registered || entry is null) continue;
            try { e.Deserialize(new FAssetArchive(data, this) { Position = entry.SerialOffset }, entry.SerialOffset + entry.SerialSize); }
            catch (Exception ex) { Console.Error.WriteLine($"Could not read {e.GetPathName()} correctly: {ex.Message}"); }
        }
    }

    /// <summary>UE4.18 package summary, name map, import map and export map.</summary>
    void ReadHeader(FAssetArchive Ar)
    {
        Ar.Position = 4;
        int legacyVersion = Ar.Read<int>();
        if (legacyVersion != -4) Ar.Read<int>();                      // UE3 version
        int version = Ar.Read<int>();
        Ar.Read<int>();                                                 // licensee version
        int customVersions = Ar.Read<int>();
        Ar.Position += customVersions * (legacyVersion == -2 ? 8 : 20); // custom versions
        Ar.Read<int>();                                                 // total header size
        Ar.ReadFString();                                               // folder name
        uint flags = Ar.Read<uint>();
        int nameCount = Ar.Read<int>(), nameOffset = Ar.Read<int>();
        if (version >= 516 && (flags & 0x80000000) == 0) Ar.ReadFString(); // localization id
        if (version >= 459) Ar.Position += 8;                           // gatherable text data
        int exportCount = Ar.Read<int>(), exportOffset = Ar.Read<int>();
        int importCount = Ar.Read<int>(), importOffset = Ar.Read<int>();

        Ar.Position = nameOffset;
        NameMap = new FName[nameCount];
        for (int i = 0; i < nameCount; i++)
        {
            NameMap[i] = new FName(Ar.ReadFString());
            if (version >= 504) Ar.Position += 4;                       // name hashes
        }

        Ar.Position = importOffset;
        var imports = new FName[importCount];
        for (int i = 0; i < importCount; i++)
        {
            Ar.Position += 20;                                          // class package, class name, outer
            imports[i] = Ar.ReadFName();
        }

        Ar.Position = exportOffset;
        var exports = new FObjectExport[exportCount];
        var classIndex = new int[exportCount];
        for (int i = 0; i < exportCount; i++)
        {
            classIndex[i] = Ar.Read<int>();
            Ar.Position += version >= 508 ? 12 : 8;                     // super, template, outer
            var e = exports[i] = new FObjectExport { ObjectName = Ar.ReadFName() };
            Ar.Read<uint>();                                            // object flags
            if (version >= 511) { e.SerialSize = Ar.Read<long>(); e.SerialOffset = Ar.Read<long>(); }
            else { e.SerialSize = Ar.Read<int>(); e.SerialOffset = Ar.Read<int>(); }
            Ar.Position += 32 + (version >= 365 ? 4 : 0) + (version >= 485 ? 4 : 0) + (version >= 507 ? 20 : 0);
        }
        for (int i = 0; i < exportCount; i++)
            exports[i].ClassName = classIndex[i] switch
            {
                < 0 => imports[-classIndex[i] - 1].Text,
                > 0 => exports[classIndex[i] - 1].ObjectName.Text,
                _ => "Class",
            };
        ExportMap = exports;
    }

    public override string ToString() => Name;
}

/// <summary>A reference as read from the dump (package path, export index, path inside the package), or an export itself.</summary>
public class ResolvedObject
{
    readonly DefaultFileProvider _provider;
    readonly string _package, _innerPath;
    readonly int _index = -1;
    readonly UObject _object;

    public FName Name { get; }

    internal ResolvedObject(UObject obj) { _object = obj; Name = new FName(obj.Name); }

    /// <summary>From {"ObjectName": "Class'Path'", "ObjectPath": "&lt;package&gt;.&lt;export index&gt;"}.</summary>
    internal ResolvedObject(JObject reference, DefaultFileProvider provider)
    {
        _provider = provider;
        string objectName = (string)reference["ObjectName"] ?? "";
        int q = objectName.IndexOf('\'');
        _innerPath = q >= 0 && objectName.EndsWith('\'') && objectName.Length > q + 1 ? objectName[(q + 1)..^1] : objectName;
        Name = new FName(_innerPath[(_innerPath.LastIndexOfAny(['.', ':']) + 1)..]);
        string objectPath = (string)reference["ObjectPath"];
        int dot = objectPath?.LastIndexOf('.') ?? -1;
        if (dot < 0) return;
        _package = provider.FixPath(objectPath[..dot]);
        if (!int.TryParse(objectPath[(dot + 1)..], out _index)) _index = -1;
    }

    public string GetPathName(bool includePackage = true) =>
        _object?.GetPathName() ?? (_package is null ? _innerPath : $"{_package}.{_innerPath}");

    /// <summary>The export, or null when its package or export is missing.</summary>
    public UObject Load() => _object ?? (_package is null || _index < 0 ? null : _provider.LoadExport(_package, _index));

    public override string ToString() => GetPathName();
}

/// <summary>Which class an export of a given type is created as; registered classes win.</summary>
public static class ObjectTypeRegistry
{
    static readonly Dictionary<string, Type> Registered = new();

    public static void RegisterClass(string typeName, Type type) => Registered[typeName] = type;

    internal static Type Resolve(string type, out bool registered)
    {
        registered = Registered.TryGetValue(type, out var t);
        return registered ? t : ExportTypes.For(type);
    }
}
