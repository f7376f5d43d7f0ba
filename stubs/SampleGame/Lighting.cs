// Part of the stand-in for the game install (stubs/SampleGame): the map levels' baked lighting (Enlighten
// systems with their GESG/GEIW/GEDG/GERD/GEVS blocks and albedo, atlases with per-primitive records and
// instance UVs, UV buffer collections, a probe set), the map's navigation mesh, and the footstep functions
// of the two animation blueprints. All of it is native data of real UE4 packages (Game.Binary).
using System.Text;
using Newtonsoft.Json.Linq;

static partial class Game
{
    const double LandCell = 6300, LandOrigin = -18900;

    static void Lighting(string root)
    {
        string dir = FilePath(Mvp.Map)[..(FilePath(Mvp.Map).LastIndexOf('/') + 1)];
        var levels = packages.Values.Where(p => p.File.StartsWith(dir, StringComparison.OrdinalIgnoreCase) && p.Ext == ".umap").ToList();
        for (int li = 0; li < levels.Count; li++)
        {
            var p = levels[li];
            p.Real = true;                             // Enlighten reads every .umap of the map's folder as a package
            var level = p.Exports.FirstOrDefault(e => e.Type == "Level");
            if (level == null) continue;
            if (p.Name.EndsWith("_Terrain")) TerrainLighting(p, level, li);
            else LevelLighting(p, level, li);
        }
        var map = P(Mvp.Map);
        if (map.Exports.FirstOrDefault(e => e.Type == "Level") is { } persistent)
        {
            ProbeSet(map, persistent);
            NavMesh(map, persistent);
        }
        // The animation graphs SoundExporter.CounselorAnimBp and JasonAnimBp.
        AnimBp("/Game/Characters/Counselors/Base/Base_Counselor_AnimBP", "Counselor", [("Female", "Walk"), ("Male", "Run")]);
        AnimBp("/Game/Characters/Killers/Jason/Base/Jason_AnimBP", "Jason", [("Male", "Walk"), ("Male", "Run")]);
    }

    static string LightGuid(int a, int b) => $"{0xE1000000 + a:X8}-{b:X8}-{0x4C696768:X8}-{a * 1000 + b:X8}";

    /// <summary>A little-endian writer of native data.</summary>
    sealed class Raw : BinaryWriter
    {
        public Raw() : base(new MemoryStream()) { }
        public int Pos => (int)BaseStream.Position;
        public byte[] Bytes() => ((MemoryStream)BaseStream).ToArray();
        public void Floats(params double[] v) { foreach (var x in v) Write((float)x); }
        public void Magic(string m) => Write(Encoding.ASCII.GetBytes(m));
        public void Pad(int align, int from) { while ((Pos - from) % align != 0) Write((byte)0); }
        public void FString(string s) { Write(s.Length + 1); Write(Encoding.ASCII.GetBytes(s + "\0")); }
    }

    /// <summary>One Enlighten cluster: its centre, its quads (0 = none) and whether it has texel references.</summary>
    record Cluster(double X, double Y, double Z, int Quads = 2, bool Refs = true);

    /// <summary>An Enlighten system's native data: the object guid flag, then GESG, GEIW (with its 32-byte prefix),
    /// GEDG, GERD, GEVS and the albedo block. uv maps a cluster centre to atlas texels within the system.</summary>
    static byte[] SystemData(List<Cluster> clusters, Func<double, double, (double U, double V)> uv)
    {
        int n = clusters.Count, quads = clusters.Sum(c => c.Quads);
        var w = new Raw();
        w.Write(0);                                    // no object guid
        w.Magic("GESG"); w.Write(37u); w.Write(n); w.Write(quads); w.Write(new byte[20]);

        // GEIW: offsets count from the block's start, 32 bytes before its magic.
        int boxOff = 80, vertOff = boxOff + 32 * n, faceOff = (vertOff + 16 + n + 15) / 16 * 16, geiw = w.Pos;
        w.Write(faceOff + 16 * quads); w.Write(n); w.Write(new byte[24]);      // the prefix: block size, clusters
        w.Magic("GEIW"); w.Write(1); w.Write(n); w.Write(quads);
        w.Write(faceOff); w.Write(boxOff); w.Write(0); w.Write(0); w.Write(vertOff); w.Write(new byte[12]);
        const double half = 300, depth = 50;
        foreach (var c in clusters)
        {
            w.Floats(c.X - half, c.Y - half, c.Z - depth); w.Write(0);
            w.Floats(c.X + half, c.Y + half, c.Z + depth); w.Write(0);
        }
        w.Write(new byte[16]);
        foreach (var c in clusters) w.Write((byte)c.Quads);
        w.Pad(16, geiw);
        // Quads: four corners of (x, y, z) bytes within the cluster's box, symmetric about its centre.
        foreach (var c in clusters)
            for (int q = 0; q < c.Quads; q++)
            {
                byte lo = (byte)(q % 2 == 0 ? 0 : 64), hi = (byte)(255 - lo);
                foreach (var (x, y) in new[] { (lo, lo), (hi, lo), (lo, hi), (hi, hi) })
                    w.Write([x, y, (byte)(q % 2 == 0 ? 100 : 155), 0]);
            }

        w.Magic("GEDG"); w.Write(12u); w.Write(n); w.Write(0x3F800000);      // inside the GEIW block

        // GERD: per cluster a u16 count, then 8-byte references (u16 texel x, y, f32 weight), bilinear around
        // the cluster's texel with weights in eighths.
        int gerd = w.Pos;
        w.Magic("GERD"); w.Write(2u); w.Write(n); w.Write(new byte[20]);
        var refs = clusters.Select(c =>
        {
            if (!c.Refs) return [];
            var (u, v) = uv(c.X, c.Y);
            int a = (int)Math.Floor(u - 0.5), b = (int)Math.Floor(v - 0.5);
            double fu = Math.Round((u - 0.5 - a) * 8) / 8, fv = Math.Round((v - 0.5 - b) * 8) / 8;
            return new[] { (a, b, (1 - fu) * (1 - fv)), (a + 1, b, fu * (1 - fv)), (a, b + 1, (1 - fu) * fv), (a + 1, b + 1, fu * fv) };
        }).ToList();
        foreach (var r in refs) w.Write((ushort)r.Length);
        w.Pad(8, gerd);
        foreach (var (a, b, weight) in refs.SelectMany(r => r)) { w.Write((ushort)a); w.Write((ushort)b); w.Write((float)weight); }

        w.Magic("GEVS"); w.Write(5u); w.Write(n); w.Write(Enumerable.Repeat((byte)0x3C, 4 * n).ToArray());
        // Albedo: a header of zeros, the cluster count and 32, then RGBA per cluster.
        w.Write(new byte[8]); w.Write(n); w.Write(32); w.Write(0x01010101); w.Write(0x01010101);
        for (int i = 0; i < n; i++) w.Write([(byte)(90 + 10 * i % 160), 120, 60, 255]);
        return w.Bytes();
    }

    /// <summary>An Enlighten system of a level: its guid, size, atlas allocation, primitives and native data.</summary>
    static void EnlightenSystem(Pkg p, Exp level, int index, string guid, (int X, int Y, int W, int H) alloc, IEnumerable<string> primitives, byte[] data) =>
        p.Add("EnlightenSystem", $"EnlightenSystem_{index}", level)
            .Set("SystemGuid", guid).Set("Width", alloc.W).Set("Height", alloc.H)
            .Set("AtlasAllocations", new[] { S(("AtlasBaseX", alloc.X), ("AtlasBaseY", alloc.Y), ("Width", alloc.W), ("Height", alloc.H)) })
            .Set("SerializedData", S(("Primitives", primitives.Select(id => S(("PrimitiveId", id))).ToList())))
            .Native = data;

    /// <summary>A level's components get Enlighten ids; every other mesh component has its own atlas record,
    /// the rest go through their mesh's UV buffers; instanced components get a UV scale-bias per instance.</summary>
    static void LevelLighting(Pkg p, Exp level, int li)
    {
        var meshes = p.Exports.Where(e => e.Type is "StaticMeshComponent" or "SplineMeshComponent" && e.Props["StaticMesh"] is JObject).ToList();
        var instanced = p.Exports.Where(e => e.Type.EndsWith("InstancedStaticMeshComponent") && e.Native is { Length: >= 8 }).ToList();
        if (meshes.Count + instanced.Count == 0) return;
        int id = 0;
        foreach (var c in meshes.Concat(instanced)) c.Set("EnlightenId", LightGuid(li, id++));
        string Id(Exp c) => (string)c.Props["EnlightenId"];

        const int atlasW = 512, atlasH = 256;
        int systems = meshes.Count >= 4 ? 2 : 1;
        var allocs = Enumerable.Range(0, systems).Select(s => (X: 16 + 256 * s, Y: 32, W: 128, H: 128)).ToList();
        for (int s = 0; s < systems; s++)
        {
            var own = meshes.Where((_, k) => k % systems == s).ToList();
            var clusters = own.SelectMany((c, k) =>
            {
                var at = c.Props["RelativeLocation"] as JObject;
                double x = (double?)at?["X"] ?? 0, y = (double?)at?["Y"] ?? 0;
                return new[] { new Cluster(x, y, 0), new Cluster(x + 700, y, 0, 1) };
            }).ToList();
            EnlightenSystem(p, level, s, LightGuid(li, 900 + s), allocs[s], own.Select(Id),
                SystemData(clusters, (x, y) => (4 + Math.Abs(x) % 10000 / 100, 4 + Math.Abs(y) % 10000 / 100)));
        }

        // Atlas records, one per primitive: a box of u16 UV pairs (its corners in its system's rectangle) for every
        // other component; the others get a record without boxes (types 0 and 2).
        var records = new Raw();
        records.Write(0);                              // no object guid
        for (int k = 0; k < meshes.Count; k++)
        {
            int type = k % 2 == 0 ? 1 : k % 4 == 1 ? 0 : 2;
            records.Write((uint)type); records.FString(meshes[k].Outer?.Name ?? meshes[k].Name);
            records.Floats(-100, -100, -100, 100, 100, 100);
            records.Write(4u); records.Write(4u); records.Write(0u); records.Write(0u);
            if (type == 1)
            {
                records.Write(0u); records.Write(1u);
                records.Write(1u); records.Write(4u); records.Write(4u);   // present: 4 vertices of 4 bytes
                var (ax, ay, aw, ah) = allocs[k % systems];
                int slot = k / systems;
                foreach (var (cu, cv) in new[] { (0, 0), (1, 0), (0, 1), (1, 1) })
                {
                    records.Write((ushort)Math.Round((ax + (slot % 4 + cu) * aw / 4.0) / atlasW * 65535));
                    records.Write((ushort)Math.Round((ay + (slot / 4 + cv) * ah / 4.0) / atlasH * 65535));
                }
                records.Write(k); records.Floats(1, 1, 0, 0, 0, 0);
            }
            if (type == 2) { records.Floats(0, 0, 0, 1, 1, 1); records.Write(0); }
        }
        p.Add("EnlightenAtlas", "EnlightenAtlas_0", level).Set("Width", atlasW).Set("Height", atlasH)
            .Set("SerializedData", S(
                ("Primitives", meshes.Select(c => S(("PrimitiveId", Id(c)))).ToList()),
                ("InstancedPrimitives", instanced.Select((c, k) => S(("PrimitiveId", Id(c)),
                    ("Instances", Enumerable.Range(0, BitConverter.ToInt32(c.Native, 4)).Select(i =>
                        S(("UVScaleBias", Quat(1 / 16f, 1 / 16f, (8 + i) / 16f, (12 + k) / 16f)))).ToList()))).ToList())))
            .Native = records.Bytes();

        // The UV buffers of the meshes placed without records: two per mesh, stored with the X scale they suit.
        var viaMesh = meshes.Where((_, k) => k % 2 == 1).Select(c => c.Props["StaticMesh"]).DistinctBy(m => (string)m["ObjectPath"]).ToList();
        var buffers = new Raw();
        buffers.Write(0);                              // no object guid
        buffers.Write(2 * viaMesh.Count);
        foreach (var mesh in viaMesh)
            foreach (var scale in new[] { 1.0, 2.0 })
            {
                buffers.Write(4); buffers.Write(4);    // 4 elements of 4 bytes: u16 u, v over the allocation (32768 = all of it)
                foreach (var (cu, cv) in new[] { (0, 0), (1, 0), (0, 1), (1, 1) })
                {
                    buffers.Write((ushort)(cu * 32768 / scale)); buffers.Write((ushort)(cv * 32768 / scale));
                }
                buffers.Write(Index(p, mesh)); buffers.Write(0u); buffers.Write((byte)1);
                buffers.Floats(scale, 1, 1); buffers.Write(0);
            }
        p.Add("EnlightenUVBufferCollection", "EnlightenUVBufferCollection_0", level).Native = buffers.Bytes();
    }

    /// <summary>The terrain: landscape clusters on a 3x3 grid per land cell, two systems; the second also has a cell
    /// with too few clusters to fit, a cluster without quads and one without texel references. A third has no
    /// atlas allocation.</summary>
    static void TerrainLighting(Pkg p, Exp level, int li)
    {
        var components = p.Exports.Where(e => e.Type == "LandscapeComponent").ToList();
        for (int i = 0; i < components.Count; i++) components[i].Set("EnlightenId", LightGuid(li, i));
        List<Cluster> Grid(int cx, int cy, int count = 9) => [.. Enumerable.Range(0, count).Select(i =>
            new Cluster(LandOrigin + LandCell * cx + LandCell / 6 * (1 + 2 * (i % 3)), LandOrigin + LandCell * cy + LandCell / 6 * (1 + 2 * (i / 3)), 40 * (i % 2)))];
        var specs = new[]
        {
            (Alloc: (X: 16, Y: 16, W: 128, H: 64), Clusters: Grid(1, 1).Concat(Grid(2, 1)).ToList(), X0: LandOrigin + LandCell, Y0: LandOrigin + LandCell),
            (Alloc: (X: 16, Y: 96, W: 128, H: 64), Clusters: Grid(1, 2).Concat(Grid(2, 2, 3)).Append(new Cluster(-9000, -4000, 0, 0)).Append(new Cluster(-9500, -4500, 0, 2, false)).ToList(),
                X0: LandOrigin + LandCell, Y0: LandOrigin + 2 * LandCell),
        };
        for (int s = 0; s < specs.Length; s++)
        {
            var (alloc, clusters, x0, y0) = specs[s];
            // Texels: 200 units each, skewed a little by y, from the system's corner.
            EnlightenSystem(p, level, s, LightGuid(li, 900 + s), alloc, components.Where((_, i) => i % specs.Length == s).Select(c => (string)c.Props["EnlightenId"]),
                SystemData(clusters, (x, y) => ((x - x0) / 200 + 0.02 * (y - y0) / 200, (y - y0) / 200)));
        }
        // A third system with a GESG block but no atlas allocation: it has no base to fit against.
        p.Add("EnlightenSystem", "EnlightenSystem_2", level).Set("SystemGuid", LightGuid(li, 902)).Set("AtlasAllocations", new JArray())
            .Native = SystemData(Grid(1, 1), (x, y) => (x / 200, y / 200));
        var records = new Raw();
        records.Write(0);
        foreach (var c in components)
        {
            records.Write(0u); records.FString(c.Name); records.Floats(0, 0, 0, 200, 200, 50);
            records.Write(2u); records.Write(2u); records.Write(0u); records.Write(0u);
        }
        p.Add("EnlightenAtlas", "EnlightenAtlas_0", level).Set("Width", 256).Set("Height", 256)
            .Set("SerializedData", S(("Primitives", components.Select(c => S(("PrimitiveId", c.Props["EnlightenId"]))).ToList()), ("InstancedPrimitives", new JArray())))
            .Native = records.Bytes();
    }

    /// <summary>A 2x2x2 probe set: GESH (count at 68, origin at 132, spacing at 148 of the native data), GEPO, GEPV.</summary>
    static void ProbeSet(Pkg p, Exp level)
    {
        const int count = 8;
        double[] origin = [-1000, -1000, 100];
        const double size = 500;
        var w = new Raw();
        w.Write(0);                                    // no object guid
        w.Write(0x50524F42);                           // probe set header
        w.Magic("GESH"); w.Write(3u); w.Write(new byte[52]);
        w.Write(count); w.Write(new byte[60]);
        w.Floats(origin); w.Write(0); w.Floats(size); w.Write(new byte[8]);
        for (int i = 0; i < count; i++) w.Floats(0.2 + 0.05 * i, 0.25, 0.3, 0.01 * i);   // L0 + one L1 term per probe
        w.Magic("GEPO"); w.Write(count);
        for (int i = 0; i < count; i++) w.Floats(origin[0] + size * (i % 2), origin[1] + size * (i / 2 % 2), origin[2] + size * (i / 4));
        w.Magic("GEPV"); w.Write(count);
        for (int i = 0; i < count; i++) w.Write((byte)(i % 3 == 0 ? 0 : 255));
        p.Add("EnlightenProbeSet", "EnlightenProbeSet_0", level).Set("Guid", LightGuid(0, 950)).Native = w.Bytes();
    }

    /// <summary>The map's RecastNavMesh actor: version 13 navigation data of two tiles, two triangles each.</summary>
    static void NavMesh(Pkg p, Exp level)
    {
        const float tile = 6300, originX = -18900, originY = -18900;
        var w = new Raw();
        w.Write(0);                                    // no object guid
        w.Write(13u);                                  // navmesh version
        int sizeAt = w.Pos;
        w.Write(0u);                                   // serialized size, from here to the end
        w.Write(2); w.Floats(-originX, 0, -originY, tile, tile); w.Write(4); w.Write(64);
        for (int t = 0; t < 2; t++)
        {
            w.Write((ulong)(t + 1) << 20); w.Write(0); w.Write(new byte[40]);   // tile ref, data size, reserved
            w.Write(0x444E4156); w.Write(7);           // DNAV, header version
            w.Write(t); w.Write(0); w.Write(0); w.Write(0);                       // x, y, layer, user id
            w.Write(2); w.Write(4); w.Write(12);       // polys, verts, max links
            w.Write(2); w.Write(1); w.Write(2);        // detail meshes, detail verts, detail tris
            w.Write(2); w.Write(0); w.Write(2);        // bv nodes, off-mesh connections, off-mesh base
            w.Floats(144, 34, 45);                     // agent height, radius, max climb
            float x0 = originX + tile * t, y0 = originY;
            w.Floats(-(x0 + tile), 0, -(y0 + tile), -x0, 20, -y0, 0.5);             // bmin, bmax (Recast axes), quant factor
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            // Verts in Recast axes (-X, Z, -Y): the tile's square, a little higher on its far side.
            foreach (var (dx, dy) in new[] { (0, 0), (1, 0), (1, 1), (0, 1) })
                w.Floats(-(x0 + tile * dx), 10 * dy + 5 * t, -(y0 + tile * dy));
            foreach (var (v, n, area) in new[] { (new ushort[] { 0, 1, 2 }, new ushort[] { 0, 2, 0 }, 0), (new ushort[] { 0, 2, 3 }, new ushort[] { 1, 0, 0 }, 1 + 4 * t) })
            {
                w.Write(0xFFFFFFFFu);                  // first link
                for (int k = 0; k < 6; k++) w.Write(k < 3 ? v[k] : (ushort)0);
                for (int k = 0; k < 6; k++) w.Write(k < 3 ? n[k] : (ushort)0);
                w.Write((ushort)1); w.Write((byte)3); w.Write((byte)(area | 0x40 * t));
            }
            for (int d = 0; d < 2; d++) { w.Write(0u); w.Write((uint)d); w.Write((byte)d); w.Write((byte)1); }   // vert base, tri base, counts
            w.Floats(-(x0 + tile / 2), 12, -(y0 + tile / 2));                    // one detail vert: the square's centre
            w.Write([0, 1, 2, 0x15, 0, 2, 3, 0x15]);
            w.Write(new byte[2 * 16]);                 // bv tree
            w.Write(new byte[2 * 2]);                  // per poly
            w.Write(6); w.Write(Encoding.ASCII.GetBytes("cache" + t));              // compressed layer
        }
        var data = w.Bytes();
        BitConverter.TryWriteBytes(data.AsSpan(sizeAt), data.Length - sizeAt);
        var nav = p.Add("RecastNavMesh", "RecastNavMesh-Default", level)
            .Set("AgentRadius", 34f).Set("AgentHeight", 144f).Set("AgentMaxStepHeight", 45f).Set("TileSizeUU", tile).Set("CellSize", 19f)
            .Set("bDrawPolyEdges", false);
        nav.Native = data;
        if (level.Json["Actors"] is JArray actors) actors.Add(nav.Ref);
    }

    /// <summary>An animation blueprint's footstep functions: bytecode that stores each sound path in a temp
    /// (0F slot 00 slot 67 1F "path") and switches over the surface (69 count end 00 slot, cases 24 k next 00 slot,
    /// default 00 slot). GetFootstepInWater stores paths but has no switch.</summary>
    static void AnimBp(string path, string who, (string Gender, string Gait)[] footsteps)
    {
        var p = P(path);
        var cls = p.Blueprint("AnimBlueprintGeneratedClass").Class;
        p.Real = true;
        // Each sound the functions name is a wave of its own (Sounds.cs's Wave).
        string Sound(string name) => Wave($"/Game/Sounds/Footsteps/{who}/{name}.{name}").ObjectPath;
        string[] surfaces = ["Grass", "Dirt", "Wood", "Water"];
        var functions = new (string Name, List<(string[] States, string Default)> Switches, string[] Loose)[]
        {
            ("GetFootstepSound", footsteps.Select((f, i) => (surfaces.Select((s, k) => i == 1 && k == 2 ? "" : Sound($"{who}_{f.Gender}_{f.Gait}_{s}")).ToArray(),
                Sound($"{who}_{f.Gender}_{f.Gait}_Default"))).ToList(), []),
            ("GetLandingSound", [(surfaces[..2].Select(s => Sound($"{who}_{footsteps[0].Gender}_Land_{s}")).ToArray(), null)], []),
            ("GetFootstepInWater", [], [Sound($"{who}_Wade_01"), Sound($"{who}_Wade_02")]),
        };
        foreach (var (name, switches, loose) in functions)
        {
            var w = new Raw();
            int slot = 0x40;
            var script = new Raw();
            void Temp(string text, int s) { script.Write((byte)0x0F); script.Write(s); script.Write((byte)0); script.Write(s); script.Write([0x67, 0x1F]); script.Write(Encoding.ASCII.GetBytes(text + "\0")); }
            foreach (var text in loose) Temp(text, slot += 8);
            foreach (var (states, fallback) in switches)
            {
                var slots = states.Select(s => { Temp(s, slot += 8); return slot; }).ToList();
                int fallbackSlot = fallback == null ? 0 : slot += 8;
                if (fallback != null) Temp(fallback, fallbackSlot);
                script.Write((byte)0x69); script.Write((ushort)states.Length); script.Write(script.Pos + 4 + 5 + 11 * states.Length + 5);
                script.Write((byte)0); script.Write(0x20);   // switch on the local surface index
                for (int k = 0; k < states.Length; k++)
                {
                    script.Write((byte)0x24); script.Write((byte)k); script.Write(script.Pos + 4 + 5);
                    script.Write((byte)0); script.Write(slots[k]);
                }
                if (fallback != null) { script.Write((byte)0); script.Write(fallbackSlot); }
                else script.Write((byte)0x0B);             // no default
            }
            script.Write([0x04, 0x0B, 0x53]);          // return nothing, end of script
            var bytecode = script.Bytes();
            w.Write(0);                                // no object guid
            w.Write(0); w.Write(0); w.Write(0);        // next field, super struct, children
            w.Write(bytecode.Length); w.Write(bytecode.Length);
            w.Write(bytecode);
            w.Write(0x00000402u);                      // function flags
            var f = p.Exports.FirstOrDefault(e => e.Name == name && e.Outer == cls) ?? p.Add("Function", name, cls);
            f.Native = w.Bytes();
        }
    }
}
