/*
 * Reads every .umap package of one map folder and writes its baked lighting data into an
 * "enlighten" folder, with index.json as the catalogue. Package parses just enough of each
 * package's header, name, import and export tables and tagged properties to reach the exports it
 * needs; the raw bytes after an export's tags are then split into blocks by searching for
 * four-letter tags. Write runs three stages in a fixed order. First it writes the per-system block
 * files and index.json. Then it resolves each level's placements into prims.bin and inst.bin.
 * Last, Land fits terrain cells from those block files. Each later stage reads what an earlier one
 * wrote.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Extracts the baked Enlighten lighting data of the map's levels into the output's enlighten folder.
/// </summary>
internal static class Enlighten
{
    /// <summary>
    /// Folder of the map's levels, relative to the game directory passed to Write; every *.umap
    /// directly inside it is read.
    /// </summary>
    private const string Map = "SummerCamp/Content/Maps/CrystalLake_Small";
    /// <summary>
    /// Package name of the level whose systems Land fits; it is also the key of that level's atlas
    /// in index.json.
    /// </summary>
    private const string Terrain = "CrystalLake_Small_Terrain";

    /// <summary>
    /// Side of one landscape cell in world units: 100 × 0.5 × 126 = 6300.
    /// </summary>
    private const double Cell = 100 * 0.5 * 126;
    /// <summary>
    /// World coordinate where cell 0 begins, three cells below zero, so a coordinate of 0 falls in
    /// cell (0 + 18900) / 6300 = 3.
    /// </summary>
    private const double Origin = -18900;

    /// <summary>
    /// The ASCII tags that Block, Find and FindGeiw search for in an export's native bytes to
    /// locate where each block starts and ends.
    /// </summary>
    static readonly byte[] GESG = "GESG"u8.ToArray(), GERD = "GERD"u8.ToArray(),
        GEDG = "GEDG"u8.ToArray(), GEVS = "GEVS"u8.ToArray(), GEIW = "GEIW"u8.ToArray(),
        GESH = "GESH"u8.ToArray(), GEPO = "GEPO"u8.ToArray(), GEPV = "GEPV"u8.ToArray();

    static int I32(byte[] b, int o) => BitConverter.ToInt32(b, o);
    static uint U32(byte[] b, int o) => BitConverter.ToUInt32(b, o);

    /// <summary>
    /// Reads a length-prefixed string and returns the offset after it. A positive length counts
    /// Latin-1 bytes including a terminator, which is dropped. A negative length counts UTF-16
    /// characters including the terminator, e.g. −3 spans 6 bytes, of which 4 are text.
    /// </summary>
    static (string Value, int Next) FString(byte[] b, int o)
    {
        var n = I32(b, o);
        o += 4;
        if (n == 0) return ("", o);
        if (n > 0) return (System.Text.Encoding.Latin1.GetString(b, o, n - 1), o + n);
        return (System.Text.Encoding.Unicode.GetString(b, o, -2 * n - 2), o - 2 * n);
    }

    /// <summary>
    /// Returns the raw bytes of the first property with that name, or null when there is none,
    /// because FirstOrDefault yields a default tuple whose Value is null.
    /// </summary>
    static byte[] Prop(List<(string Name, byte[] Value)> t, string name) =>
        t.FirstOrDefault(x => x.Name == name).Value;
    /// <summary>
    /// Renders raw bytes as lowercase hex, so two primitive or system ids match as strings only
    /// when their bytes are identical.
    /// </summary>
    static string Guid(byte[] v) => Convert.ToHexString(v).ToLowerInvariant();

    // ── Just enough of the UAsset format to find our properties ──────────

    sealed class Package
    {
        /// <summary>
        /// The whole .umap file; export data lives in the sibling .uexp file instead and is read
        /// through Data.
        /// </summary>
        public readonly byte[] Ua;
        public readonly List<string> Names = new();
        public readonly List<string> Imports = new();
        public readonly List<Export> Exports = new();
        private readonly string path;
        /// <summary>
        /// Header size read from the summary. Data subtracts it from an export's offset to turn
        /// that offset into a position in the .uexp file.
        /// </summary>
        private readonly int headerSize;

        /// <summary>
        /// Walks the package summary field by field in order, skipping what it doesn't need. It
        /// then fills Names, Imports and Exports, in that order, because import and export names
        /// are resolved through Names.
        /// </summary>
        public Package(string umap)
        {
            path = umap;
            Ua = File.ReadAllBytes(umap);
            int o = 4;
            var legacy = I32(Ua, o);
            o += 4;
            // A legacy value other than −4 is followed by one more 4-byte field, which is skipped.
            if (legacy != -4) o += 4;
            o += 8;
            var custom = I32(Ua, o);
            // Skips the custom-version list at 20 bytes per entry.
            o += 4 + custom * 20;
            headerSize = I32(Ua, o);
            o += 4;
            // Skips a string field in the summary, whose length decides where the later fields
            // begin.
            o = FString(Ua, o).Next;
            o += 4;                           // package flags
            int names = I32(Ua, o), nameOff = I32(Ua, o + 4);
            o += 8;
            o += 8;
            int exports = I32(Ua, o), exportOff = I32(Ua, o + 4), imports = I32(Ua, o + 8), importOff = I32(Ua, o + 12);
            int n = nameOff;
            for (int i = 0; i < names; i++)
            {
                var (s, next) = FString(Ua, n);
                // Each name-table entry is its string followed by 4 bytes, which are skipped.
                n = next + 4;     // and two hashes
                Names.Add(s);
            }
            n = importOff;
            for (int i = 0; i < imports; i++)
            {
                // Import entries are 28 bytes long; the object name is stored at +20 as a name
                // reference.
                Imports.Add(Name(BitConverter.ToInt64(Ua, n + 20)));
                n += 28;
            }
            n = exportOff;
            for (int i = 0; i < exports; i++)
            {
                var cls = I32(Ua, n);
                var outer = I32(Ua, n + 12);
                var nameV = BitConverter.ToInt64(Ua, n + 16);
                var size = BitConverter.ToInt64(Ua, n + 28);
                var off = BitConverter.ToInt64(Ua, n + 36);
                Exports.Add(new(Ref(cls), outer, Name(nameV), size, off));
                // Export entries are 104 bytes long. From each one the code reads the class index
                // (+0), outer index (+12), name (+16), serial size (+28) and serial offset (+36).
                n += 104;
            }
        }

        /// <summary>
        /// A name reference holds a name-table index in its low 32 bits and a number in its high 32
        /// bits. Number 0 gives the bare name; number n gives name_(n−1), so index "Mesh" with
        /// number 3 becomes "Mesh_2". An out-of-range index gives "?index".
        /// </summary>
        public string Name(long v)
        {
            var i = (int)(v & 0xFFFFFFFF);
            var num = (int)(v >> 32);
            var s = i < Names.Count ? Names[i] : $"?{i}";
            return num == 0 ? s : $"{s}_{num - 1}";
        }

        /// <summary>
        /// Object references are 0 for none, i &gt; 0 for export i − 1 (rendered as "export:i−1"),
        /// and i &lt; 0 for import −i − 1, so −1 is the first import's name.
        /// </summary>
        public string Ref(int i) => i >= 0 ? i == 0 ? "None" : $"export:{i - 1}" : Imports[-i - 1];

        /// <summary>
        /// Opens the .uexp next to the .umap on every call and returns exactly Size bytes of the
        /// export. ReadExactly throws if the file ends first.
        /// </summary>
        public byte[] Data(Export e)
        {
            using var f = File.OpenRead(Path.ChangeExtension(path, ".uexp"));
            f.Seek(e.Off - headerSize, SeekOrigin.Begin);
            var d = new byte[e.Size];
            f.ReadExactly(d);
            return d;
        }

        /// <summary>
        /// Reads tagged properties from o until a tag named "None" and returns each property's
        /// value bytes plus the offset just past "None". Callers use that offset as the start of
        /// the export's native, untagged data.
        /// </summary>
        public (List<(string Name, byte[] Value)> Props, int End) Tags(byte[] d, int o = 0)
        {
            var props = new List<(string, byte[])>();
            while (true)
            {
                var name = Name(BitConverter.ToInt64(d, o));
                o += 8;
                if (name == "None") return (props, o);
                var type = Name(BitConverter.ToInt64(d, o));
                o += 8;
                var size = I32(d, o);
                // Skips the size and the 4 bytes that follow it.
                o += 8;
                switch (type)
                {
                    // Some property types carry extra header bytes before the value; the counts
                    // skipped here depend only on the type name.
                    case "StructProperty": o += 24; break;
                    case "BoolProperty": o += 1; break;
                    case "ByteProperty" or "EnumProperty" or "ArrayProperty" or "SetProperty": o += 8; break;
                    case "MapProperty": o += 16; break;
                }
                // A flag byte; when it is nonzero, 16 more bytes follow before the value.
                o += d[o] != 0 ? 17 : 1;
                props.Add((name, d[o..(o + size)]));
                o += size;
            }
        }

        /// <summary>
        /// Reads an array of structs whose count is the first int and whose elements start at byte
        /// 53. Each element is one tag list, which is parsed until its "None" and followed directly
        /// by the next element. Null input gives an empty list.
        /// </summary>
        public List<List<(string Name, byte[] Value)>> StructArray(byte[] v)
        {
            var items = new List<List<(string, byte[])>>();
            if (v == null) return items;
            var count = I32(v, 0);
            int o = 53;
            for (int i = 0; i < count; i++)
            {
                var (row, end) = Tags(v, o);
                o = end;
                items.Add(row);
            }
            return items;
        }

        public sealed record Export(string Cls, int Outer, string Name, long Size, long Off);
    }

    // ── The atlas's native records ────────────────────────────────────────

    sealed class Reader(byte[] b, int o)
    {
        /// <summary>
        /// Cursor into the atlas's native bytes. Each read advances O, so Record depends on reads
        /// being made in the serialized order.
        /// </summary>
        public int O = o;
        public uint U32() { var v = BitConverter.ToUInt32(b, O); O += 4; return v; }
        public int I32() { var v = BitConverter.ToInt32(b, O); O += 4; return v; }
        public void SkipSixValues() => O += 24;
        public byte[] Bytes(int n) { var v = b[O..(O + n)]; O += n; return v; }
        /// <summary>
        /// Skips a string by its prefix: a negative length is UTF-16 characters (−2n bytes), a
        /// positive one is bytes.
        /// </summary>
        public void SkipFString() { var n = I32(); O += n < 0 ? -2 * n : n; }
    }

    /// <summary>
    /// Reads one atlas record and keeps only the byte boxes of type-1 records. Which fields exist
    /// depends on version; Resolve always passes 30, so the two optional fields are read, each
    /// type-1 entry skips six values, and type 2 skips 4 more bytes.
    /// </summary>
    static List<byte[]> Record(Reader r, int version)
    {
        var type = r.U32();
        // Types above 2 stop parsing, because the cursor would no longer be on a record boundary.
        if (type > 2) throw new InvalidDataException($"record type {type} at {r.O - 4}");
        r.SkipFString();
        r.SkipSixValues();
        r.U32(); r.U32();
        if (version > 23) r.U32();
        if (version > 29) r.U32();
        var kept = new List<byte[]>();
        if (type == 1)
        {
            r.U32();
            var count = r.U32();
            for (uint i = 0; i < count; i++)
            {
                byte[] box = null;
                // When the flag is nonzero, the box length is the product of the next two values,
                // read left to right; otherwise the entry's box stays null.
                if (r.U32() != 0) box = r.Bytes((int)r.U32() * (int)r.U32());
                r.I32();
                if (version > 26) r.SkipSixValues();
                kept.Add(box);
            }
        }
        else if (type == 2)
        {
            r.SkipSixValues();
            // For versions 21 to 24, type-2 records are refused outright rather than guessed at.
            if (version > 20 && version < 25) throw new InvalidDataException("version with an extra array");
            if (version > 20 && version < 31) r.O += 4;
        }
        return kept;
    }

    // ── Which primitive each component is, and the atlas's records ────────

    static (Dictionary<string, string> EnlightenIdByPath,
        List<string> ResourceIds, List<List<byte[]>> Records)?
        Resolve(Package p)
    {
        // Builds an export's path by following Outer links, which are 1-based, until an outer of 0
        // gives −1. It then drops the outermost name, so [Level, Actor, Comp] becomes
        // "Actor.Comp".
        string PathOf(int t)
        {
            var parts = new List<string>();
            while (t >= 0)
            {
                var e = p.Exports[t];
                parts.Add(e.Name);
                t = e.Outer - 1;
            }
            parts.Reverse();
            return parts.Count > 1 ? string.Join(".", parts.Skip(1)) : parts[0];
        }

        // Every component's EnlightenId, by the component's path.
        var guidByPath = new Dictionary<string, string>();
        for (int i = 0; i < p.Exports.Count; i++)
        {
            // Only exports whose class name contains "Component" are considered; one whose data or
            // tags fail to parse is left out.
            if (!p.Exports[i].Cls.Contains("Component")) continue;
            try
            {
                var (props, _) = p.Tags(p.Data(p.Exports[i]));
                var a = Prop(props, "EnlightenId");
                // Keys the map by component path; a later component with the same path replaces an
                // earlier one.
                if (a != null) guidByPath[PathOf(i)] = Guid(a);
            }
            catch (Exception) { }
        }

        var atlas = p.Exports.FirstOrDefault(e => e.Cls == "EnlightenAtlas");
        if (atlas == null) return null;
        var d = p.Data(atlas);
        var (atlasProps, body) = p.Tags(d);
        var serialized = Prop(atlasProps, "SerializedData");
        if (serialized == null) return null;
        var (ad, _) = p.Tags(serialized);
        // Primitive ids in atlas order. records[i] below belongs to ids[i].
        var ids = p.StructArray(Prop(ad, "Primitives")).Select(x => Guid(Prop(x, "PrimitiveId"))).ToList();
        var verbatim = d[body..];
        var records = new List<List<byte[]>>();
        if (verbatim.Length > 8)
        {
            // Native records start 4 bytes into the untagged data, and one record is read per
            // primitive id. Data of 8 bytes or less gives no records, and Primitives then writes
            // nothing.
            var reader = new Reader(verbatim, 4);
            for (int i = 0; i < ids.Count; i++) records.Add(Record(reader, 30));
        }
        return (guidByPath, ids, records);
    }

    // ── The level's UV buffers, by mesh ───────────────────────────────────

    static Dictionary<string, List<(float[] Position, byte[] Buffer)>> Collection(Package p)
    {
        // Maps an import's name to every UV buffer whose owner is that import, each paired with
        // three floats read after it. A missing collection or short data gives an empty map.
        var buffersByMesh = new Dictionary<string, List<(float[], byte[])>>();
        var coll = p.Exports.FirstOrDefault(x => x.Cls == "EnlightenUVBufferCollection");
        if (coll == null) return buffersByMesh;
        var data = p.Data(coll);
        var (_, body) = p.Tags(data);
        var verbatim = data[body..];
        if (verbatim.Length <= 8) return buffersByMesh;
        int o = 8;
        // The entry count is at byte 4, and entries start at byte 8.
        var count = U32(verbatim, 4);
        for (int i = 0; i < count; i++)
        {
            var elements = I32(verbatim, o);
            var stride = I32(verbatim, o + 4);
            var buffer = verbatim[(o + 8)..(o + 8 + elements * stride)];
            o += 8 + elements * stride;
            var owner = I32(verbatim, o);
            var ownerMust = U32(verbatim, o + 4);
            // Three floats at +9, +13 and +17 after the owner; each entry's trailer is 25 bytes in
            // all.
            var position = new[] { BitConverter.ToSingle(verbatim, o + 9), BitConverter.ToSingle(verbatim, o + 13), BitConverter.ToSingle(verbatim, o + 17) };
            o += 25;
            // Only entries owned by an import within range, with a zero second field, are kept.
            if (ownerMust == 0 && owner < 0 && -owner <= p.Imports.Count)
            {
                var mesh = p.Ref(owner);
                if (!buffersByMesh.TryGetValue(mesh, out var list)) buffersByMesh[mesh] = list = new();
                list.Add((position, buffer));
            }
        }
        return buffersByMesh;
    }

    // ── The terrain's 'geiw' and 'gerd' blocks ────────────────────────────

    // Per cluster: the mean of its quads' corners, dequantized within the cluster's box.
    static List<double[]> GeiwClusters(byte[] g)
    {
        // Header fields at 40, 48, 52 and 64 give the cluster count and the offsets of the face,
        // box and per-cluster count tables. Each cluster's box is 32 bytes, with its minimum at 0
        // and its maximum at 16.
        var clusterCount = I32(g, 40); var faceOff = I32(g, 48); var boxOff = I32(g, 52); var vertOff = I32(g, 64);
        var quadIndex = 0;
        var result = new List<double[]>();
        for (int ci = 0; ci < clusterCount; ci++)
        {
            double[] mn = [.. Enumerable.Range(0, 3).Select(a => (double)BitConverter.ToSingle(g, boxOff + 32 * ci + 4 * a))],
                mx = [.. Enumerable.Range(0, 3).Select(a => (double)BitConverter.ToSingle(g, boxOff + 32 * ci + 16 + 4 * a))];
            // Number of quads in this cluster. quadIndex keeps running across clusters, so cluster
            // ci's quads follow those of every earlier cluster.
            var n = g[vertOff + 16 + ci];
            var sum = new double[3];
            var cornerCount = 0;
            for (int k = 0; k < n; k++)
            {
                var qb = faceOff + 16 * quadIndex; quadIndex++;
                for (int t = 0; t < 4; t++)
                {
                    for (int a = 0; a < 3; a++)
                        sum[a] += mn[a] + (mx[a] - mn[a]) * g[qb + 4 * t + a] / 255.0;
                    cornerCount++;
                }
            }
            // A cluster with no quads gets null, which keeps the list aligned with cluster
            // indices; Land skips such clusters.
            result.Add(cornerCount > 0
                ? sum.Select(x => x / cornerCount).ToArray()
                : null);
        }
        return result;
    }

    // 'gerd': per cluster, its 8-byte references — two u16 texel coordinates and an f32 weight.
    static List<List<(int A, int B, double W)>> GerdClusters(byte[] b)
    {
        var clusterCount = (int)U32(b, 8);
        // Reference entries start after the u16 count table, rounded up to 8. With 5 clusters, 32
        // + 10 = 42 rounds up to 48.
        var refOff = (32 + 2 * clusterCount + 7) & ~7;
        var result = new List<List<(int, int, double)>>();
        for (int ci = 0; ci < clusterCount; ci++)
        {
            var n = BitConverter.ToUInt16(b, 32 + 2 * ci);
            var refs = new List<(int, int, double)>();
            for (int k = 0; k < n; k++)
            {
                refs.Add((BitConverter.ToUInt16(b, refOff), BitConverter.ToUInt16(b, refOff + 2), BitConverter.ToSingle(b, refOff + 4)));
                refOff += 8;
            }
            result.Add(refs);
        }
        return result;
    }

    /// <summary>Least squares <c>u = Au·x + Bu·y + Cu</c> per axis, 0.95-quantile of the residuals.</summary>
    static (double[][] M, double ResidualP95) Fit(List<double[]> xy, List<double[]> uv)
    {
        // Normal equations.
        var mat = new double[3, 3];
        // Accumulates XᵀX (3×3) and Xᵀ[u v] (3×2), where each row of X is [x, y, 1]; both outputs
        // share one solve.
        var v = new[,] { { 0d, 0d }, { 0d, 0d }, { 0d, 0d } };
        for (int i = 0; i < xy.Count; i++)
        {
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) mat[r, c] += xy[i][r] * xy[i][c];
                for (int o = 0; o < 2; o++) v[r, o] += xy[i][r] * uv[i][o];
            }
        }
        // Solve by elimination.
        var aug = new double[3, 5];
        for (int r = 0; r < 3; r++)
        {
            for (int c = 0; c < 3; c++) aug[r, c] = mat[r, c];
            aug[r, 3] = v[r, 0]; aug[r, 4] = v[r, 1];
        }
        for (int col = 0; col < 3; col++)
        {
            // Partial pivoting: the row with the largest magnitude in this column is swapped up.
            // Eliminating every other row, above and below, leaves the 3×3 part diagonal.
            int p = Enumerable.Range(col, 3 - col).MaxBy(r => Math.Abs(aug[r, col]));
            for (int k = 0; k < 5; k++) (aug[col, k], aug[p, k]) = (aug[p, k], aug[col, k]);
            for (int r = 0; r < 3; r++)
            {
                // A zero pivot means the column has no information; its elimination is skipped,
                // and the later division then yields an infinite or NaN coefficient.
                if (r == col || aug[col, col] == 0) continue;
                var f = aug[r, col] / aug[col, col];
                for (int k = 0; k < 5; k++) aug[r, k] -= f * aug[col, k];
            }
        }
        var M = new double[2][];
        // After elimination the matrix is diagonal, so each coefficient is its right-hand side
        // divided by its pivot. M[o] is [A, B, C] for output o.
        for (int o = 0; o < 2; o++) M[o] = [aug[0, 3 + o] / aug[0, 0], aug[1, 3 + o] / aug[1, 1], aug[2, 3 + o] / aug[2, 2]];
        var residuals = new List<double>();
        for (int i = 0; i < xy.Count; i++)
            for (int o = 0; o < 2; o++)
                residuals.Add(Math.Abs(M[o][0] * xy[i][0] + M[o][1] * xy[i][1] + M[o][2] - uv[i][o]));
        residuals.Sort();
        // Linear-interpolated 95th percentile. With 12 residuals, rank = 10.45, giving
        // residuals[10] + 0.45 × (residuals[11] − residuals[10]).
        var rank = 0.95 * (residuals.Count - 1);
        int ri = (int)Math.Floor(rank);
        var p95 = residuals.Count == 0 ? 0 : residuals[ri] + (residuals[Math.Min(ri + 1, residuals.Count - 1)] - residuals[ri]) * (rank - ri);
        return (M, p95);
    }

    static void Land(string dir, JObject index)
    {
        // Needs the terrain package's atlas entry in the index; without it, nothing is written,
        // not even an empty land.json.
        if (index["atlases"][Terrain] is not JObject atlas) return;
        var w = (double)atlas["width"];
        var h = (double)atlas["height"];
        var cells = new JArray();
        foreach (var sys in index["systems"])
        {
            // Only terrain systems that produced a GESG block, have an atlas allocation and both
            // geiw and gerd files are fitted.
            if (sys["package"].ToString() != Terrain || !(bool)sys["gesg"] || sys["atlas"] is not JArray { Count: > 0 }) continue;
            var name = sys["name"].ToString();
            var geiwP = Path.Combine(dir, $"{Terrain}.{name}.geiw.bin");
            var gerdP = Path.Combine(dir, $"{Terrain}.{name}.gerd.bin");
            if (!File.Exists(geiwP) || !File.Exists(gerdP)) continue;
            var centres = GeiwClusters(File.ReadAllBytes(geiwP));
            var refs = GerdClusters(File.ReadAllBytes(gerdP));
            // Group every cluster, by its centre, into the cell it falls in and fit each cell on its own.
            var byCell = new SortedDictionary<(int, int), (List<double[]> XY, List<double[]> UV)>();
            for (int ci = 0; ci < Math.Min(centres.Count, refs.Count); ci++)
            {
                if (centres[ci] is not { } centre || refs[ci].Count == 0) continue;
                // Cluster UV is the weight-averaged texel centre, taking +0.5 for each texel.
                // References (2, 4, w 1) and (4, 4, w 1) give (3.5, 4.5).
                var tw = refs[ci].Sum(x => x.W);
                var ux = refs[ci].Sum(x => (x.A + 0.5) * x.W) / tw;
                var uy = refs[ci].Sum(x => (x.B + 0.5) * x.W) / tw;
                // Cell from the centre's first two coordinates. x = 7000 gives floor((7000 +
                // 18900) / 6300) = 4.
                var key = ((int)Math.Floor((centre[0] - Origin) / Cell), (int)Math.Floor((centre[1] - Origin) / Cell));
                if (!byCell.TryGetValue(key, out var l)) byCell[key] = l = ([], []);
                l.XY.Add([centre[0], centre[1], 1]);
                l.UV.Add([ux, uy]);
            }
            var atlasElem = sys["atlas"][0];
            var bx = (double)atlasElem["AtlasBaseX"];
            var by = (double)atlasElem["AtlasBaseY"];
            foreach (var (key, (xy, uv)) in byCell)
            {
                // Cells with fewer than 6 clusters are not fitted, so Fit always sees at least 12
                // residuals.
                if (xy.Count < 6) continue;
                var (M, p95) = Fit(xy, uv);
                // Coefficients are divided by the atlas size, and the allocation's base is added
                // to the constant first, so m maps a world x, y straight to the whole atlas's 0–1
                // UV.
                cells.Add(new JObject
                {
                    ["cell"] = new JArray(key.Item1, key.Item2),
                    ["system"] = name,
                    ["m"] = new JArray(
                        new JArray(M[0][0] / w, M[0][1] / w, (M[0][2] + bx) / w),
                        new JArray(M[1][0] / h, M[1][1] / h, (M[1][2] + by) / h)),
                    ["residual_p95_px"] = p95,
                });
            }
        }
        // The fitted cells of all terrain systems go into one file, with origin and size so a
        // reader can recompute cell keys.
        File.WriteAllText(Path.Combine(dir, $"{Terrain}.land.json"),
            new JObject { ["origin"] = Origin, ["size"] = Cell, ["cells"] = cells }.ToString(Formatting.Indented));
        Console.WriteLine($"enlighten: {Terrain} {cells.Count} landscape cells");
    }

    // ── Write everything ──────────────────────────────────────────────────

    public static void Write(string game, string outDir)
    {
        // Output folder shared by every file this class writes.
        var dir = Path.Combine(outDir, "enlighten");
        Directory.CreateDirectory(dir);
        var map = Path.Combine(game, Map);

        var systems = new JArray();
        var atlases = new JObject();
        var probes = new JArray();
        var packages = new Dictionary<string, Package>();
        // Packages are read in ordinal file-name order, which fixes the order of systems and
        // probes in index.json. Each is kept by file name for the placement stage.
        foreach (var umap in Directory.GetFiles(map, "*.umap").Order(StringComparer.Ordinal))
        {
            var p = new Package(umap);
            var pk = Path.GetFileNameWithoutExtension(umap);
            packages[pk] = p;
            foreach (var e in p.Exports)
            {
                if (e.Cls == "EnlightenAtlas")
                {
                    var d = p.Data(e);
                    var (props, _) = p.Tags(d);
                    var serialized = Prop(props, "SerializedData");
                    // An atlas without SerializedData still gets an entry, with zero size and
                    // empty lists.
                    if (serialized == null) { atlases[pk] = new JObject { ["width"] = 0, ["height"] = 0, ["primitives"] = new JArray(), ["instanced"] = new JArray() }; continue; }
                    var (ad, _) = p.Tags(serialized);
                    var instanced = new JArray(p.StructArray(Prop(ad, "InstancedPrimitives")).Select(ip => new JObject
                    {
                        ["primitive"] = Guid(Prop(ip, "PrimitiveId")),
                        ["uv_scale_bias"] = new JArray(p.StructArray(Prop(ip, "Instances")).Select(it =>
                        {
                            var v = Prop(it, "UVScaleBias");
                            // Each instance's scale-bias is the first four floats of its
                            // UVScaleBias bytes.
                            return new JArray(Enumerable.Range(0, 4).Select(k => (double)BitConverter.ToSingle(v, 4 * k)));
                        })),
                    }));
                    atlases[pk] = new JObject
                    {
                        ["width"] = I32(Prop(props, "Width"), 0),
                        ["height"] = I32(Prop(props, "Height"), 0),
                        ["primitives"] = new JArray(p.StructArray(Prop(ad, "Primitives")).Select(x => Guid(Prop(x, "PrimitiveId")))),
                        ["instanced"] = instanced,
                    };
                }
                if (e.Cls == "EnlightenProbeSet")
                {
                    var data = p.Data(e);
                    // Native data is whatever follows the tags; the three probe blocks are found
                    // in it by tag.
                    var native = data[p.Tags(data).End..];
                    var gesh = Find(native, GESH); var gepo = Find(native, GEPO); var gepv = Find(native, GEPV);
                    // A probe set lacking any of the three tags is skipped, with no files and no
                    // index entry.
                    if (Math.Min(gesh, Math.Min(gepo, gepv)) < 0) continue;
                    var name = $"{pk}.{e.Name}";
                    // Each file runs from its tag up to the next tag's offset, and the last one
                    // runs to the end.
                    File.WriteAllBytes(Path.Combine(dir, $"{name}.gesh.bin"), native[gesh..gepo]);
                    File.WriteAllBytes(Path.Combine(dir, $"{name}.gepo.bin"), native[gepo..gepv]);
                    File.WriteAllBytes(Path.Combine(dir, $"{name}.gepv.bin"), native[gepv..]);
                    probes.Add(new JObject
                    {
                        ["package"] = pk,
                        ["name"] = e.Name,
                        ["probes"] = I32(native, 68),
                        ["origin"] = new JArray(Enumerable.Range(0, 3).Select(a => (double)BitConverter.ToSingle(native, 132 + 4 * a))),
                        ["size"] = (double)BitConverter.ToSingle(native, 148),
                    });
                    continue;
                }
                if (e.Cls != "EnlightenSystem") continue;
                var systemData = p.Data(e);
                var (systemProps, body) = p.Tags(systemData);
                var verbatim = systemData[body..];
                var allocations = new JArray(p.StructArray(Prop(systemProps, "AtlasAllocations")).Select(a =>
                    new JObject(a.Select(x => new JProperty(x.Name, U32(x.Value, 0))))));
                var serializedData = Prop(systemProps, "SerializedData");
                var rd = serializedData != null ? p.Tags(serializedData).Props : new List<(string Name, byte[] Value)>();
                var primitives = new JArray(p.StructArray(Prop(rd, "Primitives")).Select(x => Guid(Prop(x, "PrimitiveId"))));

                var gesg = Block(verbatim, GESG);
                // The geiw block starts 32 bytes before its tag. GEDG is left out of its end
                // search, so a GEDG tag inside it doesn't cut it short.
                var geiw = Block(verbatim, GEIW, prefix: 32, through: GEDG);
                var gerd = Block(verbatim, GERD);
                var albedo = Albedo(verbatim);
                var gevs = Block(verbatim, GEVS);
                var stem = $"{pk}.{e.Name}";
                // Only non-empty blocks are written. Missing ones are null and produce no file,
                // and Land then skips that system by checking for the files.
                foreach (var (suffix, bytes) in new[]
                {
                    ("gesg", gesg), ("geiw", geiw), ("gerd", gerd), ("alb", albedo), ("gevs", gevs),
                })
                    if (bytes is { Length: > 0 })
                        File.WriteAllBytes(Path.Combine(dir, $"{stem}.{suffix}.bin"), bytes);
                systems.Add(new JObject
                {
                    ["package"] = pk,
                    ["name"] = e.Name,
                    ["guid"] = Guid(Prop(systemProps, "SystemGuid")),
                    ["width"] = Prop(systemProps, "Width") is { } wv ? I32(wv, 0) : 0,
                    ["height"] = Prop(systemProps, "Height") is { } hv ? I32(hv, 0) : 0,
                    ["atlas"] = allocations,
                    ["primitives"] = primitives,
                    ["gesg"] = gesg is { Length: > 0 },
                    ["geiw"] = geiw is { Length: > 0 },
                });
            }
        }
        // Written before placements are resolved. Primitives, Instances and Land read their atlas
        // and system data back from this same object.
        var baked = new JObject { ["systems"] = systems, ["atlases"] = atlases };
        if (probes.Count > 0) baked["probe_sets"] = probes;
        File.WriteAllText(Path.Combine(dir, "index.json"), baked.ToString(Formatting.Indented));
        Console.WriteLine($"enlighten: {systems.Count} systems, {systems.Count(s => (bool)s["gesg"])} with GESG, " +
            $"{systems.Count(s => (bool)s["geiw"])} with GEIW; {atlases.Count} atlases, {probes.Count} probe sets");

        // Resolve the UV data against each level's placements and write its primitives' and instances' UVs.
        var placements = new SortedDictionary<string, List<JToken>>(StringComparer.Ordinal);
        // Placement files are ones written earlier into the output's levels folder. Placements are
        // grouped by their Level string, and a missing Level groups them under "".
        foreach (var f in Directory.GetFiles(Path.Combine(outDir, "levels"), "*.json").Order(StringComparer.Ordinal))
        {
            foreach (var pl in JObject.Parse(File.ReadAllText(f))["Placements"] ?? new JArray())
            {
                var key = pl["Level"]?.ToString() ?? "";
                if (!placements.TryGetValue(key, out var l)) placements[key] = l = [];
                l.Add(pl);
            }
        }
        foreach (var (pk, pls) in placements)
        {
            // Only groups whose level name equals a .umap file name read above are resolved.
            if (!packages.TryGetValue(pk, out var p)) continue;
            var r = Resolve(p);
            if (r is null) continue;
            var (eid, ids, records) = r.Value;
            // Primitives needs the atlas records, while Instances needs only the
            // component-to-primitive map and the placements that list instances.
            Primitives(dir, pk, p, eid, ids, records, pls, baked);
            Instances(dir, pk, eid, pls.Where(x => x["Instances"] is JArray { Count: > 0 }).ToList(), baked);
        }

        // Per terrain cell, the fit from landscape position to atlas UV.
        Land(dir, baked);
    }

    /// <summary>
    /// The component's short name: everything after the last colon. Resolve's paths are matched
    /// against this string.
    /// </summary>
    internal static string Last(JToken pl) => pl["Component"].ToString().Split(':')[^1];

    /// <summary>Per component: its own baked UV record, or else its mesh's UV buffer moved into
    /// its system's atlas rectangle.</summary>
    static void Primitives(string dir, string pk, Package p, Dictionary<string, string> eid, List<string> ids,
        List<List<byte[]>> records, List<JToken> pls, JObject index)
    {
        // With no atlas records, no prims.bin is written for this level.
        if (records.Count == 0) return;
        var indexById = new Dictionary<string, int>();
        // Maps each primitive id to its position in ids, and so to its record.
        for (int i = 0; i < ids.Count; i++) indexById[ids[i]] = i;
        var resolved = new List<(string Component, byte[] Bytes)>();
        foreach (var (component, primitive) in eid)
        {
            if (!indexById.TryGetValue(primitive, out var i)) continue;
            // A component uses its own record only when the first box of that record is non-empty.
            if (records[i] is not { Count: >= 1 } r) continue;
            var bytes = r[0];
            if (bytes is { Length: > 0 }) resolved.Add((component, bytes));
        }
        var atlas = index["atlases"][pk] as JObject;
        var systemByPrimitive = new Dictionary<string, JToken>();
        foreach (var s in index["systems"])
        {
            // Systems without an atlas allocation can't place a mesh buffer. When two systems list
            // the same primitive, the later one wins.
            if (s["package"].ToString() != pk || s["atlas"] is not JArray { Count: > 0 }) continue;
            foreach (var pid in s["primitives"])
                systemByPrimitive[pid.ToString()] = s;
        }
        var buffersByMesh = Collection(p);

        var meshOf = new Dictionary<string, string>();
        // Mesh name is the text after the last dot of the placement's Mesh, matching the import
        // names used as keys in Collection.
        foreach (var pl in pls) meshOf[Last(pl)] = (pl["Mesh"]?.ToString() ?? "").Split('.')[^1];
        var scaleBy = new Dictionary<string, double[]>();
        foreach (var pl in pls)
        {
            var comp = Last(pl);
            var sc = pl["Transform"] is JObject xf && xf["S"] is JArray { Count: 3 } sa
                ? sa.Select(x => (double)x).ToArray()
                : new double[] { 1, 1, 1 };
            scaleBy[comp] = sc;
        }
        var withOwnRecord = new HashSet<string>(
            resolved.Select(r => r.Component));
        int meshUVCount = 0;
        foreach (var (component, primitive) in eid)
        {
            if (withOwnRecord.Contains(component)) continue;
            if (!systemByPrimitive.TryGetValue(primitive, out var s)) continue;
            if (atlas == null || !atlas.HasValues) continue;
            if (!meshOf.TryGetValue(component, out var meshName)) continue;
            if (!buffersByMesh.TryGetValue(meshName, out var cand) || cand.Count == 0) continue;
            var sc = scaleBy.GetValueOrDefault(component, new double[] { 1, 1, 1 });
            // Among the mesh's buffers, picks the one whose three stored floats lie nearest, by
            // squared distance, to the component's scale.
            var (_, buffer) = cand.MinBy(e => Enumerable.Range(0, 3).Sum(a => Math.Pow(e.Position[a] - sc[a], 2)));
            var alloc = s["atlas"][0];
            double baseX = (double)alloc["AtlasBaseX"], baseY = (double)alloc["AtlasBaseY"];
            double allocW = (double)alloc["Width"], allocH = (double)alloc["Height"];
            double atlasW = (double)atlas["width"], atlasH = (double)atlas["height"];
            // Buffers hold u16 pairs; trailing bytes beyond a multiple of 4 are dropped.
            var remapped = new byte[buffer.Length / 4 * 4];
            for (int i = 0; i + 4 <= buffer.Length; i += 4)
            {
                var u = BitConverter.ToUInt16(buffer, i);
                var v = BitConverter.ToUInt16(buffer, i + 2);
                // u/32768 is taken as a fraction of the allocation and then moved into the atlas.
                // u = 16384, base 64, width 128, atlas 1024 give 0.125, stored as round(0.125 ×
                // 65535) = 8192.
                var ou = (baseX + u / 32768.0 * allocW) / atlasW;
                var ov = (baseY + v / 32768.0 * allocH) / atlasH;
                BitConverter.TryWriteBytes(remapped.AsSpan(i), (ushort)Math.Min(65535, Math.Round(ou * 65535)));
                BitConverter.TryWriteBytes(remapped.AsSpan(i + 2), (ushort)Math.Min(65535, Math.Round(ov * 65535)));
            }
            resolved.Add((component, remapped));
            meshUVCount++;
        }

        // Format: u32 count, then for each component a u16 byte length, its UTF-8 name, a u32
        // count of 4-byte pairs, and the raw pairs.
        using var f = new BinaryWriter(File.Create(Path.Combine(dir, $"{pk}.prims.bin")));
        f.Write((uint)resolved.Count);
        foreach (var (component, bytes) in resolved)
        {
            var text = System.Text.Encoding.UTF8.GetBytes(component);
            f.Write((ushort)text.Length);
            f.Write(text);
            f.Write((uint)(bytes.Length / 4));
            f.Write(bytes);
        }
        Console.WriteLine($"enlighten: {pk} {resolved.Count} primitives with atlas UVs, {meshUVCount} of them through their mesh's buffer");
    }

    /// <summary>Per instanced component: the UV scale-bias its atlas baked for each of its instances.</summary>
    static void Instances(string dir, string pk, Dictionary<string, string> eid, List<JToken> pls, JObject index)
    {
        // Scale-bias lists by primitive id, from the atlas entry Write stored. A level with no
        // atlas or no instanced entries writes nothing.
        var biasByPrimitive = new Dictionary<string, JArray>();
        foreach (var it in index["atlases"][pk]?["instanced"] as JArray ?? new JArray())
            biasByPrimitive[it["primitive"].ToString()] = (JArray)it["uv_scale_bias"];
        if (biasByPrimitive.Count == 0 || pls.Count == 0) return;
        var resolved = new List<(string Component, JArray Bias)>();
        var notInAtlas = 0;
        var countMismatch = 0;
        foreach (var pl in pls)
        {
            var comp = Last(pl);
            // The component must be mapped to a primitive that the atlas lists as instanced.
            if (!eid.TryGetValue(comp, out var pid) || !biasByPrimitive.TryGetValue(pid, out var bias)) { notInAtlas++; continue; }
            // Biases are kept only when the atlas has exactly one per instance in the placement,
            // so index k lines up with instance k.
            if (bias.Count != ((JArray)pl["Instances"]).Count) { countMismatch++; continue; }
            resolved.Add((comp, bias));
        }
        // Format: u32 count, then for each component a u16 name length, its UTF-8 name, a u32
        // instance count, and each bias's values as floats.
        using var f = new BinaryWriter(File.Create(Path.Combine(dir, $"{pk}.inst.bin")));
        f.Write((uint)resolved.Count);
        foreach (var (comp, bias) in resolved)
        {
            var b = System.Text.Encoding.UTF8.GetBytes(comp);
            f.Write((ushort)b.Length);
            f.Write(b);
            f.Write((uint)bias.Count);
            foreach (var value in bias)
                foreach (var x in value) f.Write((float)(double)x);
        }
        Console.WriteLine($"enlighten: {pk} {resolved.Count} instanced components with their instances' UVs; " +
            $"{notInAtlas} not in the atlas, {countMismatch} with other instance counts");
    }

    /// <summary>
    /// Cuts out the block that starts at the first occurrence of magic, moved back by prefix. It
    /// ends at the earliest later candidate that is found.
    /// </summary>
    static byte[] Block(byte[] native, byte[] magic, int prefix = 0, byte[] through = null)
    {
        var o = Find(native, magic);
        if (o < 0) return null;
        // prefix lets a block begin before its tag, as geiw does by 32 bytes.
        var from = o - prefix;
        var ends = new List<int>();
        // End candidates are later occurrences of the known tags, including magic itself, whose
        // next u32 equals the paired value. Occurrences that don't match are passed over and the
        // search continues.
        foreach (var (m, expected) in new[] { (GESG, 37u), (GERD, 2u), (GEDG, 12u), (GEVS, 5u) })
            if (through is null || !m.SequenceEqual(through))
            {
                // Searching from just past the tag keeps the block's own tag from ending it.
                int i = Find(native, m, o + 4);
                while (i >= 0 && U32(native, i + 4) != expected) i = Find(native, m, i + 4);
                if (i > o) ends.Add(i);
            }
        // The next plausible GEIW also ends a block, 32 bytes early because of its prefix.
        var nextGeiw = FindGeiw(native, o + 4);   // the next mesh's geiw begins 32 bytes before it
        if (nextGeiw > o) ends.Add(nextGeiw - 32);
        // With no later candidate, the block runs to the end of the data.
        return native[from..(ends.Count > 0 ? ends.Min() : native.Length)];
    }

    /// <summary>
    /// Returns the absolute offset of the first match at or after from, or −1. A negative start is
    /// clamped to 0.
    /// </summary>
    static int Find(byte[] b, byte[] pattern, int from = 0)
    {
        if (from < 0) from = 0;
        int i = b.AsSpan(from).IndexOf(pattern);
        return i < 0 ? -1 : i + from;
    }

    /// <summary>
    /// Returns the first GEIW whose next int lies between 1 and 9,999,999; occurrences failing that
    /// check are skipped and the search goes on.
    /// </summary>
    static int FindGeiw(byte[] native, int from)
    {
        var pos = Find(native, GEIW, from);
        while (pos >= 0)
        {
            int batches = I32(native, pos + 4);
            // A value outside that range is taken as the tag bytes appearing inside other data.
            if (batches > 0 && batches < 10_000_000) break;
            pos = Find(native, GEIW, pos + 4);
        }
        return pos;
    }

    /// <summary>After GEVS, the block whose header carries the first GEIW's side and 32:
    /// the <c>4 × side</c> bytes 24 bytes into it.</summary>
    static byte[] Albedo(byte[] native)
    {
        // Needs a valid GEIW to learn side; without one there is no albedo.
        var pos = FindGeiw(native, 0);
        if (pos < 0) return null;
        // The pattern is 8 zero bytes, then side and 32 as little-endian ints, searched from the
        // first GEVS, or from 0 when there is none.
        var side = I32(native, pos + 8);
        var sig = new byte[16];
        BitConverter.TryWriteBytes(sig.AsSpan(8), side);
        BitConverter.TryWriteBytes(sig.AsSpan(12), 32);
        // A match at 0–3 counts as not found, like −1.
        int o = Find(native, sig, Math.Max(Find(native, GEVS), 0));
        // Returns 4 × side bytes starting 24 bytes into the matched header. Side 256 gives bytes
        // o+24 to o+1048.
        if (o < 4) return null;
        return native[(o + 24)..(o + 24 + 4 * side)];
    }
}
