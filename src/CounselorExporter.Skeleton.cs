/*
 * Builds the skeleton-side data of an exported counselor `Info` from game assets read through
 * `provider`, and writes it out as JSON. Bones and sockets come from the skeleton and the skeletal
 * mesh, with the mesh's pose or socket winning where both define one. Ragdoll shapes and joints
 * come from the mesh's physics asset. Animations are written sequence by sequence, each tagged
 * with its montage's windows, curves, sections, blend-in time and start time. A female animation
 * can be swapped for its male file via `MaleCounterpart` while keeping the female sequence names.
 * `Save` serializes the filled `Info` under `outDir`.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;

partial class CounselorExporter
{
    private string? MaleCounterpart(string path)
    {
        // Only assets under the female counselor animation folder have a counterpart; every other
        // path returns null at once.
        if (!path.Contains("/Counselors/Base/Female/Animation/", StringComparison.OrdinalIgnoreCase))
            return null;
        var slash = path.LastIndexOf('/');
        var file = path[(slash + 1)..];
        // Swaps the sex prefix on the file name. For example, "AM_F_Run" becomes "AM_M_Run" and
        // "F_Idle" becomes "M_Idle"; a name with none of these prefixes returns null.
        var male = file.StartsWith("AM_F_", StringComparison.OrdinalIgnoreCase) ? "AM_M_" + file[5..] :
                   file.StartsWith("F_") ? "M_" + file[2..] :
                   file.StartsWith("f_") ? "m_" + file[2..] : null;
        if (male is null) return null;
        var dir = path[..(slash + 1)].Replace("/Female/", "/Male/", StringComparison.OrdinalIgnoreCase);
        // Tries several spellings, because the male file may differ in case or in prefix form from
        // the female one.
        foreach (var n in new[] { male, male.ToLowerInvariant(), "M_" + file[2..], "m_" + file[2..] })
        {
            var cand = dir + n;
            // Converts a "/Game/" object path into the provider's package key. For example,
            // "/Game/X/M_Idle" becomes "SummerCamp/Content/X/M_Idle.uasset".
            var pkg = (cand.StartsWith("/Game/") ? "SummerCamp/Content/" + cand["/Game/".Length..] : cand) + ".uasset";
            var hit = provider.Files.Keys.FirstOrDefault(k => k.Equals(pkg, StringComparison.OrdinalIgnoreCase));
            // Rebuilds the "/Game/" path from the key as it is stored, so the returned path has
            // the file's real casing.
            if (hit != null) return "/Game/" + hit["SummerCamp/Content/".Length..^".uasset".Length];
        }
        return null;
    }

    private void WriteAnimations(Info info, USkeleton skeleton, IEnumerable<string> animations, string dir, ICollection<string> keepRoot, Func<string, string?>? counterpart = null)
    {
        Directory.CreateDirectory(Path.Combine(outDir, dir));
        var matched = 0;
        foreach (var animation in animations)
        {
            var anim = animation;
            var femaleNames = new List<string>();
            // The counterpart is used only if it has the same non-zero number of sequences. Each
            // of its sequences is then stored under the female sequence name at the same position.
            var counterAnim = counterpart?.Invoke(animation);
            if (counterAnim is not null)
            {
                var names = Sequences(animation).Select(s => s.Name).ToList();
                if (names.Count > 0 && names.Count == Sequences(counterAnim).Count())
                {
                    anim = counterAnim;
                    femaleNames = names;
                    matched++;
                }
            }
            var montageWindows = Windows(anim);
            var montageCurves = MontageCurves(anim);
            var montageSections = Sections(anim);
            // Blend-in time is read only when the asset loads as a montage; for a plain sequence
            // it stays null.
            var blendIn = (provider.LoadPackageObject(anim + "." + anim.Split('/')[^1]) as UAnimMontage)?.GetOrDefault<FStructFallback>("BlendIn")?.GetOrDefault<float?>("BlendTime");
            var nameIndex = 0;
            // Start offsets are matched to sequences by position; a sequence with no matching
            // entry starts at 0.
            var segments = SegmentStarts(anim);
            var si = 0;
            foreach (var seq in Sequences(anim))
            {
                var start = si < segments.Count ? segments[si] : 0f;
                si++;
                var name = femaleNames.Count > 0 ? femaleNames[nameIndex++] : seq.Name;
                // A sequence already written by an earlier animation is not written again. Only
                // the montage data it still lacks is filled in, so the first montage to supply
                // each field wins.
                if (info.Animations.TryGetValue(name, out var existing))
                {
                    // The start offset is tied to the windows, so it is replaced only when this
                    // montage is the one that supplies them.
                    if (existing.Windows is null && montageWindows is not null) existing.MontageStart = start;
                    existing.Windows ??= montageWindows;
                    existing.Curves ??= montageCurves;
                    existing.Sections ??= montageSections;
                    existing.BlendIn ??= blendIn;
                }
                else
                {
                    // Root motion is kept per asset path, so when a counterpart was chosen,
                    // `keepRoot` is checked against the male path.
                    var written = WriteSequence(seq, skeleton, dir, keepRoot.Contains(anim));
                    written.Windows = montageWindows;
                    written.MontageStart = start;
                    written.Curves = montageCurves;
                    written.Sections = montageSections;
                    written.BlendIn = blendIn;
                    info.Animations[name] = written;
                }
            }
        }
        if (counterpart != null) Console.WriteLine($"{info.Name}: {matched} male animations");
    }

    // Per-bone collision shapes (local space, cm) and pair constraints so the
    // game can simulate a ragdolled counselor.
    private static void AddRagdoll(Info info, USkeletalMesh body)
    {
        // Reads a constraint axis as a three-float array, falling back to the given default when
        // the vector is absent.
        float[] Axis(FStructFallback? inst, string name, float[] fallback) =>
            inst?.TryGetValue<FVector>(out var v, name) == true ? new[] { v.X, v.Y, v.Z } : fallback;
        var physics = body.GetOrDefault<FPackageIndex?>("PhysicsAsset")?.Load();
        // Without a physics asset, the ragdoll and joint lists are left unset.
        if (physics is null) return;
        info.Ragdoll = new List<RagdollBody>();
        info.Joints = new List<RagdollJoint>();
        foreach (var bodySetup in physics.GetOrDefault<FPackageIndex[]>("SkeletalBodySetups", Array.Empty<FPackageIndex>()).Select(b => b.Load()))
        {
            if (bodySetup is null) continue;
            var agg = bodySetup.GetOrDefault<FStructFallback?>("AggGeom");
            var bone = bodySetup.GetOrDefault<FName>("BoneName").Text;
            RagdollBody? best = null;
            // Keeps one shape per bone: the one with the largest half-extent, Radius + Length / 2.
            // Spheres have no Length, so they score by radius alone.
            void Consider(RagdollBody b) { if (best is null || b.Radius + b.Length / 2 > best.Radius + best.Length / 2) best = b; }
            foreach (var s in agg?.GetOrDefault<FStructFallback[]>("SphylElems", Array.Empty<FStructFallback>()) ?? Array.Empty<FStructFallback>())
                Consider(new RagdollBody { Bone = bone, Shape = "Sphyl",
                    Radius = s.GetOrDefault<float>("Radius"), Length = s.GetOrDefault<float>("Length"),
                    Transform = Xf(s.GetOrDefault<FVector>("Center"), s.GetOrDefault<FRotator>("Rotation")) });
            foreach (var s in agg?.GetOrDefault<FStructFallback[]>("SphereElems", Array.Empty<FStructFallback>()) ?? Array.Empty<FStructFallback>())
                Consider(new RagdollBody { Bone = bone, Shape = "Sphere", Radius = s.GetOrDefault<float>("Radius"),
                    Transform = Xf(s.GetOrDefault<FVector>("Center"), new()) });
            foreach (var s in agg?.GetOrDefault<FStructFallback[]>("BoxElems", Array.Empty<FStructFallback>()) ?? Array.Empty<FStructFallback>())
            {
                var x = s.GetOrDefault<float>("X"); var y = s.GetOrDefault<float>("Y"); var z = s.GetOrDefault<float>("Z");
                // Boxes are stored like capsules. For a 10×20×40 box, Radius = 5, Length = 40 − 10
                // = 30, and the score is 5 + 15 = 20. Full extents are kept as well.
                Consider(new RagdollBody { Bone = bone, Shape = "Box", Radius = Math.Min(x, Math.Min(y, z)) / 2, Length = Math.Max(x, Math.Max(y, z)) - Math.Min(x, Math.Min(y, z)),
                    Transform = Xf(s.GetOrDefault<FVector>("Center"), s.GetOrDefault<FRotator>("Rotation")), Extents = new[] { x, y, z } });
            }
            if (best is not null) info.Ragdoll.Add(best);
        }
        foreach (var setup in physics.GetOrDefault<FPackageIndex[]>("ConstraintSetup", Array.Empty<FPackageIndex>()).Select(c => c.Load()))
        {
            var inst = setup?.GetOrDefault<FStructFallback?>("DefaultInstance");
            // Constraints without a default instance are skipped, so the joint count can be lower
            // than the number of constraint setups.
            if (inst is null) continue;
            var profile = inst.GetOrDefault<FStructFallback?>("ProfileInstance");
            var cone = profile?.GetOrDefault<FStructFallback?>("ConeLimit");
            var twist = profile?.GetOrDefault<FStructFallback?>("TwistLimit");
            info.Joints.Add(new RagdollJoint
            {
                Bone1 = inst.GetOrDefault<FName>("ConstraintBone1").Text,
                Bone2 = inst.GetOrDefault<FName>("ConstraintBone2").Text,
                Swing1 = LimitDegrees(cone, "Swing1Motion", "Swing1LimitDegrees"),
                Swing2 = LimitDegrees(cone, "Swing2Motion", "Swing2LimitDegrees"),
                Twist = LimitDegrees(twist, "TwistMotion", "TwistLimitDegrees"),
                Pri1 = Axis(inst, "PriAxis1", new float[] { 1, 0, 0 }), Sec1 = Axis(inst, "SecAxis1", new float[] { 0, 1, 0 }),
                Pri2 = Axis(inst, "PriAxis2", new float[] { 1, 0, 0 }), Sec2 = Axis(inst, "SecAxis2", new float[] { 0, 1, 0 }),
            });
        }
    }

    private static void AddBones(Info info, USkeletalMesh body, USkeleton skeleton)
    {
        // Bone order and parent indices come from the skeleton, so the output indices follow the
        // skeleton, not the mesh.
        var bones = skeleton.ReferenceSkeleton.FinalRefBoneInfo;
        var nameToIndex = body.ReferenceSkeleton.FinalNameToIndexMap;
        for (var i = 0; i < bones.Length; i++)
        {
            // Uses the mesh's reference pose for a bone when the mesh has a bone of that name,
            // found by name rather than index. Otherwise it uses the skeleton's pose.
            var t = nameToIndex.TryGetValue(bones[i].Name.Text, out var m) ? body.ReferenceSkeleton.FinalRefBonePose[m] : skeleton.ReferenceSkeleton.FinalRefBonePose[i];
            info.Bones.Add(new Bone
            {
                Name = bones[i].Name.Text,
                Parent = bones[i].ParentIndex,
                Retarget = skeleton.BoneTree[i].ToString(),
                Local = new Xform { T = new[] { t.Translation.X, t.Translation.Y, t.Translation.Z }, R = new[] { t.Rotation.X, t.Rotation.Y, t.Rotation.Z, t.Rotation.W }, S = new[] { t.Scale3D.X, t.Scale3D.Y, t.Scale3D.Z } }
            });
        }
    }

    private static void AddSockets(Info info, USkeletalMesh body, USkeleton skeleton)
    {
        // Skeleton sockets are read first and mesh sockets second. Since both are keyed by name, a
        // mesh socket replaces a skeleton socket of the same name.
        foreach (var socket in skeleton.GetOrDefault<FPackageIndex[]>("Sockets", Array.Empty<FPackageIndex>()).Concat(body.GetOrDefault<FPackageIndex[]>("Sockets", Array.Empty<FPackageIndex>())).Select(s => s.Load()))
        {
            if (socket is null) continue;
            info.Sockets[socket.GetOrDefault<FName>("SocketName").Text] = new Part
            {
                Name = socket.GetOrDefault<FName>("SocketName").Text,
                Attach = socket.GetOrDefault<FName>("BoneName").Text,
                Transform = Xf(socket.GetOrDefault<FVector>("RelativeLocation"), socket.GetOrDefault<FRotator>("RelativeRotation"))
            };
        }
    }

    private void Save(Info info, string dir)
    {
        Directory.CreateDirectory(Path.Combine(outDir, dir));
        // Output goes to outDir/dir/<Name>.json as indented JSON, replacing any existing file.
        File.WriteAllText(Path.Combine(outDir, dir, info.Name + ".json"), JsonConvert.SerializeObject(info, Formatting.Indented));
        Console.WriteLine($"{info.Name}: {info.Parts.Count} parts, {info.Animations.Count} animations");
    }

    private static T? Inherited<T>(UObject component, string name)
    {
        // Walks the chain of templates, starting with the component itself. It returns the first
        // value found for the property, or default if no object on the chain has it.
        for (UObject? o = component; o != null; o = o.Template?.Load())
            if (o.TryGetValue<T>(out var v, name)) return v;
        return default;
    }
}
