/*
 * Turns animation notifies into JSON objects keyed by sequence name, sometimes also under a
 * montage-qualified key or a killer/counselor key chosen by folder. Props, Blendables and Gore
 * each load the given paths and gather one kind of notify with its montage time. For a montage,
 * each notify is then remapped into the local time of every slot segment it overlaps, using the
 * segment's start position, play rate and loop count. Collect first scans every AM_ montage file
 * in the provider to build a table of cues by stripped segment name, so a plain sequence gets both
 * its own sound notifies and the cues its montage segments carry. Referenced meshes and textures
 * are handed to the caller's queue callback and named through the path callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse_Conversion;
using CUE4Parse_Conversion.Animations;
using CUE4Parse_Conversion.Exporters;
using Newtonsoft.Json.Linq;

// Animation notifies are baked into JSON here, one method per kind, keyed by the sequence they play on.

static class AnimSounds
{
    // Prop spawns are notify states on montages; each is cut to the segments it overlaps and keyed
    // by the sequence of that segment.
    public static JObject Props(IFileProvider provider, IEnumerable<string> animations, Action<UObject> queue, Func<USkeletalMesh, string> meshPath)
    {
        JObject json = new();
        foreach (string path in animations)
        {
            // Load returns null when loading fails, so failed assets and anything that is not a
            // montage are skipped.
            if (Load(provider, path) is not UAnimMontage montage)
                continue;
            List<(float Start, float End, string Mesh, string Socket, bool HideBody)> spawns = [];
            foreach (FStructFallback notify in montage.GetOrDefault("Notifies", Array.Empty<FStructFallback>()))
            {
                // A missing state gives a null ExportType, which fails the comparison below and
                // skips the notify.
                UObject? state = notify.GetOrDefault<FPackageIndex?>("NotifyStateClass")?.Load();
                if (state?.ExportType != "SCPropSpawnerNotifyState")
                    continue;
                // The prop mesh is queued for export; a notify with no mesh still records the
                // spawn, with an empty mesh path.
                USkeletalMesh? mesh = state.GetOrDefault<FPackageIndex?>("SkeletalPropMesh")?.Load() as USkeletalMesh;
                if (mesh != null)
                    queue(mesh);
                // LinkValue is the notify's start in montage time, and its end is that start plus
                // Duration.
                float start = notify.GetOrDefault<float>("LinkValue");
                spawns.Add((start, start + notify.GetOrDefault<float>("Duration"),
                    mesh == null ? "" : meshPath(mesh), state.GetOrDefault<FName>("SocketName").Text,
                    state.GetOrDefault<bool>("bHideEquippedItem", true)));
            }
            if (spawns.Count == 0)
                continue;
            foreach (FSlotAnimationTrack track in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
            foreach (FAnimSegment seg in track.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
            {
                if (seg.AnimReference.ResolvedObject?.Name.Text is not { } own)
                    continue;
                // A zero play rate is treated as 1 and a negative rate by its magnitude, so the
                // division below never uses zero.
                float rate = seg.AnimPlayRate == 0f ? 1f : Math.Abs(seg.AnimPlayRate);
                // The segment's end in montage time is its clip span divided by the rate, times at
                // least one loop. For example, StartPos 2, AnimStartTime 0.5, AnimEndTime 1.5,
                // rate 2 and LoopingCount 0 give an end of 2 + 1 / 2 × 1 = 2.5.
                float end = seg.StartPos + (seg.AnimEndTime - seg.AnimStartTime) / rate * Math.Max(seg.LoopingCount, 1);
                List<JArray> mine = [];
                foreach ((float start, float stop, string mesh, string socket, bool hide) in spawns)
                {
                    // Overlap is half-open, so a spawn that only touches a segment boundary is
                    // left out.
                    if (start >= end || stop <= seg.StartPos)
                        continue;
                    // Each spawn is clamped to the segment, then moved into the sequence's own
                    // time as AnimStartTime + (t − StartPos) × rate. With the segment above, a
                    // spawn from 1.0 to 2.2 becomes 0.5 to 0.9.
                    mine.Add(new JArray(
                        seg.AnimStartTime + (Math.Max(start, seg.StartPos) - seg.StartPos) * rate,
                        seg.AnimStartTime + (Math.Min(stop, end) - seg.StartPos) * rate,
                        mesh, socket, hide));
                }
                if (mine.Count == 0)
                    continue;
                // Keys are the bare sequence name and montage/sequence, plus killer/ or counselor/
                // when the path lies under that character folder.
                List<string> keys = [own, $"{montage.Name}/{own}"];
                if (path.Contains("/Characters/Killers/", StringComparison.OrdinalIgnoreCase))
                    keys.Add($"killer/{own}");
                if (path.Contains("/Characters/Counselors/", StringComparison.OrdinalIgnoreCase))
                    keys.Add($"counselor/{own}");
                // The first montage to write a key keeps it, and later montages that play the same
                // sequence add nothing under that key.
                foreach (string key in keys)
                    if (!json.ContainsKey(key))
                        json[key] = new JArray(mine);
            }
        }
        return json;
    }

    // Post-process blendables on montages, with their material's parameter defaults and the
    // notify's own texture overrides and intensity hooks.
    public static JObject Blendables(IFileProvider provider, IEnumerable<string> animations, Action<UObject> queue, Func<UObject, string> texturePath)
    {
        JObject json = new();
        foreach (string path in animations)
        {
            if (Load(provider, path) is not UAnimMontage montage)
                continue;
            List<(float Start, float End, JObject Value)> effects = [];
            foreach (FStructFallback notify in montage.GetOrDefault("Notifies", Array.Empty<FStructFallback>()))
            {
                UObject? state = notify.GetOrDefault<FPackageIndex?>("NotifyStateClass")?.Load();
                if (state?.ExportType != "SCPostProcessBlendableNotify")
                    continue;
                // A blendable notify with no material instance is dropped.
                UObject? material = state.GetOrDefault<FPackageIndex?>("MaterialInstance")?.Load();
                if (material == null)
                    continue;
                float start = notify.GetOrDefault<float>("LinkValue");
                JObject textures = new();
                JObject scalars = new();
                // Parameter defaults come from scanning every export in the material's package for
                // parameter expressions, not from the instance alone.
                foreach (UObject export in material.Owner!.GetExports())
                {
                    string? name = export.GetOrDefault<FName>("ParameterName").Text;
                    // Exports with no parameter name, or the name None, are not parameters and are
                    // skipped.
                    if (name == null || name == "None")
                        continue;
                    if (export.ExportType == "MaterialExpressionScalarParameter")
                        scalars[name] = export.GetOrDefault<float>("DefaultValue");
                    // The prefix test matches every texture-sample-parameter expression type, and
                    // only textures that load are queued and recorded.
                    if (export.ExportType.StartsWith("MaterialExpressionTextureSampleParameter"))
                    {
                        UObject? tex = export.GetOrDefault<FPackageIndex?>("Texture")?.Load();
                        if (tex != null)
                        {
                            queue(tex);
                            textures[name] = texturePath(tex);
                        }
                    }
                }
                // Overrides are written after the defaults, so an override replaces the default
                // texture of the same parameter name.
                foreach (FStructFallback entry in state.GetOrDefault("OverrideTextures", Array.Empty<FStructFallback>()))
                {
                    UObject? tex = entry.GetOrDefault<FPackageIndex?>("Texture")?.Load();
                    if (tex == null)
                        continue;
                    queue(tex);
                    textures[entry.GetOrDefault<FName>("ParameterName").Text] = texturePath(tex);
                }
                // Each intensity hook becomes [parameter name, use blend-in, use blend-out].
                JArray hooks = new(state.GetOrDefault("IntensityHooks", Array.Empty<FStructFallback>()).Select(h => new JArray(
                    h.GetOrDefault<FName>("ParameterName").Text,
                    h.GetOrDefault<bool>("UseBlendIn"),
                    h.GetOrDefault<bool>("UseBlendOut"))));
                // When properties are absent, blend times default to 0.25, intensity runs from 0
                // to 1, and ForAll is false.
                effects.Add((start, start + notify.GetOrDefault<float>("Duration"), new JObject
                {
                    ["Material"] = material.Name,
                    ["Textures"] = textures,
                    ["Scalars"] = scalars,
                    ["BlendIn"] = state.GetOrDefault<float>("BlendInTime", 0.25f),
                    ["BlendOut"] = state.GetOrDefault<float>("BlendOutTime", 0.25f),
                    ["Min"] = state.GetOrDefault<float>("MinIntensity", 0f),
                    ["Max"] = state.GetOrDefault<float>("MaxIntensity", 1f),
                    ["ForAll"] = state.GetOrDefault<bool>("PlayForAllClients"),
                    ["Hooks"] = hooks,
                }));
            }
            if (effects.Count == 0)
                continue;
            foreach (FSlotAnimationTrack track in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
            foreach (FAnimSegment seg in track.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
            {
                if (seg.AnimReference.ResolvedObject?.Name.Text is not { } own)
                    continue;
                float rate = seg.AnimPlayRate == 0f ? 1f : Math.Abs(seg.AnimPlayRate);
                float end = seg.StartPos + (seg.AnimEndTime - seg.AnimStartTime) / rate * Math.Max(seg.LoopingCount, 1);
                // The overlap test and time remap match Props. Each effect is deep-cloned so that
                // per-segment Start and End values never touch the shared template.
                List<JObject> mine = effects.Where(w => w.Start < end && w.End > seg.StartPos).Select(w =>
                {
                    JObject copy = (JObject)w.Value.DeepClone();
                    copy["Start"] = seg.AnimStartTime + (Math.Max(w.Start, seg.StartPos) - seg.StartPos) * rate;
                    copy["End"] = seg.AnimStartTime + (Math.Min(w.End, end) - seg.StartPos) * rate;
                    return copy;
                }).ToList();
                if (mine.Count == 0)
                    continue;
                // Unlike Props, there is no bare or montage-qualified key, so montages outside the
                // killer and counselor folders produce no entries.
                List<string> keys = [];
                if (path.Contains("/Characters/Killers/", StringComparison.OrdinalIgnoreCase))
                    keys.Add($"killer/{own}");
                if (path.Contains("/Characters/Counselors/", StringComparison.OrdinalIgnoreCase))
                    keys.Add($"counselor/{own}");
                foreach (string key in keys)
                    if (!json.ContainsKey(key))
                        json[key] = new JArray(mine);
            }
        }
        return json;
    }

    /// <summary>
    /// The object path repeats the last path part as the object name, so /Game/A/AM_Run loads
    /// /Game/A/AM_Run.AM_Run. Any exception is printed and gives null, so one bad asset is skipped
    /// and the run continues.
    /// </summary>
    static UObject? Load(IFileProvider provider, string path)
    {
        try { return provider.LoadPackageObject($"{path}.{path.Split('/')[^1]}"); }
        catch (Exception e) { Console.WriteLine($"anim sounds {path}: {e.Message}"); return null; }
    }

    /// <summary>
    /// Returns the cue JSON keyed by animation name, along with the cue asset paths that were
    /// referenced, for the caller to use.
    /// </summary>
    public static (JObject Json, List<string> Cues) Collect(IFileProvider provider, IEnumerable<string> animations)
    {
        // Montages carry their cues per segment. Every montage in the game is read so that a sequence
        // played on its own still gets the cues placed on the segments that use it.
        Dictionary<string, List<(float Start, string Cue)>> bySegment = new(StringComparer.OrdinalIgnoreCase);
        // Segments are matched by name without the `AM_` and gender prefixes, and again without a
        // trailing two-digit number; the first montage to claim a name keeps it.
        foreach (string file in provider.Files.Keys.Where(k => k.EndsWith(".uasset") && k.Split('/')[^1].StartsWith("AM_", StringComparison.OrdinalIgnoreCase)).Order())
            if (Load(provider, $"/Game/{file["SummerCamp/Content/".Length..^".uasset".Length]}") is UAnimMontage montage)
                foreach ((string segment, List<(float, string)> marks) in BySegment(montage))
                    if (marks.Count > 0)
                    {
                        // TryAdd keeps the first montage's cues. Segments with no cues were
                        // filtered out above, so they never claim a name.
                        bySegment.TryAdd(Bare(segment), marks);
                        bySegment.TryAdd(Unnumbered(segment), marks);
                    }

        JObject json = new();
        List<string> cues = [];
        // When this variable is set, every stored segment name that contains its value is printed
        // along with its cues.
        string? debugFilter = Environment.GetEnvironmentVariable("F13_ANIM_SOUNDS_DEBUG");
        if (debugFilter != null)
            foreach (string k in bySegment.Keys.Where(k => k.Contains(debugFilter)))
                Console.WriteLine($"segment {k}: {string.Join(", ", bySegment[k])}");
        void Take(string name, List<(float Time, string Cue)> found)
        {
            // An empty list or an already written name is ignored, so the first source with cues
            // for a name wins.
            if (found.Count == 0 || json.ContainsKey(name)) return;
            // Only cue remainders that contain a slash are collected as asset paths, which leaves
            // out bare voice event names.
            cues.AddRange(found.Select(n => Kind(n.Cue).Remainder).Where(c => c.Contains('/')));
            // Duplicate (time, cue) pairs are dropped and the rest sorted by time. Each cue is cut
            // to its prefix plus the last part after any dot or slash, so
            // MUSIC:/Game/Audio/Track.Track becomes MUSIC:Track.
            json[name] = new JArray(found.Distinct().OrderBy(n => n.Time).Select(n => new JArray(n.Time,
                Kind(n.Cue).Prefix + Kind(n.Cue).Remainder.Split('.')[^1].Split('/')[^1])));
        }

        foreach (string path in animations)
        {
            UObject? obj = Load(provider, path);
            if (obj is UAnimMontage montage)
            {
                // Each montage segment is offered under its sequence name, montage/sequence, and
                // killer/ by folder; montages get no counselor key here.
                foreach ((string segment, List<(float, string)> found) in BySegment(montage))
                {
                    Take(segment, found);
                    Take($"{montage.Name}/{segment}", found);
                    if (path.Contains("/Characters/Killers/", StringComparison.OrdinalIgnoreCase))
                        Take($"killer/{segment}", found);
                }
                // A montage is fully handled above, so it skips the plain-sequence path.
                continue;
            }
            if (obj == null)
                continue;
            // A plain sequence combines its own notifies with the cues of a montage segment that
            // matches its Bare name, or failing that its Unnumbered name. A cue found both ways is
            // removed by Distinct in Take.
            List<(float, string)> own = Sounds(obj).ToList();
            if (bySegment.TryGetValue(Bare(obj.Name), out List<(float, string)>? siblings) || bySegment.TryGetValue(Unnumbered(obj.Name), out siblings))
                own.AddRange(siblings);
            Take(obj.Name, own);
        }
        return (json, cues);
    }

    /// <summary>
    /// Drops a leading AM_ and then a one-letter f or m prefix with its underscore, so AM_F_Hit and
    /// M_Hit both become Hit.
    /// </summary>
    static string Bare(string name) => Regex.Replace(name, "^(AM_)?[fFmM]_", "");

    /// <summary>
    /// After Bare, drops a trailing underscore and exactly two digits, so AM_m_Kill_03 becomes
    /// Kill, while Kill_3 is left unchanged.
    /// </summary>
    static string Unnumbered(string name) => Regex.Replace(Bare(name), "_\\d\\d$", "");

    // Sound, voice and music notifies with their times; voice and music cues carry a prefix.
    static IEnumerable<(float Time, string Cue)> Sounds(UObject obj)
    {
        foreach (FStructFallback ns in obj.GetOrDefault("Notifies", Array.Empty<FStructFallback>()))
        {
            UObject? notify = ns.GetOrDefault<FPackageIndex?>("Notify")?.Load();
            float time = ns.GetOrDefault<float>("LinkValue");
            // Any other notify type, or a notify that fails to load, yields nothing.
            switch (notify?.ExportType)
            {
                case "AnimNotify_PlaySound":
                    // The sound's path comes from the resolved reference, without loading the
                    // sound asset.
                    if (notify!.GetOrDefault<FPackageIndex?>("Sound")?.ResolvedObject?.GetPathName(true) is { } sound)
                        yield return (time, sound);
                    break;
                case "SCAnimNotify_PlayCounselorVO":
                    string? voiceEvent = notify!.GetOrDefault<FName>("VoiceOverEvent").Text;
                    // A voice event is stored by its name alone, which holds no slash, so Take
                    // does not collect it as an asset path.
                    if (voiceEvent != null && voiceEvent != "None")
                        yield return (time, "VO:" + voiceEvent);
                    break;
                case "SCAnimNotify_PlayCounselorVOBySoundCue":
                    if (notify!.GetOrDefault<FPackageIndex?>("VoiceOverSoundCue")?.ResolvedObject?.GetPathName(true) is { } voice)
                        yield return (time, "VO:" + voice);
                    break;
                case "SCAnimNotify_PlayCinematicMusic":
                    if (notify!.GetOrDefault<FPackageIndex?>("MusicTrackToPlay")?.ResolvedObject?.GetPathName(true) is { } music)
                        yield return (time, "MUSIC:" + music);
                    break;
            }
        }
    }

    // A montage's cues split by segment, in the time of the segment's own sequence.
    static List<(string Segment, List<(float Time, string Cue)> Cues)> BySegment(UAnimMontage montage)
    {
        // The montage's cues are read once, and each segment then filters its own time window from
        // that list.
        List<(float Time, string Cue)> sounds = Sounds(montage).ToList();
        List<(string Segment, List<(float Time, string Cue)> Cues)> result = [];
        foreach (FSlotAnimationTrack track in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
        {
            List<FAnimSegment> segments = (track.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>()).ToList();
            foreach (FAnimSegment seg in segments)
            {
                if (seg.AnimReference.ResolvedObject?.Name.Text is not { } own)
                    continue;
                float rate = seg.AnimPlayRate == 0f ? 1f : Math.Abs(seg.AnimPlayRate);
                float length = (seg.AnimEndTime - seg.AnimStartTime) / rate * Math.Max(seg.LoopingCount, 1);
                // The last segment also keeps a cue placed right at the montage's end; the others leave
                // a cue on their boundary to the segment that follows.
                float end = seg.StartPos + length + (ReferenceEquals(seg, segments[^1]) ? 0.001f : -0.0001f);
                result.Add((own, sounds
                    .Where(s => s.Time >= seg.StartPos - 0.0001f && s.Time < end)
                    .Select(s => (seg.AnimStartTime + (s.Time - seg.StartPos) * rate, s.Cue))
                    .ToList()));
            }
        }
        return result;
    }

    // Blood masks, limb detaches and limb mesh swaps, each with the time it fires at.
    public static JObject Gore(IFileProvider provider, IEnumerable<string> animations, Action<UObject> queue, Func<UObject, string> texturePath)
    {
        JObject json = new();
        foreach (string path in animations)
        {
            // Both montages and plain sequences are accepted here, unlike Props and Blendables.
            if (Load(provider, path) is not UAnimSequenceBase seq)
                continue;
            List<(float Time, JObject Value)> notifies = [];
            foreach (FStructFallback ns in seq.GetOrDefault("Notifies", Array.Empty<FStructFallback>()))
            {
                UObject? notify = ns.GetOrDefault<FPackageIndex?>("Notify")?.Load();
                if (notify == null)
                    continue;
                // Detach notifies keep their mask under BloodMaskOverride, while the other kinds
                // use BloodMask.
                string mask = notify.ExportType == "SCDetachLimbAnimNotify" ? "BloodMaskOverride" : "BloodMask";
                UObject? tex = null;
                // If reading the mask as a package reference throws, the error is swallowed and
                // the soft object path below is tried instead.
                try { tex = notify.GetOrDefault<FPackageIndex?>(mask)?.Load(); }
                catch { }
                // A soft path that is empty or None is not loaded.
                if (tex == null && notify.GetOrDefault<FSoftObjectPath?>(mask) is { AssetPathName.Text: { Length: > 0 } and not "None" } soft && soft.TryLoad(out UObject? softTex))
                    tex = softTex;
                string? maskPath = null;
                if (tex != null)
                {
                    queue(tex);
                    maskPath = texturePath(tex);
                }
                // Each supported notify type maps to one JSON shape. Other types give null and are
                // dropped below.
                JObject? value = notify.ExportType switch
                {
                    "SCApplyBloodMaskAnimNotify" => new JObject
                    {
                        ["Kind"] = "Blood",
                        ["Limb"] = notify.GetOrDefault<FName>("Limb").Text,
                        ["Mask"] = maskPath,
                        ["Parameter"] = notify.GetOrDefault<FName>("TextureParameter").Text,
                        ["Elements"] = new JArray(notify.GetOrDefault("MaterialElementIndices", Array.Empty<int>())),
                    },
                    "SCDetachLimbAnimNotify" => new JObject
                    {
                        ["Kind"] = "Detach",
                        ["Limb"] = notify.GetOrDefault<FName>("LimbToDetach").Text,
                        ["Impulse"] = notify.GetOrDefault<FVector?>("Impulse") is { } v ? new JArray(v.X, v.Y, v.Z) : new JArray(0, 0, 0),
                        ["Mask"] = maskPath,
                        ["ShowLimb"] = notify.GetOrDefault<bool>("bShowLimbAfterDetach"),
                    },
                    "SCLimbMeshSwapAnimNotify" => new JObject
                    {
                        ["Kind"] = "Swap",
                        ["Limb"] = notify.GetOrDefault<FName>("LimbToSwap").Text,
                        ["Name"] = notify.GetOrDefault<FName>("LimbSwapName").Text,
                        ["Mesh"] = SwapAsset(notify, queue),
                    },
                    _ => null,
                };
                // Entries are stored with their montage time, and a Time field is set only when
                // they are cloned per segment or sequence.
                if (value != null)
                    notifies.Add((ns.GetOrDefault<float>("LinkValue"), value));
            }
            if (notifies.Count == 0)
                continue;

            // A montage's notifies go to the segment they fall in, in that sequence's time; a
            // sequence's own notifies keep their plain in-clip times.
            if (seq is UAnimMontage montage)
                foreach (FSlotAnimationTrack track in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
                foreach (FAnimSegment seg in track.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
                {
                    if (seg.AnimReference.ResolvedObject?.Name.Text is not { } own)
                        continue;
                    float rate = seg.AnimPlayRate == 0f ? 1f : Math.Abs(seg.AnimPlayRate);
                    float end = seg.StartPos + (seg.AnimEndTime - seg.AnimStartTime) / rate * Math.Max(seg.LoopingCount, 1);
                    // Gore notifies are single points, so a notify goes to the one segment whose
                    // half-open window holds it, with no boundary tolerance.
                    Add(own, notifies.Where(n => n.Time >= seg.StartPos && n.Time < end).Select(n =>
                    {
                        JObject copy = (JObject)n.Value.DeepClone();
                        copy["Time"] = seg.AnimStartTime + (n.Time - seg.StartPos) * rate;
                        return copy;
                    }));
                }
            else
                Add(seq.Name, notifies.Select(n => { JObject copy = (JObject)n.Value.DeepClone(); copy["Time"] = n.Time; return copy; }));

            // Keyed by the sequence's name, and again with a killer or counselor prefix by folder;
            // notifies for a name that is already present are appended.
            void Add(string seqName, IEnumerable<JObject> mine)
            {
                List<string> names = new() { seqName };
                if (path.Contains("/Characters/Killers/", StringComparison.OrdinalIgnoreCase))
                    names.Add("killer/" + seqName);
                if (path.Contains("/Characters/Counselors/", StringComparison.OrdinalIgnoreCase))
                    names.Add("counselor/" + seqName);
                // The entries are materialized once and reused for every key name.
                List<JObject> items = mine.ToList();
                foreach (string name in names)
                    if (json[name] is JArray existing)
                        foreach (JObject n in items)
                            existing.Add(n);
                    else
                        json[name] = new JArray(items);
            }
        }
        return json;
    }

    // The swapped-in limb is a skeletal mesh, so it is queued and named by its glTF export path.
    static string? SwapAsset(UObject notify, Action<UObject> queue)
    {
        // An empty or None soft path, or a mesh that fails to load as a skeletal mesh, gives null
        // for Mesh.
        if (notify.GetOrDefault<FSoftObjectPath?>("MeshToSwap") is not { AssetPathName.Text: { Length: > 0 } and not "None" } soft ||
            !soft.TryLoad(out USkeletalMesh? mesh))
            return null;
        queue(mesh);
        // The name matches the path the skinned-asset exporter would save the queued mesh to, with
        // a .glb extension.
        return new SkinnedAssetExporter(mesh).SavePath + ".glb";
    }

    /// <summary>
    /// Splits a cue into its VO: or MUSIC: prefix and the rest; a plain sound path gets an empty
    /// prefix, so VO:Scream gives (VO:, Scream).
    /// </summary>
    internal static (string Prefix, string Remainder) Kind(string cue) =>
        cue.StartsWith("VO:") ? ("VO:", cue[3..])
        : cue.StartsWith("MUSIC:") ? ("MUSIC:", cue[6..])
        : ("", cue);
}
