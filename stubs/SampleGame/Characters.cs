// Part of the stand-in for the game install (stubs/SampleGame): counselors, killers, their animations,
// perks, emotes, prop animations, grab kills and the weapons' attack montages. This file holds the
// entry point and the shared shapes: skeletons, tiny skeletal meshes, textures, sequences, montages.
using Newtonsoft.Json.Linq;

static partial class Game
{
    const string CounselorBase = "/Game/Characters/Counselors/Base";
    const string JasonBase = "/Game/Characters/Killers/Jason/Base";
    const string JasonAnim = JasonBase + "/Animation";

    static void Characters(string root)
    {
        Skeletons();
        CharacterAnims();
        Counselors();
        Weapons();
        GrabKillData();
        Killers();
        PropAnims();
        PerksAndEmotes();
    }

    /// <summary>A blueprint class and its default object, reusing both when another part made them first.</summary>
    static (Exp Class, Exp Cdo) Bp(string path, string type = "BlueprintGeneratedClass", Exp super = null) => P(path).Blueprint(type, super);

    /// <summary>A small number from a name, so generated values differ between assets.</summary>
    static int Seed(string s) => s.Sum(c => c) % 97;

    /// <summary>A 2x2 texture of a colour from its path (Classes.cs's Tex).</summary>
    static Exp Tex(string path)
    {
        int s = Seed(path);
        return Tex(path, (byte)(255 - s), (byte)(s * 5), (byte)(s * 2));
    }

    static Exp characterMaster;

    /// <summary>A material instance of the shared character material.</summary>
    static Exp MatInst(string path)
    {
        characterMaster ??= P("/Game/Characters/Shared/Materials/M_Character_Master").Main("Material");
        var m = P(path).Main("MaterialInstanceConstant");
        if (!m.Props.ContainsKey("Parent")) m.Set("Parent", characterMaster);
        return m;
    }

    /// <summary>A skeleton's bones: name, parent index, reference translation.</summary>
    record Bone(string Name, int Parent, float X, float Y, float Z, string Retarget = "Skeleton");

    static readonly Bone[] HumanBones =
    [
        new("root", -1, 0, 0, 0, "Animation"), new("pelvis", 0, 0, 0, 95, "Animation"), new("spine_01", 1, 0, 0, 20),
        new("head", 2, 0, 0, 55), new("hand_l", 2, -40, 0, 30), new("hand_r", 2, 40, 0, 30),
    ];
    static readonly Bone[] FaceBones = [new("head", -1, 0, 0, 0, "Animation"), new("jaw", 0, 0, 4, -6), new("L_Eye", 0, -3, 8, 4), new("R_Eye", 0, 3, 8, 4)];
    static readonly Bone[] PropBones = [new("root", -1, 0, 0, 0, "Animation"), new("part", 0, 0, 0, 20)];

    static readonly Dictionary<Exp, Bone[]> skeletonBones = [];
    static Exp counselorSkeleton, jasonSkeleton, faceSkeleton;

    /// <summary>A skeleton's bones (read back from its reference skeleton and bone tree when another part made it).</summary>
    static Bone[] Bones(Exp skeleton)
    {
        if (skeletonBones.TryGetValue(skeleton, out var bones)) return bones;
        var r = skeleton.Json["ReferenceSkeleton"];
        var modes = skeleton.Props["BoneTree"]?.Select(b => ((string)b["TranslationRetargetingMode"]).Split(':')[^1]).ToArray() ?? [];
        return skeletonBones[skeleton] = r["Bones"].Zip(r["Poses"], (b, p) => (b, p)).Select((x, i) => new Bone((string)x.b["Name"], (int)x.b["ParentIndex"],
            (float)x.p["Translation"]["X"], (float)x.p["Translation"]["Y"], (float)x.p["Translation"]["Z"], i < modes.Length ? modes[i] : "Skeleton")).ToArray();
    }

    static JObject RefSkeleton(Bone[] bones, float scale = 1) => S(
        ("Bones", bones.Select(b => S(("Name", b.Name), ("ParentIndex", b.Parent)))),
        ("Poses", bones.Select(b => S(("Rotation", Quat(0, 0, 0, 1)), ("Translation", V(b.X * scale, b.Y * scale, b.Z * scale)), ("Scale3D", V(1, 1, 1))))));

    /// <summary>A skeleton with its sockets (name, bone, location); another part's bones are kept.</summary>
    static Exp Skeleton(string path, Bone[] bones, params (string Name, string Bone, float X, float Y, float Z)[] sockets)
    {
        var sk = P(path).Main("Skeleton");
        if (sk.Json["ReferenceSkeleton"] == null)
        {
            skeletonBones[sk] = bones;
            sk.Key("ReferenceSkeleton", RefSkeleton(bones))
              .Set("BoneTree", bones.Select(b => S(("TranslationRetargetingMode", "EBoneTranslationRetargetingMode::" + b.Retarget))));
        }
        return sk.Set("Sockets", sockets.Select(s => Socket(sk, s)));
    }

    static Exp Socket(Exp owner, (string Name, string Bone, float X, float Y, float Z) s) =>
        owner.Pkg.Add("SkeletalMeshSocket", s.Name, owner).Set("SocketName", s.Name).Set("BoneName", s.Bone)
            .Set("RelativeLocation", V(s.X, s.Y, s.Z)).Set("RelativeRotation", Rot(0, s.X, 0)).Set("RelativeScale", V(1, 1, 1));

    static void Skeletons()
    {
        counselorSkeleton = Skeleton(CounselorBase + "/Counselor_Skeleton", HumanBones, ("RightHandItem", "hand_r", 8, 2, 0), ("LeftHandItem", "hand_l", -8, 2, 0));
        jasonSkeleton = Skeleton(JasonBase + "/Jason_Skeleton", HumanBones, ("RightHandWeapon", "hand_r", 10, 3, 0), ("MaskSocket", "head", 0, 12, 4));
        faceSkeleton = Skeleton(CounselorBase + "/Face/Face_Skeleton", FaceBones);
        headSwap = SkMesh(CounselorBase + "/Limbs/SK_Limb_Head_Crushed", counselorSkeleton, [MatInst("/Game/Characters/Counselors/Gore/Materials/MI_Gore_Limb")], null, 6);
        killCamShake = CameraShake("KillCamShake", 0.7f);
    }

    /// <summary>
    /// A tiny skeletal mesh on a skeleton (a pyramid; a face gets a split quad whose seam vertices are
    /// twins and morph targets, one of them all zero). Another part's export of the package is reused:
    /// only the properties it lacks are set, and its geometry is kept.
    /// </summary>
    static Exp SkMesh(string path, Exp skeleton, Exp[] materials, Exp physics = null, float size = 20, params (string Name, string Bone, float X, float Y, float Z)[] sockets)
    {
        var m = P(path).Main("SkeletalMesh");
        void Fill(string key, Func<object> value) { if (!m.Props.ContainsKey(key)) m.Set(key, value()); }
        Fill("Skeleton", () => skeleton);
        Fill("Materials", () => materials.Select(mat => S(("MaterialInterface", mat), ("MaterialSlotName", mat.Name), ("ImportedMaterialSlotName", mat.Name))));
        if (physics != null) Fill("PhysicsAsset", () => physics);
        if (sockets.Length > 0) Fill("Sockets", () => sockets.Select(s => Socket(m, s)).ToList());
        if (m.Json["Vertices"] != null) return m;
        m.Key("ReferenceSkeleton", RefSkeleton(Bones(skeleton), size / 20));
        if (m.Name.EndsWith("_Face", StringComparison.OrdinalIgnoreCase))
        {
            float h = size / 4;
            m.Key("Vertices", new[] { 0, 0, 0, h, 0, 0, h, 0, h, 0, 0, h, h, 0, 0, h, 0, h, 2 * h, 0, 0, 2 * h, 0, h })
             .Key("Indices", new[] { 0, 1, 2, 0, 2, 3, 4, 6, 7, 4, 7, 5 })
             .Key("MorphTargets", new[]
             {
                 S(("Name", "Fear"), ("Deltas", Enumerable.Range(0, 24).Select(i => i == 4 ? 0.5f : 0f))),
                 S(("Name", "Shock"), ("Deltas", Enumerable.Range(0, 24).Select(i => i % 3 == 1 ? 0.25f : 0f))),
                 S(("Name", "Blink_L"), ("Deltas", new float[24])),
             });
        }
        else
        {
            float s = size, w = size / 4;
            m.Key("Vertices", new[] { -w, -w, 0, w, -w, 0, 0, w, 0, 0, 0, s }).Key("Indices", new[] { 0, 1, 2, 0, 1, 3, 1, 2, 3, 2, 0, 3 });
        }
        return m;
    }

    /// <summary>A tiny static mesh with one material.</summary>
    static Exp StMesh(string path, Exp material, float size)
    {
        var m = P(path).Main("StaticMesh");
        if (m.Json["Vertices"] != null) return m;
        return m.Set("StaticMaterials", new[] { S(("MaterialInterface", material), ("MaterialSlotName", material.Name)) })
            .Key("Vertices", new[] { 0, 0, 0, size, 0, 0, 0, size / 8, 0, 0, 0, size / 8 }).Key("Indices", new[] { 0, 1, 2, 0, 1, 3, 1, 2, 3, 2, 0, 3 });
    }

    /// <summary>
    /// A physics asset: a capsule per body bone (a sphere for the head, a box for the hands) and
    /// constraints from each bone to its parent.
    /// </summary>
    static Exp Physics(string path, Bone[] bones, float scale)
    {
        var p = P(path);
        var pa = p.Main("PhysicsAsset");
        var bodies = bones.Skip(1).Select((b, i) =>
        {
            var geom = b.Name switch
            {
                "head" => S(("SphereElems", new[] { S(("Center", V(0, 0, 10 * scale)), ("Radius", 11 * scale)) })),
                "hand_l" or "hand_r" => S(("BoxElems", new[] { S(("Center", V(4, 0, 0)), ("Rotation", Rot(0, 0, 0)), ("X", 8 * scale), ("Y", 4 * scale), ("Z", 10 * scale)) })),
                _ => S(("SphylElems", new[] { S(("Center", V(0, 0, 8 * scale)), ("Rotation", Rot(0, 0, 90)), ("Radius", (14 - i) * scale), ("Length", 18 * scale)) })),
            };
            return p.Add("SkeletalBodySetup", "SkeletalBodySetup_" + i, pa).Set("BoneName", b.Name).Set("AggGeom", geom);
        }).ToList();
        var constraints = bones.Skip(2).Select((b, i) => p.Add("PhysicsConstraintTemplate", "PhysicsConstraintTemplate_" + i, pa)
            .Set("DefaultInstance", S(("ConstraintBone1", b.Name), ("ConstraintBone2", bones[b.Parent].Name),
                ("PriAxis1", V(0, 0, 1)), ("SecAxis1", V(0, 1, 0)),
                ("ProfileInstance", S(
                    ("ConeLimit", S(("Swing1Motion", "EAngularConstraintMotion::ACM_Limited"), ("Swing1LimitDegrees", 30f + 5 * i),
                        ("Swing2Motion", i % 2 == 0 ? "EAngularConstraintMotion::ACM_Locked" : "EAngularConstraintMotion::ACM_Limited"), ("Swing2LimitDegrees", 20f))),
                    ("TwistLimit", S(("TwistMotion", i == 0 ? "EAngularConstraintMotion::ACM_Free" : "EAngularConstraintMotion::ACM_Limited"), ("TwistLimitDegrees", 15f + i))))))))
            .ToList();
        return pa.Set("SkeletalBodySetups", bodies).Set("ConstraintSetup", constraints);
    }

    /// <summary>A float curve asset's keys: time/value pairs with linear, constant and cubic interpolation.</summary>
    static JObject Keys(params float[] tv) => S(("Keys", Enumerable.Range(0, tv.Length / 2).Select(i => S(
        ("InterpMode", i % 3 == 0 ? "RCIM_Linear" : i % 3 == 1 ? "RCIM_Cubic" : "RCIM_Constant"),
        ("Time", tv[2 * i]), ("Value", tv[2 * i + 1]), ("ArriveTangent", 0.5f * i), ("LeaveTangent", 0.25f * i)))));

    static Exp Curve(string path, params float[] tv) => P(path).Main("CurveFloat").Set("FloatCurve", Keys(tv));

    // ---- animations ----

    static readonly string[] RootMotionWords = ["dodge", "stumble", "cinematic", "smash", "window", "hidespot", "car_", "door", "grab", "walk", "run", "sprint", "swim", "death", "hitreaction"];

    static Exp SkeletonFor(string path) =>
        path.Contains("/Face/") ? faceSkeleton : path.Contains("/Killers/") ? jasonSkeleton : counselorSkeleton;

    /// <summary>
    /// An animation sequence: a key a frame on most tracks (root motion on the root track where the
    /// name says it moves), one key on some, none on the left hand.
    /// </summary>
    static Exp Seq(string path, Exp skeleton = null, int frames = 0, bool? rootMotion = null)
    {
        var p = P(path);
        if (p.Exports.Count > 0) return p.Main("AnimSequence");
        skeleton ??= SkeletonFor(path);
        string name = p.Name;
        if (frames == 0) frames = name.Contains("cinematic", StringComparison.OrdinalIgnoreCase) ? 5 : 3;
        bool root = rootMotion ?? RootMotionWords.Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase));
        var bones = Bones(skeleton);
        int seed = Seed(name);
        var tracks = bones.Select((b, i) =>
        {
            if (b.Name == "hand_l") return S(("Pos", new JArray()), ("Rot", new JArray()), ("Scale", new JArray()));
            var pos = i == 0 || b.Retarget == "Animation"
                ? Enumerable.Range(0, frames).Select(f => new[] { b.X + (i == 0 && root ? f * (10f + seed % 20) : 0), b.Y + (i == 0 && root ? f * (seed % 5 - 2) : 0), b.Z + (i == 0 ? 0 : f) })
                : [new[] { b.X, b.Y, b.Z }];
            var rot = Enumerable.Range(0, i == 3 ? 1 : frames).Select(f =>
            {
                double a = (seed % 7 + i) * 0.05 * f;
                return new[] { 0f, 0f, (float)Math.Sin(a / 2), (float)Math.Cos(a / 2) };
            });
            return S(("Pos", pos), ("Rot", rot), ("Scale", new[] { new[] { 1f, 1f, 1f } }));
        });
        var s = p.Main("AnimSequence").Set("Skeleton", skeleton).Set("SequenceLength", (frames - 1) * 0.5f).Set("RateScale", 1f)
            .Key("NumFrames", frames).Key("Tracks", tracks);
        if (root) s.Set("bEnableRootMotion", true);
        if (name.Contains("idle", StringComparison.OrdinalIgnoreCase) && !root) s.Set("bForceRootLock", true);
        return s;
    }

    static float Length(Exp anim) => anim.Props["SequenceLength"].Value<float>();

    /// <summary>
    /// A montage over the given segments, laid end to end (a segment's span divided by its rate, times
    /// its loops), with a default section, a second section where a second segment starts, and a blend-in.
    /// </summary>
    static Exp Montage(string path, float rateScale, params (Exp Seq, float Start, float End, float Rate, int Loops)[] segs)
    {
        var p = P(path);
        if (p.Exports.Count > 0) return p.Main("AnimMontage");
        float t = 0;
        var segments = new List<JObject>();
        var sections = new List<JObject>();
        foreach (var (seq, start, end, rate, loops) in segs)
        {
            sections.Add(S(("SectionName", sections.Count == 0 ? "Default" : "Loop" + sections.Count), ("SegmentBeginTime", t), ("SegmentLength", (end - start) / rate * loops)));
            segments.Add(S(("AnimReference", seq), ("StartPos", t), ("AnimStartTime", start), ("AnimEndTime", end), ("AnimPlayRate", rate), ("LoopingCount", loops)));
            t += (end - start) / rate * loops;
        }
        return p.Main("AnimMontage").Set("Skeleton", segs[0].Seq.Props["Skeleton"]).Set("SequenceLength", t).Set("RateScale", rateScale)
            .Set("BlendIn", S(("BlendTime", 0.2f + 0.05f * (Seed(p.Name) % 4))))
            .Set("SlotAnimTracks", new[] { S(("SlotName", "DefaultSlot"), ("AnimTrack", S(("AnimSegments", segments)))) })
            .Set("CompositeSections", sections);
    }

    static readonly string[] TwoSegmentWords = ["cinematic", "stumble", "smash", "Enter_Grab", "recoil", "stun"];

    /// <summary>
    /// The asset at a path, by its name: "AM_x" a montage over the sequence "x" beside it (two segments
    /// where the name says so, the second at another rate and looped twice), anything else a sequence.
    /// </summary>
    static Exp Anim(string path)
    {
        string dir = path[..path.LastIndexOf('/')], name = path.Split('/')[^1];
        if (!name.StartsWith("AM_", StringComparison.OrdinalIgnoreCase)) return Seq(path);
        var seq = Seq(dir + "/" + name[3..]);
        float rateScale = name.Contains("dodge", StringComparison.OrdinalIgnoreCase) ? 1.25f : 1f;
        if (!TwoSegmentWords.Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase)))
            return Montage(path, rateScale, (seq, 0, Length(seq), 1, 1));
        var loop = Seq(dir + "/" + name[3..] + "_loop");
        return Montage(path, rateScale, (seq, 0, Length(seq), 1, 1), (loop, 0.5f, Length(loop), 1.5f, 2));
    }
}
