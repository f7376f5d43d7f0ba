/*
 * Writes level sequences as JSON files under a sequences folder, working through a queue of
 * packages that starts from the given list. Each package's exports are reparsed as JObjects, and
 * the LevelSequence export's MovieScene is found through the export index at the end of its object
 * path. Tracks from object bindings, master tracks and the camera cut track are flattened together
 * with their sections. A section that points at a sub-sequence queues that sub-sequence's package,
 * and the seen set stops any package from being processed twice.
 */
using CUE4Parse.FileProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class SequenceExporter
{
    // Dump every level sequence reachable from the given packages, following
    // sub-sequences into their host packages.
    public static void Write(IFileProvider provider, string outDir, IEnumerable<string> packages)
    {
        var outPath = Path.Combine(outDir, "sequences");
        Directory.CreateDirectory(outPath);

        var queue = new Queue<string>(packages);
        var seen = new HashSet<string>();
        // Compared case-insensitively, so a name that differs only in case also counts as already
        // taken.
        var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        while (queue.TryDequeue(out var package))
        {
            if (!seen.Add(package)) continue;
            // Each export goes through Newtonsoft serialization and is parsed back, so every
            // lookup below works on its JSON shape, with its properties under Properties.
            var loaded = provider.LoadPackage(package).GetExports().Select(e => JObject.Parse(JsonConvert.SerializeObject(e))).ToList();

            var root = loaded.FirstOrDefault(e => e["Type"]?.ToString() == "LevelSequence");
            var movieScene = ResolveExport(root?["Properties"]?["MovieScene"], loaded);
            // A package without a LevelSequence export, or whose MovieScene reference does not
            // resolve, is reported and skipped.
            if (root is null || movieScene is null)
            {
                Console.WriteLine($"{package}: no level sequence");
                continue;
            }

            var ms = (JObject)movieScene["Properties"]!;
            JObject? refs = root!["Properties"]?["ObjectReferences"] as JObject;
            var tracks = new JArray();

            foreach (var b in ms["ObjectBindings"] as JArray ?? [])
                foreach (var t in b["Tracks"] as JArray ?? [])
                    tracks.Add(ExportTrack(t, b["ObjectGuid"]?.ToString(), queue, loaded));
            foreach (var t in ms["MasterTracks"] as JArray ?? [])
                tracks.Add(ExportTrack(t, null, queue, loaded));
            if (ms["CameraCutTrack"] is JObject cut)
                tracks.Add(ExportTrack(cut, null, queue, loaded));

            var possessables = new JArray();
            foreach (var p in ms["Possessables"] as JArray ?? [])
            {
                var guid = p["Guid"]?.ToString() ?? "";
                // ObjectReferences is looked up by the binding's GUID with its dashes removed.
                var key = guid.Replace("-", "");
                // Class is the text between the first pair of single quotes, e.g.
                // "Class'/Script/Engine.CameraActor'" gives "/Script/Engine.CameraActor".
                possessables.Add(new JObject
                {
                    ["Guid"] = guid,
                    ["Name"] = p["Name"],
                    ["Class"] = p["PossessedObjectClass"]?["ObjectName"]?.ToString().Split('\'').ElementAtOrDefault(1),
                    ["Parent"] = p["ParentGuid"]?.ToString() is var parent && parent != "00000000-00000000-00000000-00000000" ? parent : null,
                    ["Object"] = refs?[key]?["ObjectPath"]
                });
            }

            // MovieScene playback range is the playable window.
            var range = ms["PlaybackRange"];
            // Start and End fall back to 0 when the playback range has no bound values.
            var layout = new JObject
            {
                ["Name"] = root["Name"],
                ["Start"] = range?["LowerBound"]?["Value"] ?? 0.0,
                ["End"] = range?["UpperBound"]?["Value"] ?? 0.0,
                ["Bindings"] = possessables,
                ["Tracks"] = tracks
            };
            var file = Path.Combine(outPath, root["Name"] + ".json");
            // A name another package's sequence already took is qualified by this package's path.
            if (!written.Add(file)) file = Path.Combine(outPath, package.TrimStart('/').Replace('/', '.') + ".json");
            File.WriteAllText(file, layout.ToString(Formatting.Indented));
            Console.WriteLine($"{file}: {possessables.Count} bindings, {tracks.Count} tracks");
        }
    }

    /// <summary>
    /// Reads the number after the last dot of an ObjectPath as an index into this package's
    /// exports, so "Pkg.3" gives loaded[3]. A missing path, a non-numeric suffix or an out-of-range
    /// index yields null.
    /// </summary>
    private static JObject? ResolveExport(JToken? r, List<JObject> loaded)
    {
        var p = r?["ObjectPath"]?.ToString();
        if (p is null) return null;
        var dot = p.LastIndexOf('.');
        return dot >= 0 && int.TryParse(p[(dot + 1)..], out var n) && n >= 0 && n < loaded.Count ? loaded[n] : null;
    }

    // The host package of sub/shot sections is queued for export.
    private static JObject ExportSection(JToken r, Queue<string> queue, List<JObject> loaded)
    {
        var e = ResolveExport(r, loaded);
        // The properties are deep-cloned so the removals below leave the loaded export unchanged.
        var p = (JObject)(e?["Properties"]?.DeepClone() ?? new JObject());
        p.Remove("Easing");
        p.Remove("Signature");
        if (p["SubSequence"]?["ObjectPath"]?.ToString() is { } s)
            queue.Enqueue(s[..s.LastIndexOf('.')]);
        return new JObject { ["Type"] = e?["Type"], ["Props"] = p };
    }

    /// <summary>
    /// Section lists under any of the four keys go through ExportSection into one Sections array,
    /// and the rest of the properties become Props. Binding is the owning object's GUID, or null
    /// for master and camera-cut tracks.
    /// </summary>
    private static JObject ExportTrack(JToken r, string? binding, Queue<string> queue, List<JObject> loaded)
    {
        var e = ResolveExport(r, loaded);
        var p = (JObject)(e?["Properties"]?.DeepClone() ?? new JObject());
        var sections = new JArray();
        foreach (var key in new[] { "Sections", "AnimationSections", "ParticleSections", "AudioSections" })
        {
            if (p[key] is JArray list) foreach (var s in list) sections.Add(ExportSection(s, queue, loaded));
            p.Remove(key);
        }
        p.Remove("Signature");
        p.Remove("EvalOptions");
        return new JObject { ["Binding"] = binding, ["Type"] = e?["Type"], ["Props"] = p, ["Sections"] = sections };
    }
}
