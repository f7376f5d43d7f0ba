using System.Text;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Versions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// ExportLevel's rules on the sample map (stubs/SampleGame Levels.cs): draw distances, hidden
/// components, attachment, volumes, the sky sphere and the post-process volumes.
/// </summary>
[Collection("sample")]
public class LevelRuleTests(SampleRun run)
{
    JToken Map => run.Json("levels/CrystalLake_Small.json");

    static JToken Placement(JToken level, string part) => level["Placements"].Single(p => ((string)p["Component"]).Contains(part));
    static JToken Actor(JToken level, string name) => level["Actors"].First(a => (string)a["Name"] == name);
    static double[] Ds(JToken t) => t.Values<double>().ToArray();

    // CullDistance is the smallest positive of InstanceEndCullDistance, LDMaxDrawDistance and
    // CachedMaxDrawDistance (0 when none is set); bHiddenInGame or bVisible false hide.
    [Theory]
    [InlineData(".Rock_1.", 0, false)]                       // nothing set
    [InlineData(".Rock_2.", 15000, false)]                   // LD 15000, cached 20000
    [InlineData(".Rock_4.", 0, true)]                        // bVisible false
    [InlineData(".BushPatch_1.", 8000, false)]               // instance end 8000, LD 12000
    [InlineData(".InstancedFoliageActor_0.", 30000, false)]  // instance end only
    public void PlacementsTakeTheNearestDrawDistanceAndTheirHiddenFlag(string component, int cull, bool hidden)
    {
        var p = Placement(Map, component);
        Assert.Equal((cull, hidden), ((int)p["CullDistance"], (bool)p["Hidden"]));
    }

    [Fact]
    public void AttachedActorsNameTheirParentAndSocketAndSitUnderIt()
    {
        // Lantern_1's root hangs at the socket LanternHook of the campfire's root (1200, -800, 40) yaw 90.
        var lantern = Actor(Map, "Lantern_1");
        Assert.Equal(("BP_Campfire_2", "LanternHook"), ((string)lantern["AttachParent"], (string)lantern["AttachSocket"]));
        Assert.Equal([1200, -770, 160], Ds(Placement(Map, ".Lantern_1.")["Transform"]["T"]));
        var rock = Actor(Map, "Rock_1");
        Assert.Equal(JTokenType.Null, rock["AttachParent"].Type);
        // RigMesh hangs off a spline camera (not a component): the chain is composed by hand, the
        // camera's offset (40, 0, 0) from its template; root (500, 0, 100) yaw 90, spline (0, 0, 50), mesh (10, 0, 0).
        var rig = Placement(run.Json("levels/CLsm_Hunter.json"), ".RigMesh")["Transform"]["T"];
        Assert.Equal([500, 50, 150], Ds(rig).Select(x => Math.Round(x, 3)));
    }

    // Blocking volumes keep hulls only when they block pawns, the camera or world dynamic; audio
    // volumes always; navigation and mini map volumes their world box as bounds.
    [Theory]
    [InlineData("BlockingVolume_1", new double[] { 2950, -500, -250 }, null)]   // BlockAll, (3000, 0, 0), 100 x 1000 x 500
    [InlineData("BlockingVolume_2", null, null)]                               // ignores all three
    [InlineData("AudioVolume_Lake", new double[] { -750, 2250, -200 }, null)]   // (0, 3000, 0), 1500 x 1500 x 400
    [InlineData("NavMeshBoundsVolume_1", null, new double[] { -2500, -2500, -500, 2500, 2500, 500 })]
    [InlineData("SCMiniMapVolume_1", null, new double[] { -1900, -2450, -1000, 2100, 2050, 1000 })]   // (100, -200, 0)
    public void VolumesKeepTheirHullsOrBounds(string name, double[] firstCorner, double[] bounds)
    {
        var actor = Actor(Map, name);
        if (firstCorner is null)
            Assert.Equal(JTokenType.Null, actor["Hulls"].Type);
        else
        {
            var hull = Ds(actor["Hulls"].Single());
            Assert.Equal(24, hull.Length);   // the box's 8 corners
            Assert.Equal(firstCorner, hull[..3]);
        }
        if (bounds is null)
            Assert.Equal(JTokenType.Null, actor["Bounds"].Type);
        else
            Assert.Equal(bounds, Ds(actor["Bounds"]));
        Assert.True((bool)actor["HullsBlockVehicle"]);
    }

    [Fact]
    public void TheSkySphereComesFromEngineContentWithItsMaterialsParameters()
    {
        var map = Map;
        var sky = map["Sky"];
        Assert.Equal(("MI_Sky_Night", 1.5, 0.8), ((string)sky["Material"], (double)sky["Cloud speed"], (double)sky["Stars brightness"]));
        Assert.Equal([0.02, 0.03, 0.08], Ds(sky["Zenith color"]).Select(x => Math.Round(x, 5)));
        var mesh = Placement(map, ".SkySphereMesh");
        Assert.Equal("Engine/Content/EngineSky/SM_SkySphere.SM_SkySphere", (string)mesh["Mesh"]);
        Assert.True(File.Exists(run.File((string)mesh["File"])));
        // The textures sampled in the parent material M_Sky are exported with it.
        Assert.True(File.Exists(run.File("SummerCamp/Content/Environment/Sky/T_Sky_Clouds.png")));
    }

    [Fact]
    public void PostProcessVolumesAverageTheirCubemapAndNameTheirLut()
    {
        // Night cubemap (base 0.2): G = 0.2 * 1.5; B = 0.2 * 2 + 0.05 * texel over the top mip's 4 texels only.
        var night = Actor(Map, "PostProcessVolume_Global")["Props"];
        Assert.Equal([0.3, 0.475], Ds(night["AmbientCubemapAverage"])[1..].Select(x => Math.Round(x, 3)));
        // The .cube: magic, face size 2, 2 mips, then both mips' six faces of 8-byte texels.
        var cube = File.ReadAllBytes(run.File((string)night["AmbientCubemapFile"]));
        Assert.Equal((2u, 2u, 12 + 6 * (4 + 1) * 8), (BitConverter.ToUInt32(cube, 4), BitConverter.ToUInt32(cube, 8), cube.Length));
        string lut = (string)night["ColorGradingLUTFile"];
        Assert.Equal("SummerCamp/Content/Effects/ColorGrades/CG_CrystalLake_Night", lut);
        Assert.True(File.Exists(run.File(lut + ".png")));
        // The rain volume (a sublevel's): its own cubemap (base 0.05, R = 0.05 + 0.1 * face), no LUT.
        var rain = (JObject)Actor(Map, "PostProcessVolume_Rain")["Props"];
        Assert.Equal(0.3, (double)rain["AmbientCubemapAverage"][0], 3);
        Assert.False(rain.ContainsKey("ColorGradingLUTFile"));
    }
}

/// <summary>
/// Enlighten on the sample's map folder (stubs/SampleGame Lighting.cs): systems and atlases,
/// per-primitive records and mesh UV buffers, instance scale-biases and the terrain fit.
/// </summary>
[Collection("sample")]
public class EnlightenRuleTests(SampleRun run)
{
    /// <summary>Lighting.cs LightGuid(a, b) as the index writes it: its four u32s' bytes in hex.</summary>
    static string Guid(int a, int b) => string.Concat(new[] { 0xE1000000u + (uint)a, (uint)b, 0x4C696768u, (uint)(a * 1000 + b) }
        .Select(u => Convert.ToHexString(BitConverter.GetBytes(u)))).ToLowerInvariant();

    /// <summary>A prims/inst file: a u32 count, then per entry a u16-long name, a u32 count and that many items of size bytes.</summary>
    static Dictionary<string, byte[]> Entries(string path, int size)
    {
        using var r = new BinaryReader(File.OpenRead(path));
        var entries = new Dictionary<string, byte[]>();
        for (uint n = r.ReadUInt32(); n > 0; n--)
        {
            string name = Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
            entries[name] = r.ReadBytes((int)r.ReadUInt32() * size);
        }
        Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
        return entries;
    }

    static int[] U16(byte[] b) => Enumerable.Range(0, b.Length / 2).Select(i => (int)BitConverter.ToUInt16(b, 2 * i)).ToArray();

    [Fact]
    public void SystemsAndAtlasesAreIndexedWithTheirGuidsAllocationsAndPrimitives()
    {
        var index = run.Json("enlighten/index.json");
        // The map's 9 mesh components alternate between two systems; system 1 holds the odd ones.
        var system = index["systems"].Single(s => (string)s["package"] == "CrystalLake_Small" && (string)s["name"] == "EnlightenSystem_1");
        Assert.Equal(Guid(0, 901), (string)system["guid"]);
        Assert.Equal([272, 32, 128, 128], ((JObject)system["atlas"][0]).PropertyValues().Values<int>());   // base X, Y, width, height
        Assert.Equal([Guid(0, 1), Guid(0, 3), Guid(0, 5), Guid(0, 7)], system["primitives"].Values<string>());
        var atlas = index["atlases"]["CrystalLake_Small"];
        Assert.Equal((512, 256, 9), ((int)atlas["width"], (int)atlas["height"], atlas["primitives"].Count()));
        Assert.Equal(Guid(0, 10), (string)atlas["instanced"][1]["primitive"]);   // the bush patch, after the 9 meshes and the pines
    }

    [Fact]
    public void PrimitivesTakeTheirOwnRecordElseTheirMeshBufferNearestTheirScale()
    {
        var prims = Entries(run.File("enlighten/CrystalLake_Small.prims.bin"), 4);
        Assert.Equal(9, prims.Count);
        int U(double x) => (int)Math.Round(x / 512 * 65535);
        int V(double y) => (int)Math.Round(y / 256 * 65535);
        // Even components carry a box in their record: slot k / 2 of system k % 2 (base 16, 32), a quarter of 128 wide.
        Assert.Equal([U(16), V(32), U(48), V(32), U(16), V(64), U(48), V(64)], U16(prims["PersistentLevel.Rock_1.StaticMeshComponent0"]));
        // The sky sphere's record (k = 8, slot 4: second row) is read past two type-2 records.
        Assert.Equal([U(16), V(64), U(48), V(64)], U16(prims["PersistentLevel.BP_Sky_Sphere_1.SkySphereMesh"])[..4]);
        // Odd ones: the rock's buffer moved into system 1's rectangle (272, 32, 128 x 128). Rock_2
        // (scale 1.25) takes the buffer stored for scale 1, Rock_4 (1.75) the half-size one for 2.
        Assert.Equal([U(272), V(32), U(400), V(32), U(272), V(160), U(400), V(160)], U16(prims["PersistentLevel.Rock_2.StaticMeshComponent0"]));
        Assert.Equal([U(272), V(32), U(336), V(32), U(272), V(96), U(336), V(96)], U16(prims["PersistentLevel.Rock_4.StaticMeshComponent0"]));
    }

    [Fact]
    public void InstancedComponentsGetTheirAtlasScaleBiasPerInstance()
    {
        var inst = Entries(run.File("enlighten/CrystalLake_Small.inst.bin"), 16);
        // Instanced component k's instance i: (1/16, 1/16, (8 + i) / 16, (12 + k) / 16).
        var bush = inst["PersistentLevel.BushPatch_1.InstancedStaticMesh"];
        Assert.Equal([1 / 16f, 1 / 16f, 9 / 16f, 13 / 16f], Enumerable.Range(4, 4).Select(i => BitConverter.ToSingle(bush, 4 * i)));
        Assert.Equal(3 * 16, inst["PersistentLevel.InstancedFoliageActor_0.FoliageInstancedStaticMeshComponent_0"].Length);
    }

    [Fact]
    public void TerrainCellsFitAtlasUvFromPositionWithTheirResidual()
    {
        var cells = run.Json("enlighten/CrystalLake_Small_Terrain.land.json")["cells"];
        // The third terrain system has a GESG block but no atlas allocation: indexed, not fitted.
        Assert.Empty(run.Json("enlighten/index.json")["systems"].Single(s => (string)s["name"] == "EnlightenSystem_2" && (bool)s["gesg"])["atlas"]);
        // Cell (2, 2) has 3 clusters: too few to fit. Cell (1, 2) also holds a cluster without quads
        // and one without texel references, both left out.
        Assert.Equal(["1,1", "2,1", "1,2"], cells.Select(c => string.Join(",", c["cell"].Values<int>())));
        foreach (var cell in cells)
        {
            var m = cell["m"].Select(r => r.Values<double>().ToArray()).ToArray();
            // System 0 starts at y0 = -12600 (atlas base 16, 16), system 1 at -6300 (base 16, 96);
            // both at x0 = -12600: texels of 200 units in a 256 x 256 atlas.
            bool second = (string)cell["system"] == "EnlightenSystem_1";
            double y0 = second ? -6300 : -12600;
            Assert.Equal(1 / 200.0 / 256, m[0][0], 12);
            Assert.Equal(1 / 200.0 / 256, m[1][1], 12);
            Assert.Equal(0, m[1][0], 12);
            Assert.Equal((-y0 / 200 + (second ? 96 : 16)) / 256, m[1][2], 9);   // v is exact, texel centres included
            // u skews 0.02 per texel of y, but its texel fractions round to eighths: errors of
            // +0.02, +0.06, -0.025 by row (2100 apart, the first 1050 past y0). The plane tilts by
            // -0.045 / 4200 and leaves residuals 1/48, 1/24, 1/48: with v's zeros, a 0.95 quantile of 1/24.
            double e0 = 0.055 / 3 - 0.0225 * ((-y0 - 1050) / 2100 - 1);   // the errors' line at y = 0
            Assert.Equal((63 + 0.02 * -y0 / 200 + e0 + 16) / 256, m[0][2], 9);
            Assert.Equal((0.02 / 200 - 0.045 / 4200) / 256, m[0][1], 12);
            Assert.Equal(1 / 24.0, (double)cell["residual_p95_px"], 9);
        }
    }
}

/// <summary>
/// Tuning on the sample's executable and packages (stubs/SampleGame Tuning.cs): constants read at
/// their addresses, fallbacks where the code isn't there, blueprint values over them, DefaultGame.ini.
/// </summary>
[Collection("sample")]
public class TuningRuleTests(SampleRun run)
{
    const string C = "counselor.Base_Counselor.";

    [Theory]
    [InlineData(C + "minigame.min_hold_time", "0.25")]                // float in the first section
    [InlineData(C + "stamina_hiding_modifier", "1.25")]               // after a 7-byte instruction
    [InlineData(C + "minigame.max_pip_width", "32.0")]                // in the third section
    [InlineData(C + "minigame.max_pip_count", "12")]                  // an int
    [InlineData(C + "force_stumble_on_stamina_depletion", "false")]   // a flag (fallback true)
    [InlineData(C + "dodging_speed_mod", "1.75")]                     // the blueprint leaves it: the exe's
    [InlineData(C + "max_combat_speed", "104.0")]                     // no code there: fallback
    [InlineData(C + "health.max_health", "100.0")]                    // other bytes there: fallback
    [InlineData("match.post_match_wait_time", "20")]                  // an int fallback
    [InlineData(C + "stumbling_speed_mod", "0.8")]                    // the blueprint's over the fallback 0.75
    [InlineData(C + "minigame.min_pip_count", "6")]                   // the widget's over the exe's 4
    [InlineData(C + "minigame.min_pip_width", "12.0")]                // the widget's over the fallback 15
    [InlineData("match.round_time", "600")]                           // OfflineBots' RoundTime over Hunt's 1200
    [InlineData("match.police_response_time", "180")]
    public void ConstantsComeFromTheExeItsFallbacksTheBlueprintsOrTheIni(string path, string value) =>
        Assert.Equal(value, JToken.Parse(File.ReadAllText(run.TuningFile)).SelectToken(path).ToString(Formatting.None));
}

/// <summary>
/// NavMeshExporter.Write over a copy of the sample map whose RecastNavMesh data is broken one way:
/// the broken mesh is logged and left out, and the next level's mesh is still written.
/// </summary>
[Collection("sample")]
public class NavMeshRuleTests(SampleRun run)
{
    [Theory]
    [InlineData("magic", "tile 0: bad magic")]
    [InlineData("offmesh", "tile 0: off-mesh connections are not handled")]
    [InlineData("leftover", "4 bytes left over")]
    [InlineData("version", "navmesh version 12 (expected 13)")]
    public void ABrokenMeshIsLoggedAndLeftOut(string patch, string error)
    {
        var dir = Directory.CreateTempSubdirectory("navmesh-").FullName;
        var log = new StringWriter();
        var old = Console.Out;
        try
        {
            const string maps = "SummerCamp/Content/Maps/CrystalLake_Small/";
            Directory.CreateDirectory(Path.Combine(dir, maps));
            foreach (var ext in new[] { ".umap", ".uexp" })
                foreach (var name in new[] { "CrystalLake_Small", "Broken" })
                    File.Copy(Path.Combine(run.Game, maps + "CrystalLake_Small" + ext), Path.Combine(dir, maps + name + ext));
            // The mesh data (Lighting.cs NavMesh): version 92 bytes before tile 0's DNAV, its
            // off-mesh count 52 after; the last tile ends with its 6-byte cache layer "cache1".
            string uexp = Path.Combine(dir, maps + "Broken.uexp");
            var bytes = File.ReadAllBytes(uexp);
            int dnav = bytes.AsSpan().IndexOf("VAND"u8);
            var (at, value) = patch switch
            {
                "magic" => (dnav, 0),
                "offmesh" => (dnav + 52, 1),
                "leftover" => (bytes.AsSpan().IndexOf("cache1"u8) - 4, 2),
                _ => (dnav - 92, 12),
            };
            BitConverter.TryWriteBytes(bytes.AsSpan(at), value);
            File.WriteAllBytes(uexp, bytes);

            var provider = new DefaultFileProvider(new DirectoryInfo(Path.Combine(dir, "SummerCamp")), SearchOption.AllDirectories,
                new VersionContainer(EGame.GAME_UE4_18, ETexturePlatform.DesktopMobile), StringComparer.OrdinalIgnoreCase);
            provider.Initialize();
            provider.Mount();
            Console.SetOut(log);
            NavMeshExporter.Write(provider, ["Broken", "CrystalLake_Small"], level => maps + level, dir);
            Console.SetOut(old);
            Assert.Contains("navmesh Broken: RecastNavMesh-Default: " + error, log.ToString());
            var mesh = JArray.Parse(File.ReadAllText(Path.Combine(dir, "navmesh.json"))).Single();
            Assert.Equal(2, mesh["Tiles"].Count());
        }
        finally
        {
            Console.SetOut(old);
            Directory.Delete(dir, true);
        }
    }
}
