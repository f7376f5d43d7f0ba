// Part of the stand-in for the game install (stubs/SampleGame): writes a package as a real UE4.18 split
// package, P.uasset/P.umap (summary, name map, import map, export map, depends map) and P.uexp (each
// export's tagged properties, None, then its native data), offsets counted over the two files in turn.
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

static partial class Game
{
    sealed record Import(string ClassPackage, string ClassName, int Outer, string Name);
    static readonly Dictionary<Pkg, List<Import>> importMaps = [];

    /// <summary>The package index of an import of p, added when new (imports keep their order).</summary>
    static int ImportIndex(Pkg p, Import i)
    {
        if (!importMaps.TryGetValue(p, out var list)) importMaps[p] = list = [];
        int at = list.IndexOf(i);
        if (at < 0) { list.Add(i); at = list.Count - 1; }
        return -at - 1;
    }

    static int PackageImport(Pkg p, string package) => ImportIndex(p, new("/Script/CoreUObject", "Package", 0, package));
    static int ClassImport(Pkg p, string cls) => ImportIndex(p, new("/Script/CoreUObject", "Class", PackageImport(p, "/Script/Engine"), cls));

    /// <summary>A reference ({ObjectName, ObjectPath}) as a package index of p: its export + 1, else an import of
    /// the object (after its package and outers). Native data that names an object calls this before Binary.</summary>
    static int Index(Pkg p, JToken reference)
    {
        if (reference is not JObject r) return 0;
        string path = (string)r["ObjectPath"], objectName = (string)r["ObjectName"];
        int dot = path.LastIndexOf('.');
        string file = FilePath(path[..dot]);
        if (file.Equals(p.File, StringComparison.OrdinalIgnoreCase)) return int.Parse(path[(dot + 1)..]) + 1;
        string cls = objectName[..objectName.IndexOf('\'')];
        string[] chain = objectName[(cls.Length + 1)..^1].Split(':', '.');
        int outer = PackageImport(p, file.StartsWith("SummerCamp/Content/") ? "/Game/" + file["SummerCamp/Content/".Length..]
            : file.StartsWith('/') ? file : "/" + file.Replace("/Content/", "/"));
        // The objects it lies in are the imports of that name already there, else plain objects.
        for (int i = 0; i < chain.Length - 1; i++)
        {
            int at = importMaps[p].FindIndex(x => x.Outer == outer && x.Name == chain[i]);
            outer = at >= 0 ? -at - 1 : ImportIndex(p, new("/Script/CoreUObject", "Object", outer, chain[i]));
        }
        return ImportIndex(p, new("/Script/Engine", cls, outer, chain[^1]));
    }

    /// <summary>Writes p.Binary and p.Uexp from p's exports.</summary>
    static void Binary(Pkg p)
    {
        var names = new List<string>();
        var nameIndex = new Dictionary<string, int>();
        var classes = p.Exports.Select(e => e.Json["Class"] is JObject c ? Index(p, c) : ClassImport(p, e.Type)).ToList();
        var supers = p.Exports.Select(e => Index(p, e.Json["SuperStruct"])).ToList();
        var templates = p.Exports.Select(e => Index(p, e.Json["Template"])).ToList();

        var uexp = new Ue(p, names, nameIndex);
        var spans = new List<(long Offset, long Size)>();
        foreach (var e in p.Exports)
        {
            long start = uexp.BaseStream.Position;
            uexp.Properties(e.Props);
            uexp.Write(e.Native ?? []);
            spans.Add((start, uexp.BaseStream.Position - start));
        }
        uexp.Write(0x9E2A83C1u);                       // a .uexp ends with the package tag
        p.Uexp = uexp.Bytes();

        var imports = importMaps.GetValueOrDefault(p) ?? [];
        foreach (var i in imports) { uexp.Name(i.ClassPackage); uexp.Name(i.ClassName); uexp.Name(i.Name); }
        foreach (var e in p.Exports) uexp.Name(e.Name);
        uexp.Name("None");

        // The summary's size doesn't depend on its values: a first pass measures it.
        p.Binary = Header(Header(0).Length);

        // The .uasset: the summary (alone when summary is 0, to measure it), name, import, export and depends
        // maps, and an empty asset registry.
        byte[] Header(int summary)
        {
            var w = new Ue(p, names, nameIndex);
            int nameOffset = summary;
            int importOffset = nameOffset + names.Sum(n => FStringSize(n) + 4);
            int exportOffset = importOffset + 28 * imports.Count;
            int dependsOffset = exportOffset + 104 * p.Exports.Count;
            int registryOffset = dependsOffset + 4 * p.Exports.Count;
            int total = registryOffset + 4;
            w.Write(0x9E2A83C1u);
            w.Write(-7);                                    // legacy file version
            w.Write(864);                                   // legacy UE3 version
            w.Write(513);                                   // UE4 file version (4.18)
            w.Write(0);                                     // licensee version
            w.Write(0);                                     // custom versions
            w.Write(total);                                 // total header size: the .uasset's length
            w.FString("None");                              // folder name
            w.Write(0x80000000u | 0x200u | (p.Ext == ".umap" ? 0x20000u : 0));   // filter editor only, cooked, map
            w.Write(names.Count); w.Write(nameOffset);
            w.Write(0); w.Write(0);                         // gatherable text data
            w.Write(p.Exports.Count); w.Write(exportOffset);
            w.Write(imports.Count); w.Write(importOffset);
            w.Write(dependsOffset);
            w.Write(0); w.Write(0);                         // soft package references
            w.Write(0);                                     // searchable names
            w.Write(0);                                     // thumbnail table
            w.Write(new byte[16]);                          // package guid
            w.Write(1); w.Write(p.Exports.Count); w.Write(names.Count);   // one generation
            for (int i = 0; i < 2; i++)                     // saved by, compatible with: 4.18.0
            {
                w.Write((ushort)4); w.Write((ushort)18); w.Write((ushort)0); w.Write(0u); w.FString("");
            }
            w.Write(0u);                                    // compression flags
            w.Write(0);                                     // compressed chunks
            w.Write(0u);                                    // package source
            w.Write(0);                                     // additional packages to cook
            w.Write(registryOffset);
            w.Write((long)total + p.Uexp.Length);           // bulk data start
            w.Write(0);                                     // world tile info
            w.Write(0);                                     // chunk ids
            w.Write(0); w.Write(-1);                        // preload dependencies
            if (summary == 0) return w.Bytes();

            foreach (var n in names) { w.FString(n); w.Write(0); }   // two name hashes, unused by readers
            foreach (var i in imports)
            {
                w.Name(i.ClassPackage); w.Name(i.ClassName); w.Write(i.Outer); w.Name(i.Name);
            }
            for (int k = 0; k < p.Exports.Count; k++)
            {
                var e = p.Exports[k];
                bool cdo = e.Name.StartsWith("Default__");
                w.Write(classes[k]); w.Write(supers[k]); w.Write(templates[k]);
                w.Write(e.Outer is null ? 0 : e.Outer.Index + 1);
                w.Name(e.Name);
                w.Write(cdo ? 0x31u : e.Outer is null ? 0xBu : 0x8u);   // CDO and archetype; public, standalone; transactional
                w.Write(spans[k].Size); w.Write(total + spans[k].Offset);
                w.Write(0); w.Write(0); w.Write(0);         // forced export, not for client, not for server
                w.Write(new byte[16]);                      // package guid
                w.Write(0u);                                // package flags
                w.Write(0);                                 // not always loaded for editor game
                w.Write(e.Outer is null && !cdo ? 1 : 0);   // is asset
                w.Write(-1); w.Write(0); w.Write(0); w.Write(0); w.Write(0);   // preload dependencies
            }
            foreach (var _ in p.Exports) w.Write(0);        // depends map: none
            w.Write(0);                                     // asset registry data: none
            return w.Bytes();
        }
    }

    static int FStringSize(string s) => 4 + (s.All(c => c < 128) ? s.Length + 1 : 2 * s.Length + 2);

    /// <summary>A writer of UE4 archives: FNames against the package's name map, FStrings, tagged properties.</summary>
    sealed class Ue(Pkg p, List<string> names, Dictionary<string, int> nameIndex) : BinaryWriter(new MemoryStream())
    {
        public byte[] Bytes() => ((MemoryStream)BaseStream).ToArray();

        /// <summary>An FName: the index of its base in the name map and its number, "Foo_2" as ("Foo", 3).</summary>
        public void Name(string s)
        {
            s ??= "None";
            int number = 0;
            var m = Regex.Match(s, @"^(.+)_(0|[1-9]\d{0,8})$");
            if (m.Success) { s = m.Groups[1].Value; number = int.Parse(m.Groups[2].Value) + 1; }
            if (!nameIndex.TryGetValue(s, out int i)) { nameIndex[s] = i = names.Count; names.Add(s); }
            Write(i); Write(number);
        }

        public void FString(string s)
        {
            if (s.Length == 0) { Write(0); return; }
            bool ascii = s.All(c => c < 128);
            Write(ascii ? s.Length + 1 : -(s.Length + 1));
            Write(ascii ? Encoding.ASCII.GetBytes(s + "\0") : Encoding.Unicode.GetBytes(s + "\0"));
        }

        /// <summary>Tagged properties ("Name[2]" is element 2 of Name), then None.</summary>
        public void Properties(JObject props)
        {
            foreach (var (key, value) in props)
            {
                var m = Regex.Match(key, @"^(.*)\[(\d+)\]$");
                string name = m.Success ? m.Groups[1].Value : key;
                var (type, extra) = Kind(name, value);
                var body = new Ue(p, names, nameIndex);
                body.Value(name, value, false);
                var bytes = body.Bytes();
                Name(name); Name(type); Write(bytes.Length); Write(m.Success ? int.Parse(m.Groups[2].Value) : 0);
                switch (type)
                {
                    case "StructProperty": Name(extra); Write(new byte[16]); break;
                    case "BoolProperty": Write((byte)((bool)value ? 1 : 0)); break;
                    case "ByteProperty" or "ArrayProperty": Name(extra); break;
                }
                Write((byte)0);                         // no property guid
                Write(bytes);
            }
            Name("None");
        }

        static bool Shape(JObject o, params string[] keys) => o.Count == keys.Length && keys.All(o.ContainsKey);
        static readonly Regex guid = new(@"^[0-9A-Fa-f]{8}(-[0-9A-Fa-f]{8}){3}$");

        /// <summary>A value's property type and its tag's extra name (struct, enum or inner type).</summary>
        static (string Type, string Extra) Kind(string name, JToken v) => v switch
        {
            null or { Type: JTokenType.Null } => ("ObjectProperty", null),
            { Type: JTokenType.Boolean } => ("BoolProperty", null),
            { Type: JTokenType.Integer } => (long)v is < int.MinValue or > int.MaxValue ? ("Int64Property", null) : ("IntProperty", null),
            { Type: JTokenType.Float } => ("FloatProperty", null),
            { Type: JTokenType.String } when guid.IsMatch((string)v) => ("StructProperty", "Guid"),
            { Type: JTokenType.String } when ((string)v).Contains("::") => ("ByteProperty", ((string)v).Split("::")[0]),
            { Type: JTokenType.String } => ("NameProperty", null),
            JArray a => ("ArrayProperty", Kind(name, a.FirstOrDefault(x => x.Type != JTokenType.Null)).Type),
            JObject o when o.ContainsKey("ObjectPath") => ("ObjectProperty", null),
            JObject o when o.ContainsKey("AssetPathName") => ("SoftObjectProperty", null),
            JObject o when o.ContainsKey("SourceString") => ("TextProperty", null),
            JObject o => ("StructProperty", Struct(o) ?? name),
            _ => ("StrProperty", null),
        };

        /// <summary>The math struct a value's shape names, or null for a struct of its own properties.</summary>
        static string Struct(JObject o) =>
            Shape(o, "X", "Y", "Z") ? "Vector" : Shape(o, "X", "Y") ? "Vector2D" : Shape(o, "X", "Y", "Z", "W") ? "Quat" :
            Shape(o, "Pitch", "Yaw", "Roll") ? "Rotator" :
            Shape(o, "R", "G", "B", "A") ? o.Properties().All(x => x.Value.Type == JTokenType.Integer) ? "Color" : "LinearColor" : null;

        void Value(string name, JToken v, bool element)
        {
            var (type, extra) = Kind(name, v);
            switch (type)
            {
                case "BoolProperty": if (element) Write((byte)((bool)v ? 1 : 0)); break;
                case "IntProperty": Write((int)v); break;
                case "Int64Property": Write((long)v); break;
                case "FloatProperty": Write((float)v); break;
                case "NameProperty" or "ByteProperty": Name((string)v); break;
                case "StrProperty": FString(v.ToString()); break;
                case "ObjectProperty": Write(Index(p, v)); break;
                case "SoftObjectProperty": Name((string)v["AssetPathName"]); FString((string)v["SubPathString"] ?? ""); break;
                case "TextProperty":
                    Write(0); Write((byte)0);           // flags, history: base
                    FString(""); FString(""); FString((string)v["SourceString"] ?? "");
                    break;
                case "StructProperty" when extra == "Guid":
                    foreach (var part in ((string)v).Split('-')) Write(Convert.ToUInt32(part, 16));
                    break;
                case "StructProperty" when extra == "Color":
                    foreach (var c in "BGRA") Write((byte)(int)v[c.ToString()]);
                    break;
                case "StructProperty" when Struct((JObject)v) != null:
                    foreach (var k in extra == "Rotator" ? ["Pitch", "Yaw", "Roll"] : extra == "LinearColor" ? ["R", "G", "B", "A"] : new[] { "X", "Y", "Z", "W" })
                        if (v[k] != null) Write((float)v[k]);
                    break;
                case "StructProperty": Properties((JObject)v); break;
                case "ArrayProperty":
                    var a = (JArray)v;
                    Write(a.Count);
                    var items = new Ue(p, names, nameIndex);
                    foreach (var x in a) items.Value(name, x, true);
                    var bytes = items.Bytes();
                    if (extra == "StructProperty")
                    {
                        // Struct elements follow one inner tag: name, type, size, index, struct name, guid, guid flag.
                        Name(name); Name("StructProperty"); Write(bytes.Length); Write(0);
                        Name(Kind(name, a.First(x => x.Type != JTokenType.Null)).Extra); Write(new byte[16]); Write((byte)0);
                    }
                    Write(bytes);
                    break;
            }
        }
    }
}
