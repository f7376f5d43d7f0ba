// Part of the CUE4Parse stand-in (stubs/CUE4Parse): exports and their properties, read from the
// package's JSON dump entry.
using System.Text.RegularExpressions;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Assets.Objects.Properties;
using CUE4Parse.UE4.Assets.Readers;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets.Exports;

public abstract class AbstractPropertyHolder
{
    internal Package Pkg;
    internal JObject PropertiesJson = [];
    List<FPropertyTag> _properties;

    /// <summary>One tag per key; "Name[2]" gives Name "Name" and ArrayIndex 2.</summary>
    public List<FPropertyTag> Properties => _properties ??= PropertiesJson.Properties().Select(p =>
    {
        var m = Regex.Match(p.Name, @"^(.*)\[(\d+)\]$");
        return new FPropertyTag
        {
            Name = new FName(m.Success ? m.Groups[1].Value : p.Name),
            ArrayIndex = m.Success ? int.Parse(m.Groups[2].Value) : 0,
            Tag = new FPropertyTagType(p.Value, Pkg),
        };
    }).ToList();

    /// <summary>The first property of that name converted to T; the default when absent or not convertible.</summary>
    public T GetOrDefault<T>(string name, T defaultValue = default, StringComparison comparisonType = StringComparison.Ordinal)
    {
        var tag = Properties.FirstOrDefault(p => string.Equals(p.Name.Text, name, comparisonType));
        return tag is not null && tag.Tag.TryGet(typeof(T), out var value) ? (T)value : defaultValue;
    }

    public bool TryGetValue<T>(out T obj, params string[] names)
    {
        foreach (var name in names)
            if (Properties.FirstOrDefault(p => p.Name.Text == name) is { } tag && tag.Tag.TryGet(typeof(T), out var value))
            {
                obj = (T)value;
                return true;
            }
        obj = default;
        return false;
    }
}

[JsonConverter(typeof(UObjectJsonConverter))]
public class UObject : AbstractPropertyHolder
{
    public string Name { get; private set; }
    /// <summary>The class name ("StaticMesh", "BP_Car_C").</summary>
    public string ExportType { get; private set; }
    public IPackage Owner => Pkg;
    /// <summary>The export's entry in the package's dump.</summary>
    internal JObject Json;
    /// <summary>The outer export, null at top level.</summary>
    internal UObject OuterObject;
    internal int ExportIndex;

    public ResolvedObject Outer => OuterObject is null ? null : new ResolvedObject(OuterObject);
    public ResolvedObject Class => Json["Class"] is JObject r ? new ResolvedObject(r, Pkg.Provider) : null;
    public ResolvedObject Template => Json["Template"] is JObject r ? new ResolvedObject(r, Pkg.Provider) : null;

    internal void Init(Package pkg, JObject json, int index)
    {
        Pkg = pkg;
        Json = json;
        ExportIndex = index;
        Name = (string)json["Name"] ?? "None";
        ExportType = (string)json["Type"] ?? "Object";
        PropertiesJson = json["Properties"] as JObject ?? [];
    }

    /// <summary>The path inside the package: Top, or Top:Sub.SubSub.</summary>
    internal string InnerPath
    {
        get
        {
            var chain = new List<string>();
            for (var o = this; o is not null && chain.Count < 64; o = o.OuterObject) chain.Insert(0, o.Name);
            return chain.Count == 1 ? chain[0] : chain[0] + ":" + string.Join(".", chain.Skip(1));
        }
    }

    public string GetPathName() => $"{Pkg.Name}.{InnerPath}";

    /// <summary>A typed key of the dump entry (native data) converted to T.</summary>
    internal T Native<T>(string key, T fallback = default) => PropertyConverter.TryConvert(Json[key], typeof(T), Pkg, out var v) ? (T)v : fallback;

    /// <summary>Reads past the tagged properties up to None, leaving Ar at the native data.</summary>
    public virtual void Deserialize(FAssetArchive Ar, long validPos)
    {
        while (Ar.ReadFName().Text != "None")
        {
            string type = Ar.ReadFName().Text;
            int size = Ar.Read<int>();
            Ar.Read<int>();                                             // array index
            Ar.Position += type switch
            {
                "StructProperty" => 24,                                 // struct name + guid
                "BoolProperty" => 1,
                "ByteProperty" or "EnumProperty" or "ArrayProperty" or "SetProperty" => 8,
                "MapProperty" => 16,
                _ => 0,
            };
            if (Ar.Read<byte>() != 0) Ar.Position += 16;                // property guid
            Ar.Position += size;
        }
    }

    public override string ToString() => GetPathName();
}

/// <summary>Writes Type, Name, Outer, Class, Template (when set) and Properties, references in file form.</summary>
internal class UObjectJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(UObject).IsAssignableFrom(objectType);
    public override bool CanRead => false;
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var o = (UObject)value;
        var j = new JObject { ["Type"] = o.ExportType, ["Name"] = o.Name };
        if (o.OuterObject is not null) j["Outer"] = o.OuterObject.Name;
        foreach (var key in new[] { "Class", "Template" })
            if (o.Json[key] is JObject r) j[key] = o.Pkg.Provider.FixReferences(r);
        j["Properties"] = o.Pkg.Provider.FixReferences(o.PropertiesJson);
        j.WriteTo(writer);
    }
}
