using System.Text;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Versions;
using Newtonsoft.Json.Linq;

/// <summary>
/// One test a job, on what Main wrote for the stand-in install: each checks a
/// value computed from the sample's data (stubs/SampleGame), so it fails when that job breaks.
/// </summary>
[Collection("sample")]
public partial class JobTests(SampleRun run)
{
    const string Content = "SummerCamp/Content/";

    /// <summary>The sample's per-name number (stubs/SampleGame Characters.cs Seed).</summary>
    static int Seed(string s) => s.Sum(c => c) % 97;

    static double D(JToken t) => (double)t;

    /// <summary>A .glb's JSON chunk and its binary chunk.</summary>
    static (JObject Json, byte[] Bin) Glb(string path)
    {
        var b = File.ReadAllBytes(path);
        int n = BitConverter.ToInt32(b, 12), bin = 20 + n;
        return (JObject.Parse(Encoding.UTF8.GetString(b, 20, n)), b[(bin + 8)..(bin + 8 + BitConverter.ToInt32(b, bin))]);
    }

    /// <summary>The floats of a glTF accessor.</summary>
    static float[] Floats((JObject Json, byte[] Bin) g, int accessor)
    {
        var a = g.Json["accessors"][accessor];
        var view = g.Json["bufferViews"][(int)a["bufferView"]];
        int start = ((int?)view["byteOffset"] ?? 0) + ((int?)a["byteOffset"] ?? 0), count = (int)a["count"] * ((string)a["type"] == "VEC3" ? 3 : 1);
        return Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(g.Bin, start + 4 * i)).ToArray();
    }

    static T Named<T>(JToken list, string key, string name) where T : JToken => (T)list.First(x => (string)x[key] == name);

    // 1: arguments and game folder.
    [Fact]
    public void Job01_ExitCodeAndUsage()
    {
        Assert.Equal(0, run.Exit);
        var error = new StringWriter();
        var old = Console.Error;
        Console.SetError(error);
        try { Assert.Equal(1, SampleRun.Main("--out", "x")); }
        finally { Console.SetError(old); }
        Assert.Contains("usage: Exporter --game", error.ToString());

        var dir = Directory.CreateTempSubdirectory("job1-").FullName;
        try
        {
            string outDir = Path.Combine(dir, "out"), paks = Path.Combine(dir, "SummerCamp", "Content", "Paks");
            Assert.Equal(1, SampleRun.Main("--game", dir, "--out", outDir));   // no SummerCamp
            Directory.CreateDirectory(paks);
            File.WriteAllBytes(Path.Combine(paks, "Main.pak"), [1]);
            Assert.Equal(1, SampleRun.Main("--game", dir, "--out", outDir));   // only .pak files
            Assert.False(Directory.Exists(outDir));
        }
        finally { Directory.Delete(dir, true); }
    }

    // 2: level layouts with their sublevels, instances, landscape surfaces and the cubemap.
    [Fact]
    public void Job02_LevelLayouts()
    {
        var map = run.Json("levels/CrystalLake_Small.json");
        Assert.Contains("/Game/Maps/CrystalLake_Small/CLsm_Design_SL4", map["Levels"].Values<string>());
        Assert.Contains("/Game/Maps/CrystalLake_Small/CLsm_RainOn", map["Levels"].Values<string>());
        // Rock_3: V(500 * 2 - 700, 300, 10 * 2), yaw 90, scale 1.5, hidden in game.
        var rock = map["Placements"].First(p => ((string)p["Component"]).Contains(".Rock_3."));
        Assert.Equal([300, 300, 20], rock["Transform"]["T"].Values<double>());
        Assert.Equal(Math.Sqrt(0.5), D(rock["Transform"]["R"][2]), 5);
        Assert.Equal(1.5, D(rock["Transform"]["S"][0]));
        Assert.True((bool)rock["Hidden"]);
        // The bush patch's second instance (150, 40) at yaw 90 under its component at (-400, -1200) yaw 30.
        var bush = map["Placements"].First(p => ((string)p["Component"]).Contains(".BushPatch_1."))["Instances"][1]["T"];
        double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
        Assert.Equal(-400 + 150 * c - 40 * s, D(bush[0]), 2);
        Assert.Equal(-1200 + 150 * s + 40 * c, D(bush[1]), 2);
        // Night cubemap: R = 0.2 + 0.1 * face, averaged over the six faces.
        var pp = Named<JObject>(map["Actors"], "Name", "PostProcessVolume_Global")["Props"];
        Assert.Equal(0.45, D(pp["AmbientCubemapAverage"][0]), 3);
        Assert.Equal("F13C", Encoding.ASCII.GetString(File.ReadAllBytes(run.File((string)pp["AmbientCubemapFile"])), 0, 4));
        Assert.Equal(3, (int)run.Json(Content + "Maps/CrystalLake_Small/CrystalLake_Small_Terrain/PersistentLevel/Landscape_1/surfaces.json")["Grass_LayerInfo"]);
        Assert.Contains(run.Json("levels/CLsm_Hunter.json")["Actors"], a => (string)a["Name"] == "SpotLight_Hunter");
        Assert.Contains(run.Json("levels/CLsm_OutroCinematic.json")["Actors"], a => (string)a["Name"] == "CineCameraActor_1");
    }

    // 3: meshes, textures and materials of the packages and levels.
    [Fact]
    public void Job03_MeshesTexturesMaterials()
    {
        // The battery box: BoxVertices(10, 6, 8).
        var glb = Glb(run.File(Content + "Props/Manmade/Vehicles/Vehicle_battery_01.glb"));
        Assert.Equal([10, 6, 8], glb.Json["accessors"][0]["max"].Values<double>());
        var png = File.ReadAllBytes(run.File(Content + "Effects/Textures/PostProcess/Stun2.png"));
        Assert.Equal(2, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));   // IHDR width
        var moss = run.Json(Content + "Environment/Materials/MI_Rock_Moss.json");
        Assert.Equal(0.6, D(moss["Properties"]["ScalarParameterValues"][0]["ParameterValue"]), 5);
        // The placed lantern's own materials: its glass section names M_Glass, whose default texture is written.
        var lantern = Glb(run.File(Content + "Environment/Props/SM_Lantern_01.glb")).Json;
        var glass = lantern["meshes"][0]["primitives"][1];
        Assert.Equal(("M_Glass", 12), ((string)lantern["materials"][(int)glass["material"]]["name"], (int)lantern["accessors"][(int)glass["indices"]]["count"]));
        string texture = (string)run.Json("materials.json")["M_Glass"]["Textures"]["Base"];
        Assert.True(File.Exists(run.File(texture + ".png")));
    }

    // 4: face meshes: a morph delta copied onto its seam twin; an all-zero target given a buffer.
    [Fact]
    public void Job04_FaceMorphSeams()
    {
        var face = Glb(run.File(Content + "Characters/Counselors/Athlete/Meshes/Body/Athlete_Face.glb"));
        var targets = face.Json["meshes"][0]["primitives"][0]["targets"];
        var smile = Floats(face, (int)targets[0]["POSITION"]);
        Assert.Equal(0.5f, smile[3 * 3 + 2]);   // vertex 3, twin of vertex 0 (moved 0.5 up)
        Assert.Equal(0f, smile[5 * 3 + 1]);     // vertex 5 is no twin of vertex 2
        Assert.NotNull(face.Json["accessors"][(int)targets[2]["POSITION"]]["bufferView"]);   // Blink
    }

    // 5: mesh collision by the project's collision profiles.
    [Fact]
    public void Job05_Collision()
    {
        var battery = run.Json("collision.json")[Content + "Props/Manmade/Vehicles/Vehicle_battery_01.glb"];
        Assert.Equal(3, (int)battery["Surface"]);
        // The 20 x 12 box turned 45 degrees: its first corner (-10, -6) lands at (-2.83, -11.31).
        Assert.Equal(-4 / Math.Sqrt(2), D(battery["Hulls"][0][0]), 4);
        Assert.Equal(-16 / Math.Sqrt(2), D(battery["Hulls"][0][1]), 4);
        Assert.True((bool)run.Json("collision.json")[Content + "Props/Interactive/S_Interactive_TelephoneBox_01_Broken.glb"]["ComplexAsSimple"]);
        // Rock_4 uses NoCollision and the fence's Custom responses ignore the camera (DefaultEngine.ini).
        var placements = run.Json("levels/CrystalLake_Small.json")["Placements"];
        var rock = placements.First(p => ((string)p["Component"]).Contains(".Rock_4."));
        Assert.False((bool)rock["BlocksPawn"]);
        var fence = placements.First(p => ((string)p["Component"]).Contains(".SplineMesh0"));
        Assert.Equal((true, false, false), ((bool)fence["BlocksPawn"], (bool)fence["BlocksCamera"], (bool)fence["BlocksVehicle"]));
    }

    // 6: gameplay classes (three rounds) and grab kills.
    [Fact]
    public void Job06_ClassesAndGrabKills()
    {
        var classes = run.Json("classes.json");
        Assert.Equal(28, D(classes["Axe_C"]["Props"]["WeaponStats"]["Damage"]));
        Assert.NotNull(classes["Axe_CrotchChop_GrabKill_KillInfo_C"]);   // named by a component's KillInfo
        Assert.NotNull(classes["BP_Campfire_C"]);                       // a level actor's class
        Assert.NotNull(classes["Flashlight_C"]);                        // the world settings' spawn list
        var choke = Named<JObject>(run.Json("grab_kills.json"), "Class", "Choke_GrabKill_C");
        Assert.Equal("Jason_cinematic_hand_choke", (string)choke["HisTake"]);
    }

    // 7: kill cameras: the k-th entry's spline (point 1 at 150 + 10k), location and shake frequency.
    [Fact]
    public void Job07_KillCameras()
    {
        var cameras = run.Json("kill_cameras.json");
        foreach (var (key, entry) in new[] { ("JasonDeath_AxeSpline", "#AxeSpline#"), ("JasonDeath_Machete_Spline", "#Machete_Spline#") })
        {
            int k = Array.FindIndex(Mvp.KillCameras, e => e.Contains(entry)) + 1;
            Assert.Equal(150 + 10 * k, D(cameras[key]["Position"]["Points"][1]["OutVal"]["X"]));
            Assert.Equal(-100 - k, D(cameras[key]["RelativeLocation"]["X"]));
            Assert.Equal(0.5 + 0.1 * k, D(cameras[key]["HandicamShakeFrequency"]), 4);
        }
    }

    // 8: water volumes of the main map.
    [Fact]
    public void Job08_Water()
    {
        var water = run.Json("water.json");
        var lake = Named<JObject>(water, "Name", "Lake_WaterVolume");
        Assert.Equal(0.5, D(lake["FluidFriction"]));
        Assert.Equal(750, D(lake["Boxes"][0]["Max"]["X"]));   // a 1500-wide box
        Assert.Equal(0.3, D(Named<JObject>(water, "Name", "Pond_WaterVolume")["FluidFriction"]), 5);
    }

    // 9: special moves, subfolders included.
    [Fact]
    public void Job09_SpecialMoves()
    {
        var moves = run.Json("special_moves.json");
        Assert.Equal(0.4, D(moves["SM_Hide_Closet_C"]["InterpolationTime"]), 5);
        Assert.False((bool)moves["SM_Hide_Closet_C"]["MoveToward"]);
        Assert.Equal(15, D(moves["SM_Door_Open_C"]["MoveThreshold"]));   // Doors/, all defaults
    }

    // 10: weather.
    [Fact]
    public void Job10_Weather()
    {
        var weather = run.Json("weather.json");
        Assert.Equal((5, 40), ((int)weather["InitialDelay"], (int)weather["MaxTimeBetweenLightning"]));
        // Curve 2, key 1: time 0.2 * 1 * 2, value 1 + 1, mode (1 + 1) % 3 = cubic.
        var key = weather["LightningCurves"][1][1];
        Assert.Equal(0.4, D(key["Time"]), 5);
        Assert.Equal(2, D(key["Value"]));
        Assert.Equal("cubic", (string)key["Interp"]);
    }

    // 11: materials' parameters through the Parent chain, and their default textures.
    [Fact]
    public void Job11_Materials()
    {
        var materials = run.Json("materials.json");
        var moss = materials["MI_Rock_Moss"];
        Assert.Equal(("M_Rock", "BLEND_Opaque"), ((string)moss["Master"], (string)moss["Blend"]));
        Assert.Equal(0.6, D(moss["Scalars"]["MossAmount"]), 5);
        var cloth = materials["MI_Cloth_Red"];   // an instance of M_Character_Master
        Assert.Equal(("BLEND_Masked", true), ((string)cloth["Blend"], (bool)cloth["TwoSided"]));
        Assert.Equal([0.8, 0.6, 0.5, 1], cloth["Vectors"]["SkinTone"].Select(v => Math.Round(D(v), 5)));
        string mask = (string)cloth["Textures"]["SpriteTexture"];
        Assert.Equal(Content + "Characters/Shared/Materials/T_Character_Mask", mask);
        Assert.True(File.Exists(run.File(mask + ".png")));
    }

    // 12: animation notifies: sounds, prop spawns, blendables and gore.
    [Fact]
    public void Job12_AnimNotifies()
    {
        Assert.Equal("[[0.25,\"Footstep_Dirt_Cue\"],[0.75,\"Footstep_Dirt_Cue\"]]",
            run.Json("anim_sounds.json")["F_normal_stand_walk_forward"].ToString(Newtonsoft.Json.Formatting.None));
        var prop = run.Json("anim_props.json")["normal_stand_trap_place"][0];
        Assert.Equal(0.8, D(prop[1]), 5);   // 0.1 + 0.7
        Assert.Equal((Content + "Props/SkeletalMeshes/Traps/A_Trap_Bear_01.glb", "RightHandItem"), ((string)prop[2], (string)prop[3]));
        var flare = run.Json("anim_blendables.json")["counselor/normal_stand_use_flare"][0];
        Assert.Equal("PP_Stun", (string)flare["Material"]);
        Assert.Equal(Content + "Effects/Textures/PostProcess/Stun2.dds", (string)flare["Textures"]["StunTexture"]);   // the override
        Assert.Equal(0.8, D(flare["Scalars"]["Intensity"]), 5);
        var gore = run.Json("anim_gore.json")["f_normal_stand_death_01"][0];
        Assert.Equal(("Torso", 0.6, "[1]"), ((string)gore["Limb"], Math.Round(D(gore["Time"]), 5), gore["Elements"].ToString(Newtonsoft.Json.Formatting.None)));
    }

    // 13: montage root motion: anims.json's lengths and displacement.
    [Fact]
    public void Job13_MontageRootMotion()
    {
        var anims = run.Json("anims.json");
        // A 3-frame dodge moves its root (10 + seed % 20, seed % 5 - 2) a frame; 1 s at rate 1.25.
        int s = Seed("combat_stand_Dodge_Left");
        var dodge = anims["AM_combat_stand_Dodge_Left"];
        Assert.Equal(0.8, D(dodge["length"]), 5);
        Assert.Equal([2 * (10 + s % 20), 2 * (s % 5 - 2), 0], dodge["rootMotion"].Values<double>());
        // Two segments: 1 s, then (1 - 0.5) / 1.5 looped twice; both move the root.
        var stumble = anims["AM_normal_stand_run_stumble_short"];
        Assert.Equal(1 + 2 * 0.5 / 1.5, D(stumble["length"]), 3);
        Assert.Equal(2, stumble["segments"].Count());
        Assert.Equal(D(stumble["segments"][0]["rootMotion"][0]) + D(stumble["segments"][1]["rootMotion"][0]), D(stumble["rootMotion"][0]), 4);
    }

    // 14: counselors, their animations and faces.
    [Fact]
    public void Job14_Counselors()
    {
        var biker = run.Json("counselors/Biker_Counselor.json");   // Mvp.Counselors[1]
        Assert.Equal("Biker", (string)biker["Names"]["CharacterName"]);
        Assert.Equal(86 + 1, D(biker["CapsuleHalfHeight"]));
        Assert.Equal(-88 - 1, D(biker["MeshTransform"]["T"][2]));
        Assert.Equal(250, D(biker["Cameras"]["CounselorCamera"]["SpringArm"]["TargetArmLength"]));   // the template's spring arm
        Assert.Equal(90, D(biker["Cameras"]["HidingCamera"]["SpringArm"]["TargetArmLength"]));
        var hiding = run.Json("counselors/Athlete_Counselor.json")["Cameras"]["HidingCamera"];   // Athlete overrides it
        Assert.Equal((120, 120, 82.4), (D(hiding["Settings"][0]["ArmLength"]), D(hiding["SpringArm"]["TargetArmLength"]), Math.Round(D(hiding["Camera"]["FieldOfView"]), 3)));
        Assert.True(File.Exists(run.File((string)biker["Body"])));
        Assert.True(File.Exists(run.File((string)((JObject)biker["Animations"]).Properties().First().Value["File"])));
        Assert.True(File.Exists(run.File((string)run.Json("faces/Biker_Counselor.json")["Face_JawOpen"]["File"])));
    }

    // 15: killers and their animations.
    [Fact]
    public void Job15_Killers()
    {
        var bigNeck = run.Json("killers/Jason_BigNeck.json");   // Mvp.Jasons[1]: radius 44 + 1, odd: Sense and Run
        Assert.Equal(45, D(bigNeck["CapsuleRadius"]));
        Assert.Equal("Killer J3", (string)bigNeck["Menu"]["CharacterName"]);
        Assert.Equal(["EKillerAbility::Shift", "EKillerAbility::Sense"], bigNeck["Menu"]["Strengths"].Values<string>());
        string anim = (string)((JObject)bigNeck["Animations"]).Properties().First().Value["File"];
        Assert.StartsWith("anims/jason/", anim);
        Assert.True(File.Exists(run.File(anim)));
    }

    // 16: perks and emotes.
    [Fact]
    public void Job16_PerksAndEmotes()
    {
        var medic = run.Json("perks.json")["Medic_Perk"];
        Assert.Equal(0.05, D(medic["Modifiers"]["StatModifiers.2"]), 5);
        Assert.Equal(["FirstAidSpray"], medic["StartingItems"].Values<string>());
        var emotes = run.Json("emotes.json");
        Assert.True((bool)emotes["Emotes"]["Emote_Dance"]["Looping"]);
        Assert.Null(emotes["Emotes"]["Emote_Shrug"]);   // no female take
        Assert.Equal(["Emote_Wave", "Emote_Dance"], emotes["Default"].Values<string>());
    }

    // 17: prop animations: the trap's .anim header, tracks and keys.
    [Fact]
    public void Job17_PropAnims()
    {
        var index = run.Json("props/A_Trap_Bear_01.json")["A_Trap_Bear_01_Enter_01_Anim"];
        using var r = new BinaryReader(File.OpenRead(run.File((string)index["File"])));
        Assert.Equal("F13A", Encoding.ASCII.GetString(r.ReadBytes(4)));
        // Version 1; 3 frames over 1 s: 2 fps; two tracks (root, part).
        Assert.Equal((1u, 2f, 3u, 2u), (r.ReadUInt32(), r.ReadSingle(), r.ReadUInt32(), r.ReadUInt32()));
        // Frame f turns track i by (seed % 7 + i) * 0.05 * f about Z; only root carries translations.
        int s = Seed("A_Trap_Bear_01_Enter_01_Anim");
        foreach (var (bone, flag, i) in new[] { ("root", 3, 0), ("part", 1, 1) })
        {
            Assert.Equal(bone, Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16())));
            Assert.Equal(flag, r.ReadByte());
            var quats = Enumerable.Range(0, 12).Select(_ => r.ReadSingle()).ToArray();
            Assert.Equal(Math.Sin((s % 7 + i) * 0.05 * 2 / 2), quats[8 + 2], 5);
            Assert.Equal(Math.Cos((s % 7 + i) * 0.05 * 2 / 2), quats[8 + 3], 5);
            if (flag == 3) Assert.All(Enumerable.Range(0, 9).Select(_ => r.ReadSingle()), t => Assert.Equal(0f, t));
        }
        Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
        // Every prop's animations: tent, car, trap and each placed-kill prop's one.
        foreach (var (mesh, anim) in Mvp.PlacedKillProps.Append((Mvp.TentMesh, Mvp.TentAnims[0])).Append((Mvp.CarMesh, Mvp.CarAnims[0])))
            Assert.True(File.Exists(run.File($"props/{mesh.Split('/')[^1]}/{anim.Split('/')[^1]}.anim")));
    }

    // 18: weapons.
    [Fact]
    public void Job18_Weapons()
    {
        var pickAxe = Named<JObject>(run.Json("weapons.json"), "Class", "PickAxe_C");
        Assert.Equal(30, D(pickAxe["Damage"]));
        Assert.Equal("Pickaxe_ThroatHack_GrabKill_C", (string)pickAxe["DefaultGrabKill"]);
        Assert.Equal(20, (int)pickAxe["Stuck"]["StuckChance"]);   // 10 * two hands
        Assert.Equal([3, 5], pickAxe["Stuck"]["StuckSurfaceTypes"].Values<int>());
        Assert.True(File.Exists(run.File((string)pickAxe["Mesh"])));
    }

    // 19: level sequences.
    [Fact]
    public void Job19_Sequences()
    {
        var intro = run.Json("sequences/CLSM_Intro_Master_JTS.json");
        Assert.Equal(7.5, D(intro["End"]));
        var shots = Named<JObject>(intro["Tracks"], "Type", "MovieSceneCinematicShotTrack")["Sections"];
        Assert.Equal([4, 7.5], shots.Select(x => D(x["Props"]["EndTime"])));   // shots of 4 and 3.5 s
        var shot = run.Json("sequences/CLSM_Intro_Shot_010.json");
        Assert.Equal("SkeletalMeshActor", (string)Named<JObject>(shot["Bindings"], "Name", "Counselor_Cine_1")["Class"]);
        Assert.True(File.Exists(run.File("sequences/CLSM_Outro_JTS.json")));
    }

    // 21: sounds: cues and their waves, classes, mixes, footstep tables.
    [Fact]
    public void Job21_Sounds()
    {
        // Mvp.Sounds[1] is a cue of shape 1: volume 0.75 + 0.1, a random node over two waves.
        var cue = run.Json("sounds/UITransitionAll.json");
        Assert.Equal((0.85, "UI", "Random"), (Math.Round(D(cue["Volume"]), 5), (string)cue["SoundClass"], (string)cue["Root"]["Type"]));
        string wave = (string)cue["Root"]["Children"][1]["Wave"];
        Assert.Equal("waves/UITransitionAll_Wave01.wav", wave);
        var wav = File.ReadAllBytes(run.File("sounds/" + wave));
        Assert.Equal(("RIFF", 8000), (Encoding.ASCII.GetString(wav, 0, 4), BitConverter.ToInt32(wav, 24)));
        Assert.Equal("SFX", (string)run.Json("sounds/sound_classes.json")["Ambience"]["Parent"]);
        Assert.Equal(1.5, D(run.Json("sounds/sound_mixes.json")["JasonStalkSoundMix"]["FadeInTime"]));   // 0.5 + 1
        var walk = run.Json("sounds/footsteps.json")["GetFootstepSound"].First(x => (string)x["Gait"] == "walk");
        Assert.Equal("Counselor_Female_Walk_Default", (string)walk["Default"]);
        Assert.True(File.Exists(run.File("sounds/waves/Counselor_Female_Walk_Default.wav")));
    }

    // 23: tuning, to the --tuning file.
    [Fact]
    public void Job23_Tuning()
    {
        var tuning = JToken.Parse(File.ReadAllText(run.TuningFile));
        // FE_JasonSeen is fear event 1: increase 5 * 2, decrease 2 + 1, cap 100 - 10, the near curve.
        var seen = tuning["fear"]["events"]["FE_JasonSeen"];
        Assert.Equal((10, 3, 90), (D(seen["increase"]), D(seen["decrease"]), D(seen["max_fear_cap"])));
        Assert.True((bool)seen["decrease_when_active"]);
        Assert.Equal("FC_Distance_Near", (string)seen["distance_curve"]);
        Assert.Equal((500, 0.5), (D(tuning["fear"]["curves"]["FC_Distance_Near"][1]["time"]), D(tuning["fear"]["curves"]["FC_Distance_Near"][1]["value"])));
    }

    // 24: navigation mesh: the map's RecastNavMesh, two tiles.
    [Fact]
    public void Job24_NavMesh()
    {
        var mesh = run.Json("navmesh.json").Single();
        Assert.Equal(("RecastNavMesh-Default", 6300, 34), ((string)mesh["Agent"], D(mesh["TileWidth"]), D(mesh["AgentRadius"])));
        // Tile 1's first vertex in Recast axes: -(-18900 + 6300), 5 * 1, 18900.
        var tile = mesh["Tiles"].Single(t => (int)t["X"] == 1);
        Assert.Equal([12600, 5, 18900], tile["Verts"].Take(3).Values<double>());
        Assert.Equal(2, tile["Polys"].Count());
    }

    // 25: baked lighting: systems, the probe set and landscape cells.
    [Fact]
    public void Job25_Enlighten()
    {
        var index = run.Json("enlighten/index.json");
        Assert.Equal(2, index["systems"].Count(x => (string)x["package"] == "CrystalLake_Small"));
        var probes = index["probe_sets"].Single();
        Assert.Equal((8, 500), ((int)probes["probes"], D(probes["size"])));
        Assert.Equal([-1000, -1000, 100], probes["origin"].Values<double>());
        // GEPO: count, then probe i at origin + 500 * (i % 2, i / 2 % 2, i / 4).
        var gepo = File.ReadAllBytes(run.File("enlighten/CrystalLake_Small.EnlightenProbeSet_0.gepo.bin"));
        Assert.Equal(("GEPO", 8, -500f), (Encoding.ASCII.GetString(gepo, 0, 4), BitConverter.ToInt32(gepo, 4), BitConverter.ToSingle(gepo, 8 + 12)));
        Assert.Equal("GESG", Encoding.ASCII.GetString(File.ReadAllBytes(run.File("enlighten/CrystalLake_Small.EnlightenSystem_0.gesg.bin")), 0, 4));
        var land = run.Json("enlighten/CrystalLake_Small_Terrain.land.json");
        Assert.Equal((-18900, 6300), (D(land["origin"]), D(land["size"])));
        Assert.NotEmpty(land["cells"]);
    }

    // 26: DDS beside each png and hdr, texture address modes; a cube's faces in DDS order.
    [Fact]
    public void Job26_Dds()
    {
        // The colour grade: 2x2 B8G8R8A8 sRGB of (r 40, g 60, b 90), one mip.
        var dds = File.ReadAllBytes(run.File(Content + "Effects/ColorGrades/CG_CrystalLake_Night.dds"));
        Assert.Equal(("DDS ", "DX10"), (Encoding.ASCII.GetString(dds, 0, 4), Encoding.ASCII.GetString(dds, 84, 4)));
        Assert.Equal([2u, 2u, 16u, 0u, 1u], Enumerable.Range(3, 5).Select(i => BitConverter.ToUInt32(dds, 4 * i)));   // height, width, size, depth, mips
        Assert.Equal(91u, BitConverter.ToUInt32(dds, 128));   // DXGI B8G8R8A8_UNORM_SRGB
        Assert.Equal(148 + 16, dds.Length);
        Assert.Equal([90, 60, 40, 255], dds[148..152]);
        // The float light function (an .hdr): 2 mips, DXGI R16G16B16A16_FLOAT; its address modes.
        var hdr = File.ReadAllBytes(run.File(Content + "Art/Textures/LightFunctionTest.dds"));
        Assert.Equal((2u, 10u), (BitConverter.ToUInt32(hdr, 28), BitConverter.ToUInt32(hdr, 128)));
        Assert.Equal(["TA_Mirror", "TA_Wrap"], run.Json("texture_address.json")[Content + "Art/Textures/LightFunctionTest"].Values<string>());

        // No cube reaches the sessions in the sample run: put an .hdr where the session would write
        // the night cubemap and convert it from the sample install.
        var dir = Directory.CreateTempSubdirectory("job26-").FullName;
        try
        {
            string hdrCube = Path.Combine(dir, Content + "Environment/Lighting/T_AmbientCube_Night.hdr");
            Directory.CreateDirectory(Path.GetDirectoryName(hdrCube));
            File.WriteAllBytes(hdrCube, []);
            var provider = new DefaultFileProvider(new DirectoryInfo(Path.Combine(run.Game, "SummerCamp")), SearchOption.AllDirectories,
                new VersionContainer(EGame.GAME_UE4_18, ETexturePlatform.DesktopMobile), StringComparer.OrdinalIgnoreCase);
            provider.Initialize();
            provider.Mount();
            Assert.Equal((1, 0), DdsExporter.WriteAll(provider, dir));
            var cube = File.ReadAllBytes(Path.ChangeExtension(hdrCube, ".dds"));
            // 2x2 faces of 8-byte texels (32 bytes a face), 2 mips, all six faces, DXGI 10, cube flag.
            Assert.Equal([2u, 2u, 32u, 0u, 2u], Enumerable.Range(3, 5).Select(i => BitConverter.ToUInt32(cube, 4 * i)));
            Assert.Equal((0xFE00u, 10u, 4u), (BitConverter.ToUInt32(cube, 112), BitConverter.ToUInt32(cube, 128), BitConverter.ToUInt32(cube, 136)));
            Assert.Equal(148 + 6 * (32 + 8), cube.Length);
            // Face-major: face f's mips (32 + 8 bytes) from 148 + 40 f; R = 0.2 + 0.1 f, B = 0.4 + 0.05 texel.
            float Half(int at) => (float)BitConverter.ToHalf(cube, at);
            for (int f = 0; f < 6; f++)
            {
                Assert.Equal(0.2 + 0.1 * f, Half(148 + 40 * f), 2);        // mip 0, texel 0
                Assert.Equal(0.2 + 0.1 * f, Half(148 + 40 * f + 32), 2);   // mip 1
            }
            Assert.Equal(0.55, Half(148 + 40 * 5 + 3 * 8 + 4), 2);          // face 5, texel 3, B
        }
        finally { Directory.Delete(dir, true); }
    }
}
