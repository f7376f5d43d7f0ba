using System.Text.RegularExpressions;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Writers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// toFile turns a widget path into the package path that LoadPackage accepts, and queue receives
/// every texture whose ".png" path gets recorded.
/// </summary>
internal class WidgetExporter(IFileProvider provider, string outDir, Action<UObject> queue, Func<string,string> toFile)
{
    /// <summary>
    /// Widget paths already handled by any Trees call on this instance, compared
    /// case-insensitively. It stops cycles and repeats when nested blueprints refer to each other.
    /// </summary>
    private readonly HashSet<string> done = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Every file this class writes goes under outDir/ui.
    /// </summary>
    private string Dir => Path.Combine(outDir, "ui");

    public int Fonts(string game)
    {
        // Fonts are read from the installed game folder, not from the provider.
        string src = Path.Combine(game, "SummerCamp", "Content", "UI", "Font");
        if (!Directory.Exists(src)) return 0;
        string dst = Path.Combine(Dir, "fonts");
        Directory.CreateDirectory(dst);
        int n = 0;
        foreach (string f in Directory.GetFiles(src, "*.ufont"))
        {
            // Each .ufont file is copied byte for byte under the same base name with a .ttf
            // extension, replacing any existing copy. The return value counts the copies.
            File.Copy(f, Path.Combine(dst, Path.GetFileNameWithoutExtension(f) + ".ttf"), true);
            n++;
        }
        return n;
    }

    public int ClassTextures()
    {
        string clsFile = Path.Combine(outDir, "classes.json");
        if (!File.Exists(clsFile)) return 0;
        // Collects the text between the quotes of every Texture2D'...' reference in classes.json.
        // Later these are matched only against bare file names.
        var wanted = Regex.Matches(File.ReadAllText(clsFile), @"Texture2D'([^']+)'")
            .Select(m => m.Groups[1].Value).ToHashSet(StringComparer.OrdinalIgnoreCase);
        string levelDir = Path.Combine(outDir, "levels");
        foreach (string f in Directory.Exists(levelDir) ? Directory.GetFiles(levelDir, "*.json") : [])
            foreach (Match m in Regex.Matches(File.ReadAllText(f), @"""(?:Killer)?MapTexture"":\s*\{\s*""AssetPathName"":\s*""[^""]*/([^/"".]+)\."))
                wanted.Add(m.Groups[1].Value);

        // A sorted, case-insensitive dictionary, so textures.json lists names in order, one entry
        // per name.
        var textures = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string path in provider.Files.Keys.Where(k => k.EndsWith(".uasset", StringComparison.OrdinalIgnoreCase)))
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // If several packages share a wanted name, only the first one that loads a Texture2D
            // is kept.
            if (!wanted.Contains(name) || textures.ContainsKey(name)) continue;
            // Strips the extension, so "Game/UI/T_Icon.uasset" becomes "Game/UI/T_Icon", and the
            // recorded file becomes "Game/UI/T_Icon.png".
            string rel = path[..^".uasset".Length];
            try
            {
                UTexture2D? t = provider.LoadPackage(rel).GetExports().OfType<UTexture2D>().FirstOrDefault();
                if (t == null) continue;
                queue(t);
                textures[name] = rel + ".png";
            }
            catch (Exception e) { Console.WriteLine($"texture {name}: {e.Message}"); }
        }
        // textures.json is written even when nothing matched, in which case it holds an empty
        // object.
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "textures.json"), JsonConvert.SerializeObject(textures, Formatting.Indented));
        return textures.Count;
    }

    /// <summary>
    /// Writes each widget blueprint's tree, from its WidgetTree's RootWidget, to ui/<name>.json, then
    /// the nested widget blueprints the tree holds, each path once. Returns how many were written.
    /// </summary>
    public int Trees(IEnumerable<string> paths)
    {
        int n = 0;
        foreach (string path in paths)
        {
            // Add returns false for a path seen before, so it is skipped and not counted.
            if (!done.Add(path)) continue;
            var nested = new List<string>();
            try
            {
                string name = path.Split('/')[^1];
                // First throws when the package has no export named after the last path segment
                // plus "_C". The catch logs this and moves on to any nested paths gathered so far.
                UObject cls = provider.LoadPackage(toFile(path)).GetExports().First(e => e.Name == name + "_C");
                UObject root = cls.GetOrDefault<FPackageIndex>("WidgetTree").Load().GetOrDefault<FPackageIndex>("RootWidget").Load();
                Directory.CreateDirectory(Dir);
                File.WriteAllText(Path.Combine(Dir, name + ".json"), Node(root, null, nested).ToString(Formatting.Indented));
                n++;
            }
            catch (Exception e) { Console.WriteLine($"widget {path}: {e.Message}"); }
            // Runs even when the write above failed, so nested paths Node added before an
            // exception are still exported. Their count is added to the total.
            n += Trees(nested);
        }
        return n;
    }

    private JObject Node(UObject w, UObject? slot, List<string> nested)
    {
        // Props drops "Slots" and "Slot" from the widget because the slot links are shown as
        // Children and as the child's Slot object.
        var o = new JObject { ["Type"] = w.ExportType, ["Name"] = w.Name, ["Props"] = Props(w, "Slots", "Slot") };
        // The slot's "Content" and "Parent" links are dropped since they point back to the child
        // and parent already placed in the tree.
        if (slot != null) o["Slot"] = new JObject { ["Type"] = slot.ExportType, ["Props"] = Props(slot, "Content", "Parent") };
        if (w.ExportType.EndsWith("_C"))
        {
            string? cls = w.Class?.GetPathName(true);
            if (cls != null)
            {
                // Blueprint instances have types ending in "_C". Dropping those two characters
                // turns "W_Foo_C" into "W_Foo".
                o["Class"] = w.ExportType[..^2];
                // A class path such as "SummerCamp/Content/UI/W_Foo.W_Foo_C" becomes
                // "/Game/UI/W_Foo", the form Trees expects.
                nested.Add("/" + cls.Replace("SummerCamp/Content/", "Game/").Split('.')[0]);
            }
        }
        var kids = new JArray();
        foreach (FPackageIndex slotRef in w.GetOrDefault<FPackageIndex[]>("Slots", []))
        {
            UObject? s = slotRef.Load<UObject>();
            UObject? c = s?.GetOrDefault<FPackageIndex?>("Content")?.Load<UObject>();
            // Slots that fail to load or have no Content are left out of Children.
            if (c != null) kids.Add(Node(c, s!, nested));
        }
        o["Children"] = kids;
        return o;
    }

    private JObject Props(UObject o, params string[] skip)
    {
        // Reads the "Properties" object from the library's JSON form of the object, using an empty
        // object if it is missing.
        var props = JObject.Parse(JsonConvert.SerializeObject(o))["Properties"] as JObject ?? [];
        foreach (string s in skip) props.Remove(s);
        return (JObject)Flatten(props);
    }

    private JToken Flatten(JToken t)
    {
        if (t is JObject obj)
        {
            // Any object with both ObjectName and ObjectPath is a reference. It is reduced to Name
            // and Path, and material, curve and texture targets are loaded to add their data.
            if (obj["ObjectName"] is { } name && obj["ObjectPath"] is { } path)
            {
                string n = name.ToString(), p = path.ToString();
                var res = new JObject { ["Name"] = n, ["Path"] = p };
                if (n.StartsWith("Material'") || n.StartsWith("MaterialInstanceConstant'"))
                {
                    try
                    {
                        var exports = provider.LoadPackage(p.Split('.')[0]).GetExports().ToList();
                        if (exports != null)
                        {
                            var texs = new JArray();
                            var scalars = new JObject();
                            var vecs = new JObject();
                            var texParams = new JObject();
                            foreach (UObject e in exports)
                            {
                                if (e.ExportType == "MaterialExpressionTextureSampleParameter2D")
                                {
                                    UTexture2D? tex = e.GetOrDefault<FPackageIndex?>("Texture")?.Load<UTexture2D>();
                                    // A texture parameter is recorded only under
                                    // TextureParameters. The continue keeps it out of the plain
                                    // Textures list.
                                    if (tex != null) { queue(tex); texParams[e.GetOrDefault("ParameterName", new FName()).Text] = tex.GetPathName().Split('.')[0] + ".png"; continue; }
                                }
                                if (e.ExportType == "MaterialExpressionTextureSample")
                                {
                                    UTexture2D? tex = e.GetOrDefault<FPackageIndex?>("Texture")?.Load<UTexture2D>();
                                    if (tex != null) { queue(tex); texs.Add(tex.GetPathName().Split('.')[0] + ".png"); }
                                }
                                else if (e.ExportType == "MaterialExpressionScalarParameter") scalars[e.GetOrDefault("ParameterName", new FName()).Text] = e.GetOrDefault("DefaultValue", 0f);
                                else if (e.ExportType == "MaterialExpressionVectorParameter")
                                {
                                    JToken? v = JObject.Parse(JsonConvert.SerializeObject(e))["Properties"]?["DefaultValue"];
                                    // Vector defaults become a four-element [R, G, B, A] array.
                                    if (v != null) vecs[e.GetOrDefault("ParameterName", new FName()).Text] = new JArray(v["R"], v["G"], v["B"], v["A"]);
                                }
                                else if (e.ExportType == "MaterialInstanceConstant"
                                    && JObject.Parse(JsonConvert.SerializeObject(e))["Properties"] is JObject mi)
                                {
                                    // An ObjectName such as "Material'M_Base'" splits on quotes
                                    // into "M_Base", the parent's bare name.
                                    res["Parent"] = mi["Parent"]?["ObjectName"]?.ToString().Split('\'')[1];
                                    foreach (JToken pv in mi["TextureParameterValues"] ?? new JArray())
                                    {
                                        string? tp = pv["ParameterValue"]?["ObjectPath"]?.ToString();
                                        if (tp == null) continue;
                                        UTexture2D? tex = provider.LoadPackage(tp.Split('.')[0]).GetExports().OfType<UTexture2D>().FirstOrDefault();
                                        if (tex != null) { queue(tex); texs.Add(tp.Split('.')[0] + ".png"); }
                                    }
                                    foreach (JToken sm in mi["ScalarParameterValues"] ?? new JArray()) scalars[sm["ParameterName"]!.ToString()] = sm["ParameterValue"];
                                    foreach (JToken vm in mi["VectorParameterValues"] ?? new JArray())
                                    {
                                        JToken? v = vm["ParameterValue"];
                                        if (v != null) vecs[vm["ParameterName"]!.ToString()] = new JArray(v["R"], v["G"], v["B"], v["A"]);
                                    }
                                }
                            }
                            res["Textures"] = texs;
                            res["Scalars"] = scalars;
                            res["Vectors"] = vecs;
                            // TextureParameters is added only when a parameter texture was found,
                            // while Textures, Scalars and Vectors are always present.
                            if (texParams.Count > 0) res["TextureParameters"] = texParams;
                        }
                    }
                    catch (Exception e) { Console.WriteLine($"material {p}: {e.Message}"); }
                }
                if (n.StartsWith("CurveFloat'"))
                {
                    try
                    {
                        UObject? c = provider.LoadPackage(p.Split('.')[0]).GetExports().FirstOrDefault(e => e.ExportType == "CurveFloat");
                        // Copies the curve's FloatCurve property as it is in the JSON, with no
                        // flattening.
                        if (c != null) res["FloatCurve"] = JObject.Parse(JsonConvert.SerializeObject(c))["Properties"]?["FloatCurve"];
                    }
                    catch (Exception e) { Console.WriteLine($"curve {p}: {e.Message}"); }
                }
                if (n.StartsWith("Texture2D'"))
                {
                    string rel = p.Split('.')[0];
                    try
                    {
                        UTexture2D? tex = provider.LoadPackage(rel).GetExports().OfType<UTexture2D>().FirstOrDefault();
                        // "File" is set only when the package holds a Texture2D. Otherwise the
                        // result keeps just Name and Path.
                        if (tex != null) { queue(tex); res["File"] = rel + ".png"; }
                    }
                    catch (Exception e) { Console.WriteLine($"texture {rel}: {e.Message}"); }
                }
                return res;
            }
            // Objects that are not references are rebuilt with each value flattened recursively.
            return new JObject(obj.Properties().Select(x => new JProperty(x.Name, Flatten(x.Value))));
        }
        if (t is JArray arr) return new JArray(arr.Select(Flatten));
        // Scalars and other leaf tokens are returned as detached copies, so the result shares no
        // tokens with the parsed input.
        return t.DeepClone();
    }
}
