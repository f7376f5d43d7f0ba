/*
 * Reads animation and class-default data from packages loaded through the shared provider and
 * turns it into exporter records: curve keys, named time windows, stat arrays, face-animation
 * names and values, and voice-over mappings. Some methods serialize a loaded object to JSON with
 * Newtonsoft and read nested properties by path, while others read typed properties directly with
 * GetOrDefault. Shake records camera-shake class paths in the shared shakeClasses dictionary as
 * Windows names them. FaceAnim writes into the caller's values and info, and queues sequence
 * packages through ExportPropAnims. Most list-returning methods give null instead of an empty
 * result, so callers can tell that nothing was found.
 */
using System.Globalization;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.Engine.Curves;
using CUE4Parse.UE4.Objects.UObject;


internal partial class CounselorExporter
{
    // Anims

    SortedDictionary<string, List<CurveKey>>? MontageCurves(string path)
    {
        // The object path is the package path plus its last segment, so "/Game/A/M_Walk" loads
        // "/Game/A/M_Walk.M_Walk"; the JSON round trip lets the nested curve data be read by
        // property path.
        var montage = provider.LoadPackageObject(path + "." + path.Split("/")[^1]);
        var json = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(montage));
        SortedDictionary<string, List<CurveKey>> curves = new();
        // A missing link anywhere in the property chain falls back to an empty array, which yields
        // no curves.
        foreach (var curve in json["Properties"]?["RawCurveData"]?["FloatCurves"] as Newtonsoft.Json.Linq.JArray ?? [])
        {
            string? name = curve["Name"]?["DisplayName"]?.ToString();
            // Curves without a display name are skipped, and a repeated name overwrites the
            // earlier curve's keys.
            if (String.IsNullOrEmpty(name)) continue;
            // Missing tangents default to 0, and any interpolation mode other than linear or
            // constant, including a missing one, becomes "cubic".
            curves[name] = (curve["FloatCurve"]?["Keys"] as Newtonsoft.Json.Linq.JArray ?? []).Select(k => new CurveKey
            {
                Time = (float) k["Time"],
                Value = (float) k["Value"],
                ArriveTangent = (float) (k["ArriveTangent"] ?? 0),
                LeaveTangent = (float) (k["LeaveTangent"] ?? 0),
                Interp = k["InterpMode"]?.ToString() switch
                {
                    "RCIM_Linear"   => "linear",
                    "RCIM_Constant" => "constant",
                    _               => "cubic",
                },
            }).ToList();
        }
        return curves.Count > 0 ? curves : null;
    }

    List<Window>? Sections(string path)
    {
        // Returns null when the loaded object is not a UAnimMontage.
        if (provider.LoadPackageObject(path + "." + path.Split("/")[^1]) is not UAnimMontage montage) return null;

        // Each composite section becomes a window from SegmentBeginTime to SegmentBeginTime plus
        // SegmentLength, so a begin of 1.5 and a length of 2.0 give 1.5 to 3.5; missing values
        // count as 0.
        List<Window> sections = [
            .. montage.GetOrDefault("CompositeSections", Array.Empty<FStructFallback>(), StringComparison.Ordinal).Select(s => new Window
            {
                Name = s.GetOrDefault("SectionName", default(FName), StringComparison.Ordinal).Text,
                Start = s.GetOrDefault("SegmentBeginTime", 0.0f, StringComparison.Ordinal),
                End = s.GetOrDefault("SegmentBeginTime", 0.0f, StringComparison.Ordinal) + s.GetOrDefault("SegmentLength", 0.0f, StringComparison.Ordinal),
            })
        ];
        return sections is { Count: > 0 } ? sections : null;
    }

    /// <summary>
    /// Drops a trailing "_C", so "CS_Hit_C" becomes "CS_Hit", and records the resolved path for
    /// that name; TryAdd keeps the first path seen for a name, and an unresolvable class only
    /// yields its name.
    /// </summary>
    string Shake(FPackageIndex cls)
    {
        string name = cls.Name.EndsWith("_C") ? cls.Name[..^2] : cls.Name;
        string? path = cls.ResolvedObject?.GetPathName(true);
        if (path != null) shakeClasses.TryAdd(name, path);
        return name;
    }
    List<Window>? Windows(string path)
    {
        // A SloMo state is named "SloMo <speed>" in the invariant culture, for example "SloMo
        // 0.5". A camera-shake notify with no range, not played for all clients and with a
        // non-null shake class is named "CameraShake <class> <scale>". Every other entry uses its
        // NotifyName.
        List<Window>? notifies = [
            .. provider.LoadPackageObject(path + "." + path.Split("/")[^1]).GetOrDefault("Notifies", Array.Empty<FStructFallback>(), StringComparison.Ordinal).Select(n => {
                string name;
                // SloMo
                if (n.GetOrDefault<FPackageIndex?>("NotifyStateClass", null, StringComparison.Ordinal)?.Load() is UObject sloMo &&
                    sloMo.ExportType == "SCAnimNotifyState_SloMo")
                    name = "SloMo " + sloMo.GetOrDefault("SloMoSpeed", 1.0f, StringComparison.Ordinal).ToString(CultureInfo.InvariantCulture);

                // CameraShake
                else if (n.GetOrDefault<FPackageIndex?>("Notify", null, StringComparison.Ordinal)?.Load() is UObject shake &&
                    shake.ExportType == "ILLCameraShakeAnimNotify" &&
                    shake.GetOrDefault("ShakeRange", 0.0f, StringComparison.Ordinal) <= 0.0f &&
                    !shake.GetOrDefault("bPlayForAllClients", false, StringComparison.Ordinal) &&
                    shake.GetOrDefault<FPackageIndex?>("CameraShake", null, StringComparison.Ordinal) is FPackageIndex cshake &&
                    !cshake.IsNull)
                    name = "CameraShake " + Shake(cshake) + " " + shake.GetOrDefault("Scale", 1.0f, StringComparison.Ordinal).ToString(CultureInfo.InvariantCulture);

                else
                    name = n.GetOrDefault("NotifyName", default(FName), StringComparison.Ordinal).Text;

                // Notify
                bool isNotify;
                // Entries with a state class are kept only when they have a positive duration.
                // Entries with neither class are always kept. Entries with a Notify class are
                // always kept only when that notify is a camera shake.
                var notify = n.GetOrDefault("NotifyStateClass", null as FPackageIndex, StringComparison.Ordinal);
                if (notify == null || notify.IsNull)
                {
                    notify = n.GetOrDefault("Notify", null as FPackageIndex, StringComparison.Ordinal);
                    if (notify == null || notify.IsNull)
                        isNotify = true;
                    else
                        isNotify = n.GetOrDefault<FPackageIndex?>("Notify", null, StringComparison.Ordinal)?.Load() is UObject sn &&
                            sn.ExportType == "ILLCameraShakeAnimNotify";
                }
                else
                    isNotify = false;
                // The tuple carries name, start, duration and the keep flag; End is LinkValue plus
                // Duration, so 2.0 and 0.5 give 2.5, and a kept zero-length notify has Start equal
                // to End.
                return (name,
                    n.GetOrDefault("LinkValue", 0.0f, StringComparison.Ordinal),
                    n.GetOrDefault("Duration", 0.0f, StringComparison.Ordinal),
                    isNotify);
            }).Where(n => n.Item3 > 0.0f || n.Item4).Select(n => new Window
            {
                Name = n.Item1,
                Start = n.Item2,
                End = n.Item2 + n.Item3,
            })
        ];
        return notifies is { Count: > 0 } ? notifies : null;
    }

    /// <summary>
    /// Returns eight floats, filled first from the caller's defaults and then overridden by the
    /// class's stat struct of the given name.
    /// </summary>
    static float[] StatValue(UStruct cls, string name, float baseValue, params (int, float)[] ctorModifiers)
    {
        // Slot 0 holds the base value and slots 1 to 7 hold modifiers 0 to 6. An index above 6 in
        // ctorModifiers throws.
        float[] modifiers = new float[8];
        modifiers[0] = baseValue;
        foreach (var (idx, val) in ctorModifiers) modifiers[1 + idx] = val;

        // When the class has no such stat struct, the caller's defaults are returned unchanged.
        if (ClassValue<FStructFallback>(cls, name) is not FStructFallback stat) return modifiers;
        // BaseValue replaces slot 0 only when its tag yields a value. A StatModifiers entry with
        // ArrayIndex 0 to 6 replaces slot 1 plus that index, and a null tag sets it to 0 rather
        // than keeping the default, so a default of (2, 1.5f) in slot 3 becomes 0 in that case.
        // Higher indices are ignored.
        foreach (var prop in stat.Properties)
            if (prop.Name.Text == "BaseValue")
                modifiers[0] = prop.Tag?.GetValue<float>() ?? modifiers[0];
            else if (prop.Name.Text == "StatModifiers" && prop.ArrayIndex < 7)
                modifiers[1 + prop.ArrayIndex] = prop.Tag?.GetValue<float>() ?? 0.0f;
        return modifiers;
    }

    // Face, look at etc

    void FaceAnim(UObject face, SortedDictionary<string, float> values, Info info)
    {
        UStruct? cls = Inherited<FPackageIndex>(face, "AnimClass")?.Load<UStruct>();
        // Face sequences are collected only when the mesh loads and its owner is a package.
        if (Inherited<FPackageIndex>(face, "SkeletalMesh")?.Load() is USkeletalMesh mesh && mesh.Owner is IPackage owner)
        {
            List<string> sequencePackages = [];
            // Each facial pose is looked up as a sequence-player node in the anim class, named
            // with a fixed suffix.
            foreach (var (prop, hash) in new[]
            {
                ("BasePose", "DAB881C7491C1A63B21EA08DC6E2AAA0"),
                ("JawOpen", "193861A44C8C06B7C5E2618DD8DDE978"),
                ("BrowAnger", "25F5C88D470B8DF810F502ADCFEDFF55"),
                ("BrowFear", "85EFBECC4D27F33B1310F88833FC2BE0"),
                ("BrowShock", "8C985B424A836C5749CC248E221B5B6B"),
            })
            {
                // UAnimGraphNode_SequencePlayer
                if (ClassValue<FStructFallback>(cls, "AnimGraphNode_SequencePlayer_" + hash)?.GetOrDefault<FPackageIndex?>("Sequence", null, StringComparison.Ordinal)?.Load() is not UAnimSequence sequence) continue;
                // The sequence's package is remembered so that it is exported together with the
                // mesh package.
                sequencePackages.Add(sequence.Owner.Name);
                info.Names ??= new();
                info.Names["Face." + prop] = sequence.Name;
                // BasePose records only its sequence name, while the other poses also record their
                // additive type and reference pose.
                if (prop == "BasePose") continue;
                info.Names["Face." + prop + ".Type"] = sequence.GetOrDefault("AdditiveAnimType", default(FName), StringComparison.Ordinal).Text;
                info.Names["Face." + prop + ".RefPoseType"] = sequence.GetOrDefault("RefPoseType", default(FName), StringComparison.Ordinal).Text;
                // A reference-pose sequence adds its package to the export list as well.
                if (sequence.GetOrDefault<FPackageIndex?>("RefPoseSeq", null, StringComparison.Ordinal)?.Load() is not UAnimSequence seq) continue;
                sequencePackages.Add(seq.Owner.Name);
                info.Names["Face." + prop + ".RefPoseSeq"] = seq.Name;
            }

            ExportPropAnims(owner.Name, sequencePackages, "faces", info.Name);
        }

        // Each float parameter comes from the class or falls back to its default, so a class
        // without LookDistance stores "Face.LookDistance" as 2500.
        foreach (var (key, def) in new (string, float)[]
        {
            ( "FearFaceMin", 0.75f ),
            ( "ShockFaceMin", 0.35f ),
            ( "FearToNeutralInterpSpeed", 5.0f),
            ( "LookDistance", 2500.0f),
            ( "MaxEyeLookYawOffset", 30.0f),
            ( "MaxEyeLookPitchOffset", 25.0f),
            ( "EyeMovementSpeed", 1.0f),
            ( "MinLookUpdateFrequency", 5.0f ),
            ( "MaxLookUpdateFrequency", 10.0f ),
            ( "MinEyelidWeight", 0.0f ),
            ( "MaxEyelidWeight", 1.0f ),
            ( "EyelidMovementSpeed", 1.0f ),
            ( "MinBlinkUpdateFrequency", 5.0f ),
            ( "MaxBlinkUpdateFrequency", 10.0f ),
            ( "MaxLookTime", 1.5f ),
        }) values["Face." + key] = ClassValue<float?>(cls, key) ?? def;
        // Names is created again here because the mesh branch may have been skipped.
        info.Names ??= new();
        foreach (var (key, def) in new[]
        {
            ( "EyelidMorphTarget", "None" ),
            ( "EyelashMorphTarget", "None" ),
            ( "FearMorphTargetName", "Fear" ),
            ( "ShockMorphTargetName", "Shock" ),
            ("BlinkLeftName", "Blink_L"),
            ("BlinkRightName", "Blink_R"),
            ("LeftEyeBoneName", "L_Eye"),
            ("RightEyeBoneName", "R_Eye"),
        }) info.Names["Face." + key] = ClassValue<FName?>(cls, key)?.Text ?? def;

        // EmotionCurve
        if (ClassValue<FPackageIndex>(cls, "EmotionCurve")?.Load() is not UObject curve) return;
        var json = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(curve))["Properties"];
        // The second and third array elements appear in the JSON as "FloatCurves[1]" and
        // "FloatCurves[2]", and they are stored as the Y and Z curves; an element that is missing
        // gives an empty key list.
        foreach (var (key, name) in new[] {
                ("FloatCurves", "X"),
                ("FloatCurves[1]", "Y"),
                ("FloatCurves[2]", "Z")
            })
            (info.Curves ??= [])["Face.EmotionCurve." + name] = (json?[key]?["Keys"] as Newtonsoft.Json.Linq.JArray ?? []).Select(k => new CurveKey
            {
                Time = (float) k["Time"],
                Value = (float) k["Value"],
                ArriveTangent = (float) k["ArriveTangent"],
                LeaveTangent = (float) k["LeaveTangent"],
                Interp = k["InterpMode"]?.ToString() switch {
                    "RCIM_Linear" => "linear",
                    "RCIM_Constant" => "constant",
                    _ => "cubic",
                }
            }).ToList();
    }

    /// <summary>
    /// Reads typed FRichCurveKey values without a JSON round trip; returns null when the curve
    /// object does not load, and an empty list when it has no FloatCurve or keys.
    /// </summary>
    static List<CurveKey>? CurveValue(UStruct cls, string name)
    {
        if (ClassValue<FPackageIndex>(cls, name)?.Load() is not UObject curve) return null;
        return (((curve.GetOrDefault("FloatCurve", null as FStructFallback, StringComparison.Ordinal))?.GetOrDefault("Keys", Array.Empty<FRichCurveKey>(), StringComparison.Ordinal)) ?? []).Select(k => new CurveKey
        {
            Time = k.Time,
            Value = k.Value,
            ArriveTangent = k.ArriveTangent,
            LeaveTangent = k.LeaveTangent,
            Interp = k.InterpMode switch
            {
                ERichCurveInterpMode.RCIM_Linear   => "linear",
                ERichCurveInterpMode.RCIM_Constant => "constant",
                _                                  => "cubic",
            },
        }).ToList();
    }

    /// <summary>
    /// Always returns a dictionary, which is empty when the voice-over class or its default object
    /// does not load.
    /// </summary>
    static SortedDictionary<string, string> VoiceOvers(UStruct cls)
    {
        SortedDictionary<string, string> voiceOvers = [];

        if (ClassValue<FPackageIndex>(cls, "VoiceOverObjectClass")?.Load() is not UBlueprintGeneratedClass voClass ||
            voClass.ClassDefaultObject.Load() is not UObject voObj)
            return voiceOvers;
        foreach (var obj in Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(voObj))["Properties"]?["VoiceOverData"] as Newtonsoft.Json.Linq.JArray ?? [])
        {
            string? name = obj["VoiceOverName"]?.ToString();
            string? path = obj["VoiceOverFile"]?["AssetPathName"]?.ToString();
            // Entries with no name, an empty path or the path "None" are skipped.
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(path) || path == "None") continue;
            // Keys get a "VO:" prefix, and the value keeps only the part after the last dot, so
            // "/Game/VO/Hello.Hello" becomes "SoundCue'Hello'"; a repeated name overwrites the
            // earlier entry.
            voiceOvers["VO:" + name] = "SoundCue'" + path.Split(".")[^1] + "'";
        }
        
        return voiceOvers;
    }
}
