using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static CharacterSample;

/// <summary>
/// The rules SoundExporter, SequenceExporter, Weapons, GrabKills and CounselorExporter rest on, on what
/// Main wrote for the stand-in install; expected values come from stubs/SampleGame (Sounds.cs,
/// Levels.cs Sequences, Characters*.cs, Lighting.cs AnimBp).
/// </summary>
static class CharacterSample
{
    public const string Content = "SummerCamp/Content/";
    public static double R(double x) => Math.Round(x, 4);
    public static double D(JToken t) => R((double)t);
    public static string Flat(JToken t) => t.ToString(Formatting.None);
    public static string[] Strings(JToken t) => t.Select(x => (string)x).ToArray();
    public static T Named<T>(JToken list, string key, string name) where T : JToken => (T)list.First(x => (string)x[key] == name);
}

[Collection("sample")]
public class SoundSampleRuleTests(SampleRun run)
{
    // Lake_AmbienceCue is Mvp.Sounds[5], a cue of shape 2 in the Ambience class: attenuation over a
    // loop over a mixer of a hard-referenced looping wave and a soft-referenced one.
    [Fact]
    public void CueNodeTree_TypesPropsChildrenAndWaves()
    {
        var cue = run.Json("sounds/Lake_AmbienceCue.json");
        Assert.Equal((0.95, 0.9, "Ambience"), (D(cue["Volume"]), D(cue["Pitch"]), (string)cue["SoundClass"]));
        Assert.Equal(6000, D(cue["Attenuation"]["FalloffDistance"]));   // the cue's own asset
        var root = cue["Root"];
        Assert.Equal(("Attenuation", 2500.0), ((string)root["Type"], D(root["Settings"]["FalloffDistance"])));
        Assert.Null(root["Props"]["ChildNodes"]);
        var mixer = root["Children"].Single()["Children"].Single();
        Assert.Equal("Looping", (string)root["Children"][0]["Type"]);
        Assert.Equal(("Mixer", "[1.0,0.5]"), ((string)mixer["Type"], Flat(mixer["Props"]["InputVolume"])));
        var (hard, soft) = (mixer["Children"][0], mixer["Children"][1]);
        Assert.Equal(("WavePlayer", "waves/Lake_AmbienceCue_Wave00.wav", true, 0.6), ((string)hard["Type"], (string)hard["Wave"], (bool)hard["WaveLooping"], D(hard["WaveVolume"])));
        Assert.NotNull(soft["Props"]["SoundWaveAssetPtr"]);
        Assert.Equal(("waves/Lake_AmbienceCue_Wave01.wav", false), ((string)soft["Wave"], (bool)soft["WaveLooping"]));
        Assert.True(File.Exists(run.File("sounds/" + (string)soft["Wave"])));
    }

    // A bare wave reads like a cue: unit volume, a WavePlayer root with empty Props, the file
    // named by its format (the campground loop is OGG data).
    [Fact]
    public void BareWave_GetsWavePlayerRootAndFormatExtension()
    {
        var wave = run.Json("sounds/main_campground_ambience_loop.json");
        Assert.Equal((1.0, 1.0, "Ambience"), (D(wave["Volume"]), D(wave["Pitch"]), (string)wave["SoundClass"]));
        var root = wave["Root"];
        Assert.Equal(("WavePlayer", "waves/main_campground_ambience_loop.ogg", true, "{}"),
            ((string)root["Type"], (string)root["Wave"], (bool)root["WaveLooping"], Flat(root["Props"])));
        Assert.Equal("OggS"u8.ToArray(), File.ReadAllBytes(run.File("sounds/" + (string)root["Wave"]))[..4]);
    }

    // Lighting.cs AnimBp: GetFootstepSound switches over four surfaces (the second switch's third
    // temp is empty) with a default; GetLandingSound has one switch of two and no default.
    [Theory]
    [InlineData("footsteps.json", "Counselor", "Female", "Male")]
    [InlineData("footsteps_jason.json", "Jason", "Male", "Male")]
    public void FootstepSwitches_GroupedByGenderAndGait(string file, string who, string first, string second)
    {
        var table = run.Json("sounds/" + file);
        string[] surfaces = ["Grass", "Dirt", "Wood", "Water"];
        string Row(string gender, string gait, IEnumerable<string> states, string fallback) => Flat(new JObject
        {
            ["Gender"] = gender.ToLower(), ["Gait"] = gait.ToLower(), ["Surfaces"] = new JArray(states), ["Default"] = fallback,
        });
        Assert.Equal(Row(first, "Walk", surfaces.Select(s => $"{who}_{first}_Walk_{s}"), $"{who}_{first}_Walk_Default"), Flat(table["GetFootstepSound"][0]));
        Assert.Equal(Row(second, "Run", surfaces.Select((s, k) => k == 2 ? null : $"{who}_{second}_Run_{s}"), $"{who}_{second}_Run_Default"), Flat(table["GetFootstepSound"][1]));
        Assert.Equal(Row(first, "Land", surfaces[..2].Select(s => $"{who}_{first}_Land_{s}"), null), Flat(table["GetLandingSound"].Single()));
    }

    // GetFootstepInWater stores paths but has no switch: its /Game/ paths are listed by name. The
    // tables hand their full paths (states, defaults, loose ones) to Export.
    [Fact]
    public void FootstepTables_NoSwitchListsPathsAndAllAreExported()
    {
        Assert.Equal(["Counselor_Wade_01", "Counselor_Wade_02"], Strings(run.Json("sounds/footsteps.json")["GetFootstepInWater"]));
        foreach (var name in new[] { "Counselor_Wade_02", "Counselor_Male_Run_Default", "Jason_Male_Land_Dirt" })
            Assert.Equal($"waves/{name}.wav", (string)run.Json($"sounds/{name}.json")["Root"]["Wave"]);
    }

    // ClassSounds: a SoundCue'Name' in counselors/*.json (the voice-overs) and a /Game/Music/ object
    // path in classes.json (the police escape music) are found among the packages and exported.
    [Fact]
    public void ClassSounds_ByCueNameAndByObjectPath()
    {
        Assert.Equal("SFX", (string)run.Json("sounds/VO_Biker_Hurt.json")["SoundClass"]);
        var music = run.Json("sounds/Police_Escape_Music.json");
        Assert.Equal(("Music", "Attenuation"), ((string)music["SoundClass"], (string)music["Root"]["Type"]));
    }

    // Sounds.cs: the five classes with parent, volume, pitch, ambient flag; mix i delays 0.1 i, fades in
    // 0.5 + i, lasts 4 s only for i = 3, lowers Ambience to 0.2 + 0.1 i and raises Music or UI.
    [Fact]
    public void SoundClassesAndMixes()
    {
        var classes = run.Json("sounds/sound_classes.json");
        var expected = new (string Name, string Parent, double Volume, double Pitch, bool Ambient)[]
            { ("Master", null, 1, 1, false), ("SFX", "Master", 0.9, 1, false), ("Ambience", "SFX", 0.7, 1, true), ("Music", "Master", 0.8, 1, false), ("UI", "Master", 1, 1.05, false) };
        Assert.Equal(expected.Select(c => c.Name).Order(), ((JObject)classes).Properties().Select(p => p.Name).Order());
        foreach (var c in expected)
            Assert.Equal(c, (c.Name, (string)classes[c.Name]["Parent"], D(classes[c.Name]["Volume"]), D(classes[c.Name]["Pitch"]), (bool)classes[c.Name]["ApplyAmbientVolumes"]));

        var mixes = run.Json("sounds/sound_mixes.json");
        for (int i = 0; i < Mvp.SoundMixes.Length; i++)
        {
            var mix = mixes[Mvp.SoundMixes[i].Split('/')[^1]];
            Assert.Equal((R(0.1 * i), 0.5 + i, i == 3 ? 4.0 : -1.0, 1.0), (D(mix["InitialDelay"]), D(mix["FadeInTime"]), D(mix["Duration"]), D(mix["FadeOutTime"])));
            var (lower, raise) = (mix["Effects"][0], mix["Effects"][1]);
            Assert.Equal(("Ambience", R(0.2 + 0.1 * i), 1.0, true), ((string)lower["Class"], D(lower["Volume"]), D(lower["Pitch"]), (bool)lower["ApplyToChildren"]));
            Assert.Equal((i % 2 == 0 ? "Music" : "UI", 1.5, R(0.8 + 0.05 * i), false), ((string)raise["Class"], D(raise["Volume"]), D(raise["Pitch"]), (bool)raise["ApplyToChildren"]));
        }
    }
}

[Collection("sample")]
public class SequenceSampleRuleTests(SampleRun run)
{
    static string SeqGuid(int a, int b) => $"{0x5EC00000 + a:X8}-{b:X8}-{a * 31 + b:X8}-{0xC0FFEE00 + b:X8}";

    // The outro's sub track plays the intro's second shot (3.5 s) then its own shot (5 s): both
    // sub-sequences are queued from the sections, the shot only the outro plays is written too.
    [Fact]
    public void SubSequences_SharedShotAndOwnShotFollowed()
    {
        var sub = Named<JObject>(run.Json("sequences/CLSM_Outro_JTS.json")["Tracks"], "Type", "MovieSceneSubTrack");
        var sections = sub["Sections"];
        Assert.All(sections, s => Assert.Equal("MovieSceneSubSection", (string)s["Type"]));
        Assert.Equal(["CLSM_Intro_Shot_020", "CLSM_Outro_Shot_010"], sections.Select(s => (string)s["Props"]["ShotDisplayName"]));
        Assert.Equal([0, 3.5, 3.5, 8.5], sections.SelectMany(s => new[] { D(s["Props"]["StartTime"]), D(s["Props"]["EndTime"]) }));
        Assert.All(sections, s => Assert.Null(s["Props"]["Easing"] ?? s["Props"]["Signature"]));
        Assert.Equal(5, D(run.Json("sequences/CLSM_Outro_Shot_010.json")["End"]));   // reached only through the outro
        Assert.Empty(run.Json("sequences/CLSM_Outro_JTS.json")["Bindings"]);
    }

    // Shot 020 (id 2): three possessables; class from the ObjectName, a parent only when not the zero
    // guid, the level object from ObjectReferences keyed by the guid without dashes.
    [Fact]
    public void Bindings_ClassParentAndObject()
    {
        var bindings = run.Json("sequences/CLSM_Intro_Shot_020.json")["Bindings"];
        string counselor = SeqGuid(2, 1), camera = SeqGuid(2, 2), component = SeqGuid(2, 3);
        Assert.Equal($"[{{\"Guid\":\"{counselor}\",\"Name\":\"Counselor_Cine_1\",\"Class\":\"SkeletalMeshActor\",\"Parent\":null,\"Object\":\"PersistentLevel.Counselor_Cine_1\"}},"
            + $"{{\"Guid\":\"{camera}\",\"Name\":\"CineCameraActor_1\",\"Class\":\"CineCameraActor\",\"Parent\":null,\"Object\":\"PersistentLevel.CineCameraActor_1\"}},"
            + $"{{\"Guid\":\"{component}\",\"Name\":\"CameraComponent\",\"Class\":\"CineCameraComponent\",\"Parent\":\"{camera}\",\"Object\":null}}]", Flat(bindings));
    }

    // Tracks: the bindings' tracks in binding order, then the master tracks, then the camera cut; the
    // four section lists merge into Sections; Signature and EvalOptions are dropped.
    [Fact]
    public void Tracks_OrderSectionKindsAndDroppedKeys()
    {
        var tracks = run.Json("sequences/CLSM_Intro_Shot_020.json")["Tracks"];
        string counselor = SeqGuid(2, 1), camera = SeqGuid(2, 2), component = SeqGuid(2, 3);
        Assert.Equal([("MovieScene3DTransformTrack", counselor), ("MovieSceneSkeletalAnimationTrack", counselor), ("MovieScene3DTransformTrack", camera),
            ("MovieSceneFloatTrack", component), ("MovieSceneFadeTrack", null), ("MovieSceneCameraCutTrack", null)], tracks.Select(t => ((string)t["Type"], (string)t["Binding"])));
        Assert.All(tracks, t => Assert.Empty(((JObject)t["Props"]).Properties().Select(p => p.Name).Intersect(["Sections", "AnimationSections", "Signature", "EvalOptions"])));
        var anim = tracks[1]["Sections"].Single();
        Assert.Equal(("MovieSceneSkeletalAnimationSection", "DefaultSlot"), ((string)anim["Type"], (string)anim["Props"]["Params"]["SlotName"]));
        Assert.Empty(tracks[2]["Sections"]);
        Assert.Equal("CurrentFocalLength", (string)tracks[3]["Props"]["PropertyName"]);
        Assert.Equal(camera, (string)tracks[5]["Sections"].Single()["Props"]["CameraGuid"]);
    }

    // Two folders each hold a sequence named Shot: the first keeps the name, the second is written under its package path.
    [Fact]
    public void SameNamedSequences_BothWritten()
    {
        static string Shot(int end) => """
            [{"Type":"LevelSequence","Name":"Shot","Properties":{"MovieScene":"@A/Shot.1 MovieScene"}},
             {"Type":"MovieScene","Name":"MovieScene","Properties":{"PlaybackRange":{"UpperBound":{"Value":END}}}}]
            """.Replace("END", end.ToString());
        using var g = new TinyGame(("SummerCamp/Content/A/Shot.json", Shot(2)), ("SummerCamp/Content/B/Shot.json", Shot(5)));
        SequenceExporter.Write(g.Provider, g.Dir, [Content + "A/Shot", Content + "B/Shot"]);
        Assert.Equal((2, 5), ((int)JObject.Parse(File.ReadAllText(Path.Combine(g.Dir, "sequences/Shot.json")))["End"],
            (int)JObject.Parse(File.ReadAllText(Path.Combine(g.Dir, "sequences/SummerCamp.Content.B.Shot.json")))["End"]));
    }
}

[Collection("sample")]
public class WeaponSampleRuleTests(SampleRun run)
{
    // Characters.Killers.cs KillerWeapons: name, hands; i is the index there.
    static readonly (string Name, int Hands)[] Table = [("PickAxe", 2), ("Machete", 1), ("Axe", 2), ("FireAxe", 2), ("Battleaxe", 2), ("Spear", 2), ("PigSplitter", 2), ("Shears", 1)];

    JObject Row(string name) => Named<JObject>(run.Json("weapons.json"), "Class", name + "_C");

    // Each killer's WeaponClass, then its AllowedWeaponClasses, without repeats or "None": the first
    // killer alone allows the Battleaxe.
    [Fact]
    public void WeaponList_DefaultThenAllowedDistinct()
    {
        var rows = run.Json("weapons.json");
        Assert.Equal(["PickAxe_C", "Machete_C", "Battleaxe_C", "Axe_C", "PigSplitter_C", "Shears_C", "Spear_C", "FireAxe_C"], rows.Select(r => (string)r["Class"]));
        Assert.Equal(("Battleaxe", Content + "Characters/Killers/Jason/Shared/Icons/T_Weapon_Battleaxe.png"), ((string)rows[2]["Name"], (string)rows[2]["Image"]));
    }

    // Light and heavy attacks: the first section whose AttackMontage loads (the pick axe's first light
    // section has none); recoil montages play two takes, impacts one.
    [Fact]
    public void Attacks_TakesOfAttackRecoilAndImpact()
    {
        foreach (var (name, hands) in Table)
        {
            var w = Row(name);
            string stem = $"combat_stand_{hands}h_attack_";
            Assert.Equal((stem + "light", stem + "heavy", $"combat_stand_idle_{hands}h"), ((string)w["LightTake"], (string)w["HeavyTake"], (string)w["CombatIdle"]));
            foreach (var kind in new[] { "Light", "Heavy" })
            {
                Assert.Equal([$"{stem}{kind.ToLower()}_recoil", $"{stem}{kind.ToLower()}_recoil_loop"], Strings(w[kind + "Recoil"]));
                Assert.Equal([$"{stem}{kind.ToLower()}_impact"], Strings(w[kind + "Impact"]));
            }
        }
    }

    // Stuck values beside the chance and surface types (Job18): penetration 4 + hands, stuck angle 20,
    // recoil angle 30 + i.
    [Fact]
    public void Stuck_ValuesFromWeaponStats()
    {
        for (int i = 0; i < Table.Length; i++)
        {
            var stuck = Row(Table[i].Name)["Stuck"];
            Assert.Equal((4.0 + Table[i].Hands, 20.0, 30.0 + i), (D(stuck["MinimumSurfacePenetration"]), D(stuck["MaximumStuckAngle"]), D(stuck["MaximumRecoilAngle"])));
        }
    }
}

[Collection("sample")]
public class GrabKillSampleRuleTests(SampleRun run)
{
    // Characters.Killers.cs GrabKillList: kill, the victim's montage index in Mvp.PairedKills (the
    // interactor's is 27 further), weapon; the menu lists the weaponless kills first.
    static readonly (string Kill, int Pair, string Weapon)[] Table =
    [
        ("Choke_GrabKill", 26, ""), ("Underwater_GrabKill", 11, ""),
        ("Pickaxe_ThroatHack_GrabKill", 0, "PickAxe"), ("Pickaxe_Canopener_GrabKill", 1, "PickAxe"), ("PickAxe_CurbStomp_GrabKill", 2, "PickAxe"),
        ("PickAxe_SweepTheLeg_GrabKill", 3, "PickAxe"), ("PickAxe_TopPopper_GrabKill", 4, "PickAxe"), ("Axe_CrotchChop_GrabKill", 5, "Axe"),
        ("PigSplitter_TheJarvis_GrabKill", 6, "PigSplitter"), ("Shears_LastBreath_GrabKill", 7, "Shears"), ("Spear_KnockDown_GrabKill", 8, "Spear"),
        ("Machete_Eviscerate_GrabKill", 9, "Machete"), ("Fireaxe_Doubletap_GrabKill", 10, "FireAxe"),
    ];

    // Names: the KillInfo's KillName, the FriendlyName and Description, the HUD icon's name, the weapon
    // class after the soft path's dot ("" without one); the non-weapon array comes first.
    [Fact]
    public void NamesIconsAndWeapons_InMenuOrder()
    {
        var kills = run.Json("grab_kills.json");
        Assert.Equal(Table.Select(k => k.Kill + "_C"), kills.Select(k => (string)k["Class"]));
        foreach (var (kill, _, weapon) in Table)
        {
            var g = Named<JObject>(kills, "Class", kill + "_C");
            string title = kill.Split('_')[^2];
            Assert.Equal((weapon == "" ? "" : weapon + "_C", title, title, $"The {title} kill.", "T_" + kill),
                ((string)g["Weapon"], (string)g["KillName"], (string)g["Name"], (string)g["Description"], (string)g["Icon"]));
        }
    }

    // His take: the first take of the interactor's (the killer's) montage; Hers: the victim's (they
    // differ for the choke, the underwater kill and the spear).
    [Fact]
    public void HisAndHersTakes_FromInteractorAndVictim()
    {
        var paired = Mvp.PairedKills;
        string Take(string montage) => montage.Split('/')[^1][3..];   // AM_x plays x first
        foreach (var (kill, pair, _) in Table)
        {
            var g = Named<JObject>(run.Json("grab_kills.json"), "Class", kill + "_C");
            Assert.Equal((Take(paired[27 + pair]), Take(paired[pair])), ((string)g["HisTake"], (string)g["HersTake"]));
        }
    }
}

[Collection("sample")]
public class CounselorSampleRuleTests(SampleRun run)
{
    JToken Counselor(string name) => run.Json($"counselors/{name}_Counselor.json");

    // Biker is male: a female take with a male package beside it (F_ to M_, f_ to m_, AM_F_ to AM_M_)
    // is written from the male one under the female name; one without (the hurt idle) stays.
    [Fact]
    public void MaleCounselor_SwapsToMaleCounterparts()
    {
        JToken biker = Counselor("Biker"), athlete = Counselor("Athlete");
        Assert.Equal(("Male", "Female"), ((string)biker["Names"]["Gender"], (string)athlete["Names"]["Gender"]));
        foreach (var (female, male) in new[] { ("F_normal_stand_idle_01", "M_normal_stand_idle_01"), ("f_normal_crouch_idle_01", "m_normal_crouch_idle_01"),
                     ("F_combat_stand_1h_attack_light", "M_combat_stand_1h_attack_light") })
        {
            Assert.Equal($"anims/{male}.anim", (string)biker["Animations"][female]["File"]);
            Assert.Equal($"anims/{female}.anim", (string)athlete["Animations"][female]["File"]);
            Assert.True(File.Exists(run.File($"anims/{male}.anim")));
        }
        Assert.Equal("anims/F_hurt_stand_idle_01.anim", (string)biker["Animations"]["F_hurt_stand_idle_01"]["File"]);
        Assert.Null(biker["Animations"]["M_normal_stand_idle_01"]);
    }

    // A two-segment montage: the second take starts where the first (5 frames at 2 fps: 2 s; 3 frames:
    // 1 s) ends, for counselors and killers alike; the takes are written as .anim files.
    [Fact]
    public void SegmentStarts_OfTwoSegmentMontages()
    {
        var athlete = Counselor("Athlete")["Animations"];
        var killer = run.Json("killers/Jason_SackHead.json")["Animations"];
        foreach (var (anims, take, second) in new[] { (athlete, "cinematic_hand_choke", 2.0), (athlete, "normal_stand_run_stumble_short", 1.0), (killer, "Jason_cinematic_hand_choke", 2.0) })
        {
            Assert.Equal((0.0, second), (D(anims[take]["MontageStart"]), D(anims[take + "_loop"]["MontageStart"])));
            Assert.Equal("F13A"u8.ToArray(), File.ReadAllBytes(run.File((string)anims[take + "_loop"]["File"]))[..4]);
        }
        Assert.StartsWith("anims/jason/", (string)killer["Jason_cinematic_hand_choke_loop"]["File"]);
    }

    // Characters.cs Physics at scale s (counselors 1, killers 1.2): one shape a bone below the root
    // (capsule of radius 14 - i, sphere for the head, box 8 x 4 x 10 for the hands: radius 2, length
    // 6); joints to the parent, Limited 30 + 5i / Locked or Limited 20 / Free or Limited 15 + i.
    [Theory]
    [InlineData("counselors/Biker_Counselor.json", 1.0)]
    [InlineData("killers/Jason_SackHead.json", 1.2)]
    public void Ragdoll_BodiesAndJoints(string file, double s)
    {
        var info = run.Json(file);
        var bodies = info["Ragdoll"];
        Assert.Equal(["pelvis", "spine_01", "head", "hand_l", "hand_r"], bodies.Select(b => (string)b["Bone"]));
        Assert.Equal([("Sphyl", R(14 * s), R(18 * s)), ("Sphyl", R(13 * s), R(18 * s)), ("Sphere", R(11 * s), 0), ("Box", R(2 * s), R(6 * s)), ("Box", R(2 * s), R(6 * s))],
            bodies.Select(b => ((string)b["Shape"], D(b["Radius"]), D(b["Length"]))));
        Assert.Equal([R(8 * s), R(4 * s), R(10 * s)], bodies[3]["Extents"].Select(D));
        Assert.Equal(10 * s, D(bodies[2]["Transform"]["T"][2]), 3);
        var joints = info["Joints"];
        Assert.Equal([("spine_01", "pelvis"), ("head", "spine_01"), ("hand_l", "spine_01"), ("hand_r", "spine_01")], joints.Select(j => ((string)j["Bone1"], (string)j["Bone2"])));
        for (int i = 0; i < 4; i++)
            Assert.Equal((30.0 + 5 * i, i % 2 == 0 ? 0.0 : 20.0, i == 0 ? 180.0 : 15.0 + i, "[0.0,0.0,1.0]", "[1.0,0.0,0.0]"), (D(joints[i]["Swing1"]),
                D(joints[i]["Swing2"]), D(joints[i]["Twist"]), Flat(joints[i]["Pri1"]), Flat(joints[i]["Pri2"])));
    }

    // Biker's outfits (Characters.Counselors.cs Outfit): the Outfit part maps each slot's baked material
    // to its first option; the face mask comes before the outfit's skin mask; the outfits made for this
    // class by SortIndex (Summer 1, Default 2 with a sweater); the Shoes slot (index 4) is past the mesh's
    // two materials and skipped.
    [Fact]
    public void Outfits_MaterialMapSkinMasksAndSlots()
    {
        var biker = Counselor("Biker");
        string dir = Content + "Characters/Counselors/Biker/", icons = Content + "Characters/Counselors/Shared/Icons/";
        var outfit = biker["Parts"][0];
        Assert.Equal(("Outfit", dir + "Meshes/Outfits/SK_Biker_Default_Outfit.glb", "MasterPose"), ((string)outfit["Name"], (string)outfit["File"], (string)outfit["Attach"]));
        Assert.Equal("{\"MI_Biker_Default_Top\":\"MI_Cloth_Red\",\"MI_Biker_Default_Bottom\":\"MI_Cloth_Green\"}", Flat(outfit["MaterialMap"]));
        Assert.Equal([dir + "Textures/T_Biker_FaceMask", dir + "Textures/T_Biker_Default_SkinMask"], Strings(biker["SkinMasks"]));
        var outfits = biker["Outfits"];
        Assert.Equal(["Biker_Summer_Outfit", "Biker_Default_Outfit"], outfits.Select(o => (string)o["Class"]));
        Assert.Equal(((string)null, "F_menu_pose_confident", dir + "Textures/T_Biker_Summer_SkinMask", 2), ((string)outfits[0]["Sweater"], (string)outfits[0]["MenuAnimation"], (string)outfits[0]["SkinMask"], outfits[0]["Slots"].Count()));
        Assert.Equal((dir + "Meshes/Outfits/SK_Biker_Sweater.glb", "F_menu_pose_idle"), ((string)outfits[1]["Sweater"], (string)outfits[1]["MenuAnimation"]));
        var slots = outfits[1]["Slots"];
        Assert.Equal([("MI_Biker_Default_Top", "MI_Biker_Sweater_Top", icons + "T_Slot_Top"), ("MI_Biker_Default_Bottom", "MI_Biker_Sweater_Bottom", null)],
            slots.Select(x => ((string)x["Own"], (string)x["SweaterOwn"], (string)x["Icon"])));
        Assert.Equal(["MI_Cloth_Red", "MI_Cloth_Blue"], Strings(slots[0]["Options"]));
        Assert.Equal([icons + "T_Swatch_Red", icons + "T_Swatch_Blue"], Strings(slots[0]["OptionIcons"]));
    }

    // Killer parts (Characters.Killers.cs): the mask's mesh at the socket and offset its template sets,
    // with its override material; the hair from Jason_Hair_GEN_VARIABLE (the zombie has none); the
    // socket the weapon's HandAttachSocket names (the skeleton's RightHandWeapon: hand_r at (10, 3, 0),
    // yaw 10); the weapon's item mesh on it at (2, 0, -5 - i).
    [Theory]
    [InlineData("Jason_SackHead", "J2", "PickAxe", 0)]
    [InlineData("Jason_Zombie", "J7", "Machete", 1)]
    public void KillerParts_MaskHairWeaponSocketAndWeapon(string name, string jn, string weapon, int i)
    {
        var parts = run.Json($"killers/{name}.json")["Parts"];
        string dir = Content + $"Characters/Killers/Jason/{jn}/Mesh/Skeletal/";
        bool hair = name != "Jason_Zombie";
        string[] names = hair ? ["Mask", "Hair", "WeaponSocket", "Weapon"] : ["Mask", "WeaponSocket", "Weapon"];
        Assert.Equal(names, parts.Select(p => (string)p["Name"]));
        var mask = parts[0];
        Assert.Equal((dir + jn + "_Mask.glb", "MaskSocket", "[0.0,2.0,0.0]"), ((string)mask["File"], (string)mask["Attach"], Flat(mask["Transform"]["T"])));
        Assert.Equal($"{{\"MI_{jn}_Mask\":\"MI_{jn}_Mask_Bloody\"}}", Flat(mask["MaterialMap"]));
        if (hair)
            Assert.Equal((dir + jn.ToLower() + "_Hair.glb", "head", "[0.0,0.0,8.0]"), ((string)parts[1]["File"], (string)parts[1]["Attach"], Flat(parts[1]["Transform"]["T"])));
        var socket = Named<JObject>(parts, "Name", "WeaponSocket");
        Assert.Equal(("hand_r", "[10.0,3.0,0.0]"), ((string)socket["Attach"], Flat(socket["Transform"]["T"])));
        Assert.Equal(Math.Sin(Math.PI / 36), (double)socket["Transform"]["R"][2], 5);
        var w = Named<JObject>(parts, "Name", "Weapon");
        Assert.Equal((Content + $"Props/Weapons/Killer/SM_{weapon}.glb", "WeaponSocket", -5.0 - i), ((string)w["File"], (string)w["Attach"], D(w["Transform"]["T"][2])));
    }

    // The menu's Strengths and Weaknesses are KillerStrengths and KillerWeaknesses (Shift and Stalk or
    // Sense, Morph or Run by parity); AllowedWeapons drop "None"; CanRun comes from the mesh template's
    // anim class, which the zombie replaces with one that cannot run.
    [Fact]
    public void KillerMenu_StrengthsWeaknessesAllowedWeaponsCanRun()
    {
        string[] weapons = ["PickAxe", "Axe", "PigSplitter", "Shears", "Spear", "Machete", "FireAxe"];
        for (int k = 0; k < Mvp.Jasons.Length; k++)
        {
            var info = run.Json($"killers/{Mvp.Jasons[k].Split('/')[^1]}.json");
            var menu = info["Menu"];
            Assert.Equal(["EKillerAbility::Shift", k % 2 == 0 ? "EKillerAbility::Stalk" : "EKillerAbility::Sense"], Strings(menu["Strengths"]));
            Assert.Equal([k % 2 == 0 ? "EKillerAbility::Morph" : "EKillerAbility::Run"], Strings(menu["Weaknesses"]));
            Assert.Equal(new[] { weapons[k], "Machete", k == 0 ? "Battleaxe" : "None" }.Distinct().Where(w => w != "None").Select(w => w + "_C"), Strings(menu["AllowedWeapons"]));
            Assert.Equal(Mvp.Jasons[k].EndsWith("Jason_Zombie") ? 0 : 1, D(info["Values"]["CanRun"]));
        }
    }
}
