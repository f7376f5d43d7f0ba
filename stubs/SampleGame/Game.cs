// The stand-in for the game install (stubs/SampleGame): builds the packages of a small game folder
// as JSON dumps (P.json beside an empty or binary P.uasset/P.umap), laid out as the README says.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>One package: its exports in order, written as P.json beside P.uasset or P.umap.</summary>
sealed class Pkg
{
    public readonly string File;      // SummerCamp/Content/X/Y
    public string Ext = ".uasset";
    public bool Real;                 // written as a real UE4 package (Game.Binary) beside its dump
    public byte[] Binary;             // a real UE4 package's bytes (with Uexp), else the file is empty
    public byte[] Uexp;
    public readonly List<Exp> Exports = [];

    public Pkg(string path) => File = Game.FilePath(path);
    public string Name => File.Split('/')[^1];

    /// <summary>Adds an export; outer is another export of this package, or null for top level.</summary>
    public Exp Add(string type, string name, Exp outer = null)
    {
        var e = new Exp(this, Exports.Count, type, name, outer);
        Exports.Add(e);
        return e;
    }

    /// <summary>The export named like the package (created as the given type when missing).</summary>
    public Exp Main(string type) => Exports.FirstOrDefault(e => e.Name == Name && e.Outer is null) ?? Add(type, Name);

    /// <summary>A blueprint class with its default object: Name_C and Default__Name_C, reused when the
    /// package already holds them (a given super replaces the class's).</summary>
    public (Exp Class, Exp Cdo) Blueprint(string type = "BlueprintGeneratedClass", Exp super = null)
    {
        if (Exports.FirstOrDefault(e => e.Name == Name + "_C") is { } old)
        {
            if (super != null) old.Key("SuperStruct", super.Ref);
            return (old, Exports.First(e => e.Name == "Default__" + Name + "_C"));
        }
        var cls = Add(type, Name + "_C");
        var cdo = Add(Name + "_C", "Default__" + Name + "_C");
        cdo.Json["Class"] = cls.Ref;
        cls.Key("ClassDefaultObject", cdo.Ref);
        if (super != null) cls.Key("SuperStruct", super.Ref);
        return (cls, cdo);
    }
}

/// <summary>One export of a package dump.</summary>
sealed class Exp
{
    public readonly Pkg Pkg;
    public readonly int Index;
    public readonly string Type, Name;
    public readonly Exp Outer;
    public readonly JObject Json;
    public readonly JObject Props = [];
    public byte[] Native;             // in a real package: the native data after the tagged properties

    public Exp(Pkg pkg, int index, string type, string name, Exp outer)
    {
        Pkg = pkg; Index = index; Type = type; Name = name; Outer = outer;
        Json = new JObject { ["Type"] = type, ["Name"] = name };
        if (outer != null) Json["Outer"] = outer.Name;
        Json["Properties"] = Props;
    }

    /// <summary>The path inside the package: SM_Rock, or Map:PersistentLevel.Actor.Comp.</summary>
    public string InnerPath
    {
        get
        {
            var chain = new List<string>();
            for (var e = this; e != null; e = e.Outer) chain.Insert(0, e.Name);
            return chain.Count == 1 ? chain[0] : chain[0] + ":" + string.Join(".", chain.Skip(1));
        }
    }

    public JObject Ref => new() { ["ObjectName"] = $"{Type}'{InnerPath}'", ["ObjectPath"] = $"{Pkg.File}.{Index}" };
    public string ObjectPath => "/Game/" + Pkg.File["SummerCamp/Content/".Length..] + "." + Name;

    /// <summary>Sets a property (values go through Game.Token).</summary>
    public Exp Set(string key, object value) { Props[key] = Game.Token(value); return this; }
    /// <summary>Sets a typed key beside Properties (native data).</summary>
    public Exp Key(string key, object value) { Json[key] = Game.Token(value); return this; }
    public Exp Template(Exp t) { Json["Template"] = t.Ref; return this; }
    public Exp Class(Exp c) { Json["Class"] = c.Ref; return this; }
}

/// <summary>The game folder being written and the value helpers of the dump's shapes.</summary>
static partial class Game
{
    static readonly Dictionary<string, Pkg> packages = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>"/Game/X/Y" or "SummerCamp/Content/X/Y" (an object path's ".Obj" dropped) in file form.</summary>
    public static string FilePath(string path)
    {
        if (path.StartsWith("/Game/")) path = "SummerCamp/Content/" + path["/Game/".Length..];
        int dot = path.LastIndexOf('.');
        return dot > path.LastIndexOf('/') ? path[..dot] : path;
    }

    /// <summary>The package at a path, created on first use.</summary>
    public static Pkg P(string path)
    {
        string file = FilePath(path);
        if (!packages.TryGetValue(file, out var p)) packages[file] = p = new Pkg(file);
        return p;
    }

    public static JToken Token(object value) => value switch
    {
        null => JValue.CreateNull(),
        JToken t => t,
        Exp e => e.Ref,
        System.Collections.IEnumerable list and not string => new JArray(list.Cast<object>().Select(Token)),
        _ => JToken.FromObject(value),
    };

    public static JObject V(float x, float y, float z) => new() { ["X"] = x, ["Y"] = y, ["Z"] = z };
    public static JObject V2(float x, float y) => new() { ["X"] = x, ["Y"] = y };
    public static JObject Rot(float pitch, float yaw, float roll) => new() { ["Pitch"] = pitch, ["Yaw"] = yaw, ["Roll"] = roll };
    public static JObject Quat(float x, float y, float z, float w) => new() { ["X"] = x, ["Y"] = y, ["Z"] = z, ["W"] = w };
    public static JObject Color(float r, float g, float b, float a = 1) => new() { ["R"] = r, ["G"] = g, ["B"] = b, ["A"] = a };
    public static JObject Text(string s) => new() { ["SourceString"] = s };
    /// <summary>A soft path: "/Game/X/Y" becomes "/Game/X/Y.Y"; a path with ".Obj" stays.</summary>
    public static JObject Soft(string path) => new()
    {
        ["AssetPathName"] = path.Split('/')[^1].Contains('.') ? path : path + "." + path.Split('/')[^1],
        ["SubPathString"] = "",
    };
    /// <summary>A struct of its own properties, from name/value pairs.</summary>
    public static JObject S(params (string Key, object Value)[] fields)
    {
        var o = new JObject();
        foreach (var (k, v) in fields) o[k] = Token(v);
        return o;
    }

    /// <summary>Writes every package: P.json and P.uasset/P.umap (and .uexp) under root.</summary>
    public static void WritePackages(string root)
    {
        foreach (var p in packages.Values)
        {
            if (p.Real) Binary(p);
            string file = Path.Combine(root, p.File);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file + ".json", new JArray(p.Exports.Select(e => e.Json)).ToString(Formatting.Indented));
            System.IO.File.WriteAllBytes(file + p.Ext, p.Binary ?? []);
            if (p.Uexp != null) System.IO.File.WriteAllBytes(file + ".uexp", p.Uexp);
        }
    }

    /// <summary>Writes a file below root, creating its folder.</summary>
    public static void WriteFile(string root, string rel, byte[] bytes)
    {
        string file = Path.Combine(root, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        System.IO.File.WriteAllBytes(file, bytes);
    }
}
