// Extracts the audio assets the game's presentation is built from: every named cue,
// written as its node tree with the decoded audio beside the JSON, the sound classes
// the mixes adjust, the sound mixes themselves, and the footstep tables the character
// animation graphs play from.

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Sound;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Assets;
using CUE4Parse_Conversion.Sounds;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class SoundExporter
{
    private IFileProvider Provider;
    private string OutDir;
    private Func<string, string> ToFile;
    private readonly HashSet<string> written = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string?> waves = new(StringComparer.OrdinalIgnoreCase);

    // The character animation graphs whose footstep switches the engine evaluates.
    public const string CounselorAnimBp = "/Game/Characters/Counselors/Base/Base_Counselor_AnimBP";
    public const string JasonAnimBp = "/Game/Characters/Killers/Jason/Base/Jason_AnimBP";

    public SoundExporter(IFileProvider provider, string outDir, Func<string, string> toFile)
    {
        Provider = provider; OutDir = outDir; ToFile = toFile;
    }

    private string Dir => Path.Combine(OutDir, "sounds");

    // Writes every cue or wave at the given paths and returns how many were written.
    public int Export(IEnumerable<string> paths)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "waves"));
        int n = 0;
        foreach (var path in paths)
        {
            // A failing asset is logged and skipped, and the rest still run.
            try { if (ExportCue(path)) n++; }
            catch (Exception e) { Console.WriteLine($"sound {path}: {e.Message}"); }
        }
        return n;
    }

    /// <summary>
    /// For example, "/Game/A/B.C" gives "C" and "/Game/A/B" gives "B".
    /// </summary>
    private static string NameOf(string path) => path.Split('.')[^1].Split('/')[^1];

    // One cue, written as its node tree with the decoded audio beside it.
    private bool ExportCue(string path)
    {
        var name = NameOf(path);
        // Names are compared case-insensitively, so a second asset with the same name is skipped.
        // The name is recorded before loading, so a cue whose load throws is not tried again.
        if (!written.Add(name)) return false;  // the same cue can be reach through several classes
        var pkg = Provider.LoadPackage(ToFile(path));
        // Whichever cue or wave export comes first is used.
        var cue = pkg.GetExports().FirstOrDefault(e => e is USoundCue or USoundWave);
        JObject j;
        if (cue is USoundWave wave)
        {
            // A bare wave gets unit volume and pitch and a WavePlayer root, so both kinds read the
            // same way.
            j = new JObject
            {
                ["Volume"] = 1f, ["Pitch"] = 1f,
                ["Root"] = WaveNode(wave, new JObject())
            };
        }
        else if (cue is USoundCue soundCue)
        {
            j = new JObject
            {
                ["Volume"] = soundCue.GetOrDefault("VolumeMultiplier", 1f),
                ["Pitch"] = soundCue.GetOrDefault("PitchMultiplier", 1f)
            };
            var attenuation = Attenuation(soundCue.GetOrDefault<FPackageIndex?>("AttenuationSettings"));
            if (attenuation is not null) j["Attenuation"] = attenuation;
            var first = soundCue.GetOrDefault<FPackageIndex?>("FirstNode")?.Load<UObject>();
            if (first is not null) j["Root"] = Node(first);
        }
        else
        {
            return false;
        }
        // The cue's own class (Music, SFX, Amb, ...) decides which sound mix's group
        // adjusts its volume.
        var classRef = cue.GetOrDefault<FPackageIndex?>("SoundClassObject");
        var soundClass = classRef is not null ? classRef.Load<UObject>() : null;
        if (soundClass is not null) j["SoundClass"] = soundClass.Name;
        File.WriteAllText(Path.Combine(Dir, $"{name}.json"), j.ToString(Formatting.Indented));
        return true;
    }

    // Every USoundClass in the sound classes folder, with its parent and own volume and
    // pitch.
    public void WriteSoundClasses()
    {
        var classes = new JObject();
        // Provider keys are already file paths, so no ToFile here.
        foreach (var path in Provider.Files.Keys.Where(k => k.Contains("/Sounds/SoundClasses/", StringComparison.OrdinalIgnoreCase) && k.EndsWith(".uasset")))
        {
            foreach (var export in Provider.LoadPackage(path).GetExports().Where(e => e.ExportType == "SoundClass"))
            {
                var props = export.GetOrDefault<FStructFallback>("Properties");
                classes[export.Name] = new JObject
                {
                    ["Parent"] = export.GetOrDefault<FPackageIndex?>("ParentClass")?.Load<UObject>()?.Name,
                    ["Volume"] = props?.GetOrDefault("Volume", 1f) ?? 1f,
                    ["Pitch"] = props?.GetOrDefault("Pitch", 1f) ?? 1f,
                    ["ApplyAmbientVolumes"] = props?.GetOrDefault("bApplyAmbientVolumes", false) ?? false
                };
            }
        }
        File.WriteAllText(Path.Combine(Dir, "sound_classes.json"), classes.ToString(Formatting.Indented));
    }

    // Every sound mix at the given paths: its timing and its per-class effects.
    public void WriteSoundMixes(IEnumerable<string> paths)
    {
        var mixes = new JObject();
        foreach (var path in paths)
        {
            foreach (var export in Provider.LoadPackage(ToFile(path)).GetExports().Where(e => e.ExportType == "SoundMix"))
            {
                var classEffects = new JArray();
                foreach (var effect in export.GetOrDefault<FStructFallback[]>("SoundClassEffects", []))
                {
                    classEffects.Add(new JObject
                    {
                        ["Class"] = effect.GetOrDefault<FPackageIndex?>("SoundClassObject")?.Load<UObject>()?.Name,
                        ["Volume"] = effect.GetOrDefault("VolumeAdjuster", 1f),
                        ["Pitch"] = effect.GetOrDefault("PitchAdjuster", 1f),
                        ["ApplyToChildren"] = effect.GetOrDefault("bApplyToChildren", false)
                    });
                }
                // A mix name seen again under another path replaces the earlier entry.
                mixes[export.Name] = new JObject
                {
                    ["InitialDelay"] = export.GetOrDefault("InitialDelay", 0f),
                    ["FadeInTime"] = export.GetOrDefault("FadeInTime", 0.2f),
                    ["Duration"] = export.GetOrDefault("Duration", -1f),
                    ["FadeOutTime"] = export.GetOrDefault("FadeOutTime", 0.2f),
                    ["Effects"] = classEffects
                };
            }
        }
        File.WriteAllText(Path.Combine(Dir, "sound_mixes.json"), mixes.ToString(Formatting.Indented));
    }

    // ----- nodes -----

    private static JObject Props(UObject o) =>
        JsonConvert.SerializeObject(o) is { } text && JObject.Parse(text)["Properties"] is JObject props
            ? props
            : new JObject();

    private static JObject? Attenuation(FPackageIndex? asset)
    {
        var att = asset?.Load<UObject>();
        if (att is null) return null;
        return Props(att)["Attenuation"] as JObject;
    }

    // A cue node: its type, its properties and its children, with wave players pointing
    // at the converted audio.
    private JObject Node(UObject node)
    {
        // For example, "SoundNodeWavePlayer" becomes "WavePlayer". The type checks below compare
        // against the shortened name.
        var type = node.ExportType.StartsWith("SoundNode") ? node.ExportType["SoundNode".Length..] : node.ExportType;
        var props = Props(node);
        props.Remove("ChildNodes");  // rebuilt below from the resolved children
        var j = new JObject { ["Type"] = type, ["Props"] = props };
        if (type == "WavePlayer")
        {
            var wave = node.GetOrDefault<FPackageIndex?>("SoundWave")?.Load<USoundWave>();
            // The soft pointer is only followed when the hard SoundWave reference is absent.
            if (wave is null && node.GetOrDefault<FSoftObjectPath?>("SoundWaveAssetPtr") is { AssetPathName.IsNone: false } softRef)
                wave = Provider.LoadPackage(ToFile(softRef.AssetPathName.Text)).GetExports().OfType<USoundWave>().FirstOrDefault();
            if (wave is not null) WaveNode(wave, j);
        }
        if (type == "Attenuation")
        {
            var att = Attenuation(node.GetOrDefault<FPackageIndex?>("AttenuationSettings"));
            if (att is not null) j["Settings"] = att;
        }
        var children = new JArray();
        foreach (var child in node.GetOrDefault<FPackageIndex[]>("ChildNodes", []))
            children.Add(child.Load<UObject>() is { } c ? Node(c) : JValue.CreateNull());
        j["Children"] = children;
        return j;
    }

    // Fills in a WavePlayer node for the wave; a cue that is a bare wave gets the same shape.
    private JObject WaveNode(USoundWave wave, JObject j)
    {
        j["Type"] = "WavePlayer";
        j["Wave"] = WaveFile(wave);
        var waveProps = Props(wave);
        j["WaveLooping"] = waveProps["bLooping"]?.Value<bool>() ?? false;
        j["WaveVolume"] = waveProps["Volume"]?.Value<float>() ?? 1f;
        j["WavePitch"] = waveProps["Pitch"]?.Value<float>() ?? 1f;
        // Node has already set Props; a bare wave needs an empty one here.
        if (!j.ContainsKey("Props")) j["Props"] = new JObject();
        return j;
    }

    // Writes the wave's converted audio next to the cue JSON. Waves shared between cues
    // share one file.
    private string? WaveFile(USoundWave wave)
    {
        // Keyed by wave name, case-insensitively. A failed decode is cached as null so it isn't
        // decoded again.
        if (waves.TryGetValue(wave.Name, out var cached)) return cached;
        SoundDecoder.Decode(wave, true, out var fmt, out var data);
        string? file = null;
        if (data is not null && !string.IsNullOrEmpty(fmt))
        {
            // The path is relative to the sounds folder, the same folder the cue JSON refers from.
            file = $"waves/{wave.Name}.{fmt.ToLowerInvariant()}";
            File.WriteAllBytes(Path.Combine(Dir, file), data);
        }
        else Console.WriteLine($"wave {wave.Name}: no data");
        waves[wave.Name] = file;
        return file;
    }

    // ----- playlists -----

    // The cues and waves the exported class and character JSON refer to, found among the
    // game's packages by asset name, preferring the copy under /Sounds/.
    public List<string> ClassSounds()
    {
        var hints = new[] { Path.Combine(OutDir, "classes.json") }
            .Concat(new[] { "counselors", "killers" }.Select(d => Path.Combine(OutDir, d)).Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "*.json")))
            .Where(File.Exists);
        var text = string.Join('\n', hints.Select(File.ReadAllText));
        var names = Regex.Matches(text, @"Sound(?:Cue|Wave)'([^']+)'")
            .Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The object name after the dot is taken; for example "/Game/Sounds/UI/Click.Click" gives
        // "Click".
        foreach (Match m in Regex.Matches(text, @"/Game/(?:Sounds|Music)/[\w/\-]+\.([\w\-]+)"))
            names.Add(m.Groups[1].Value);
        var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in Provider.Files.Keys.Where(k => k.EndsWith(".uasset", StringComparison.OrdinalIgnoreCase)))
        {
            var name = Path.GetFileNameWithoutExtension(path);
            // The first match is kept unless it lies outside /Sounds/ and a later one lies inside.
            // Among several copies under /Sounds/, the first one listed wins.
            if (names.Contains(name)
                && (!found.TryGetValue(name, out var prev) || (!prev.Contains("/Sounds/", StringComparison.OrdinalIgnoreCase) && path.Contains("/Sounds/", StringComparison.OrdinalIgnoreCase))))
                found[name] = path;
        }
        foreach (var name in names.Where(n => !found.ContainsKey(n))) Console.WriteLine($"sound {name}: not found");
        // The ".uasset" is dropped so these are package paths, as Export expects.
        return [.. found.Values.Select(k => k[..^".uasset".Length])];
    }

    // ----- footstep tables -----

    // The state-indexed sound tables the game's footsteps and landings play from. The
    // counselor and Jason animation graphs each carry their own copy of the tables.
    private static readonly string[] FootstepFunctions = ["GetFootstepSound", "GetLandingSound", "GetFootstepInWater"];

    public List<string> FootstepTables()
    {
        var counselor = FootstepTables(CounselorAnimBp, "footsteps.json");
        var jason = FootstepTables(JasonAnimBp, "footsteps_jason.json");
        var list = new List<string>(counselor.Count + jason.Count);
        // SetCount gives the list its length so the span below can be written; the counselor paths
        // come first, then Jason's, and paths found in both appear twice.
        CollectionsMarshal.SetCount(list, counselor.Count + jason.Count);
        Span<string> listSpan = CollectionsMarshal.AsSpan(list);
        int offset = 0;
        Span<string> counselorSpan = CollectionsMarshal.AsSpan(counselor); counselorSpan.CopyTo(listSpan.Slice(offset, counselorSpan.Length));     offset += counselorSpan.Length;
        Span<string> jasonSpan = CollectionsMarshal.AsSpan(jason); jasonSpan.CopyTo(listSpan.Slice(offset, jasonSpan.Length));     offset += jasonSpan.Length;
        return list;
    }

    public List<string> FootstepTables(string animBp, string outName)
    {
        // This can run before Export has created the folder.
        Directory.CreateDirectory(Dir);
        var file = ToFile(animBp);
        var package = (Package)Provider.LoadPackage(file);
        // The .uasset bytes come first and the .uexp bytes after them, so an export's SerialOffset
        // indexes straight into this combined array.
        var data = Provider.SavePackage(file).OrderBy(f => f.Key.EndsWith(".uexp")).SelectMany(f => f.Value).ToArray();
        var soundPaths = new List<string>();
        var byFunction = new JObject();
        foreach (var functionName in FootstepFunctions)
        {
            var export = package.ExportMap.FirstOrDefault(e => e.ObjectName.Text == functionName);
            // A function this graph lacks is left out of the JSON.
            if (export is null)
            {
                continue;
            }
            // Only this function's own bytes are scanned, so switches in other functions aren't
            // picked up.
            var body = data.AsSpan((int)export.SerialOffset, (int)export.SerialSize).ToArray();
            var grouped = new JArray();
            foreach (var (states, fallback) in Switches(body))
            {
                var names = states.Select(static c => c is null ? null : NameOf(c)).ToList();
                soundPaths.AddRange(states.Where(static c => c is not null)!);
                var female = names.Count(static n => n is not null && n.Contains("Female", StringComparison.OrdinalIgnoreCase));
                // Every name with "Female" also contains "Male", so those are excluded from the
                // male count.
                var male = names.Count(static n => n is not null && n.Contains("Male", StringComparison.OrdinalIgnoreCase) && !n.Contains("Female", StringComparison.OrdinalIgnoreCase));
                var run = names.Count(static n => n is not null && n.Contains("Run", StringComparison.OrdinalIgnoreCase));
                var walk = names.Count(static n => n is not null && n.Contains("Walk", StringComparison.OrdinalIgnoreCase));
                grouped.Add(new JObject
                {
                    ["Gender"] = female + male == 0 ? "" : female >= male ? "female" : "male",
                    ["Gait"] = functionName == "GetLandingSound" ? "land" : run > walk ? "run" : walk > run ? "walk" : "",
                    ["Surfaces"] = new JArray(names),
                    ["Default"] = fallback is null ? null : NameOf(fallback)
                });
                if (fallback is not null) soundPaths.Add(fallback);
            }
            // When no switch is recognised, every /Game/ path in the raw bytes is listed instead,
            // without grouping.
            if (grouped.Count == 0)
            {
                var text = Encoding.ASCII.GetString(body);
                var refs = Regex.Matches(text, @"/Game/[\w/]+\.\w+").Select(static m => m.Value).Distinct().ToList();
                soundPaths.AddRange(refs);
                byFunction[functionName] = new JArray(refs.Select(NameOf));
            }
            else
            {
                byFunction[functionName] = grouped;
            }
        }
        File.WriteAllText(Path.Combine(Dir, outName), byFunction.ToString(Formatting.Indented));
        // Full paths, not bare names, so the result can be passed on to Export.
        return [.. soundPaths.Distinct()];
    }

    // String constants the function stores in its temps: 0F <slot:4> 00 <slot:4> 67 1F
    // followed by the zero-terminated text, keyed by slot.
    private static Dictionary<int, string?> Temps(byte[] b)
    {
        var temps = new Dictionary<int, string?>();
        // Stopping at i + 12 < b.Length keeps the slot reads (up to i+9) and the 67 1F check
        // inside the buffer.
        for (int i = 0; i + 12 < b.Length; i++)
        {
            // A match needs 0F at i, zero at i+5, the same 4-byte slot at i+1 and i+6, and 67 1F
            // at i+10; the text starts at i+12.
            if (b[i] != 0x0F || b[i+5] != 0 || b[i+10] != 0x67 || b[i+11] != 0x1F) continue;
            int slot = BitConverter.ToInt32(b, i + 1);
            if (BitConverter.ToInt32(b, i + 6) != slot) continue;
            int nul = Array.IndexOf(b, (byte)0, i + 12);
            if (nul < 0) continue;
            var text = Encoding.ASCII.GetString(b, i + 12, nul - i - 12);
            // An empty string is stored as null, so its state shows as null in the table. A slot
            // assigned again later overwrites the earlier text.
            temps[slot] = text.Length == 0 ? null : text;
        }
        return temps;
    }

    // One state-indexed list per switch: 69 <count:2>, then one case per state
    // (24 <index> ... 00 <slot:4>) naming the temp that holds its sound, and an optional
    // default 00 <slot:4> after the cases.
    private static IEnumerable<(List<string?> States, string? Fallback)> Switches(byte[] b)
    {
        var temps = Temps(b);
        // The scan moves on one byte at a time, even after a switch is found.
        for (int i = 0; i + 8 < b.Length; i++)
        {
            if (b[i] != 0x69) continue;
            int count = BitConverter.ToUInt16(b, i + 1);
            // Counts outside 2..64 are taken as a stray 69 byte rather than a switch.
            if (count is < 2 or > 64) continue;
            int j = i + 7;
            // The byte at i+7 must be 0 or 1; the cases then start five bytes on, at i+12.
            if (j >= b.Length || (b[j] != 0 && b[j] != 1)) continue;
            j += 5;
            var states = new List<string?>();
            bool ok = true;
            for (int k = 0; k < count && ok; k++)
            {
                // Each case is 11 bytes: 24, the state index (which must equal k), a zero at +6
                // and the temp slot at +7. One case whose slot isn't a known temp drops the whole
                // switch.
                if (j + 11 > b.Length || b[j] != 0x24 || b[j+1] != k || b[j+6] != 0 || !temps.TryGetValue(BitConverter.ToInt32(b, j + 7), out var t)) { ok = false; break; }
                states.Add(t);
                // For example, with count 3 the cases take i+12..i+44 and a default slot is read
                // at i+46.
                j += 11;
            }
            if (!ok) continue;
            string? fb = null;
            // The default is only read when the byte after the last case is zero; an unknown slot
            // leaves it null.
            if (j + 5 <= b.Length && b[j] == 0)
                temps.TryGetValue(BitConverter.ToInt32(b, j + 1), out fb);
            yield return (states, fb);
        }
    }
}
