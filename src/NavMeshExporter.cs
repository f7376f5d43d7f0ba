/*
 * Loads each level package, joins its raw bytes, and cuts out every RecastNavMesh export by its
 * serial offset and size. Parse finds where the navmesh data starts in those bytes and checks its
 * version. It then reads each tile's header, vertices, polygons and detail mesh, and skips the
 * blocks it does not keep. Write gathers the meshes from all levels into one list and saves it as
 * indented JSON. A level that throws is logged and skipped, and the other levels are still
 * written.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;

static class NavMeshExporter
{
    //UE's recast nav data, per tile: a mesh and a per-poly detail mesh for height.
    public class Tile
    {
        public int X, Y, Layer;
        /// <summary>
        /// Holds vertN*3 floats, x,y,z per vertex, so the vertex at index k in Poly.V sits at
        /// Verts[3k..3k+2].
        /// </summary>
        public float[] Verts = [];
        public List<Poly> Polys = [];
        public List<int[]> Detail = []; //{vert base, tri base, vert count, tri count}
        public float[] DetailVerts = [];
        public byte[] DetailTris = [];
    }
    /// <summary>
    /// V and N are trimmed to the polygon's vertex count, and Area keeps only the low 6 bits of its
    /// byte.
    /// </summary>
    public class Poly { public ushort[] V = [], N = []; public int Area; }
    public class Mesh
    {
        public float[] Origin = [];
        public float TileWidth, TileHeight;
        public float AgentRadius, AgentHeight, MaxClimb;
        public string Agent = "";
        public List<Tile> Tiles = [];
    }

    /// <summary>
    /// Each serialized polygon stores exactly this many vertex and neighbour slots, and only the
    /// first vertex-count entries are kept.
    /// </summary>
    private const int VertsPerPoly = 6;

    //writes every RecastNavMesh export of the given levels to navmesh.json, each named after its export
    public static void Write(IFileProvider provider, IEnumerable<string> levels, Func<string, string> toFile, string outDir)
    {
        List<Mesh> meshes = [];
        foreach (string level in levels)
        {
            try
            {
                var package = (Package)provider.LoadPackage(toFile(level));
                //the .umap comes first and the .uexp after it, so SerialOffset indexes the joined bytes
                byte[] data = provider.SavePackage(toFile(level)).OrderBy(f => f.Key.EndsWith(".uexp")).SelectMany(f => f.Value).ToArray();
                // Is -1 if the name map has no "None", and then Parse can only match a name value
                // of -1.
                int none = Array.FindIndex(package.NameMap, n => n.Text == "None");
                foreach (var export in package.ExportMap.Where(e => e.ClassName == "RecastNavMesh"))
                {
                    // The copy starts the export at position zero, so Parse's scan and its final
                    // length check cover this export alone.
                    Mesh m = Parse(data.AsSpan((int)export.SerialOffset, (int)export.SerialSize).ToArray(), none, export.ObjectName.Text);
                    m.Agent = export.ObjectName.Text;
                    meshes.Add(m);
                }
            }
            catch (Exception e) { Console.WriteLine($"navmesh {level}: {e.Message}"); }
        }
        // Written even when no mesh parsed, giving an empty JSON array.
        File.WriteAllText(Path.Combine(outDir, "navmesh.json"), JsonConvert.SerializeObject(meshes, Formatting.Indented));
        Console.WriteLine($"navmesh.json: {meshes.Count} navigation meshes");
    }

    //b holds a serialized RecastNavMesh export.
    private static Mesh Parse(byte[] b, int noneIndex, string name)
    {
        //the navmesh data follows the property list's None terminator, length-prefixed
        int s = -1;
        // The match is a name index equal to None, two zero ints, and at i+16 a uint equal to the
        // bytes left from there. For example, with 1000 bytes and i=100, the value at 116 must be
        // 884. The i+20 bound keeps that last read in range, and the first match wins.
        for (int i = 0; i + 20 <= b.Length; i++)
        {
            if (BitConverter.ToInt32(b, i) == noneIndex
                && BitConverter.ToInt32(b, i + 4) == 0 && BitConverter.ToInt32(b, i + 8) == 0
                && BitConverter.ToUInt32(b, i + 16) == b.Length - (i + 16))
            {
                s = i + 12; break;
            }
        }
        if (s < 0)
        {
            throw new Exception(name + ": no navmesh data found");
        }
        // The stream length is exactly the bytes after s, which the leftover check at the end
        // relies on.
        BinaryReader r = new(new MemoryStream(b, s, b.Length - s));
        uint v = r.ReadUInt32();
        if (v != 13u)
        {
            throw new Exception($"{name}: navmesh version {v} (expected 13)");
        }
        r.ReadUInt32(); //serialized size
        Mesh m = new();
        int tiles = r.ReadInt32();
        m.Origin = [r.ReadSingle(), r.ReadSingle(), r.ReadSingle()];
        m.TileWidth = r.ReadSingle();
        m.TileHeight = r.ReadSingle();
        r.ReadInt32(); r.ReadInt32();
        for (int t = 0; t < tiles; t++)
        {
            // Skips 52 bytes of per-tile data before the magic value, and a wrong magic shows the
            // reads have drifted.
            r.ReadUInt64(); r.ReadInt32();
            for (int i = 0; i < 10; i++)
                r.ReadInt32();
            if (r.ReadInt32() != 0x444E4156) //"DNAV"
            {
                throw new Exception($"{name}: tile {t}: bad magic");
            }
            r.ReadInt32(); //header version
            Tile tile = new() { X = r.ReadInt32(), Y = r.ReadInt32(), Layer = r.ReadInt32() };
            r.ReadInt32(); //userId
            int polyN = r.ReadInt32(), vertN = r.ReadInt32(); r.ReadInt32(); //maxLinks
            int detN = r.ReadInt32(), dvN = r.ReadInt32(), dtriN = r.ReadInt32();
            int bvhN = r.ReadInt32();
            int offN = r.ReadInt32();
            r.ReadInt32();
            // Overwritten by every tile, so the mesh keeps the last tile's agent values.
            m.AgentHeight = r.ReadSingle(); m.AgentRadius = r.ReadSingle(); m.MaxClimb = r.ReadSingle();
            for (int i = 0; i < 7; i++)
                r.ReadSingle(); //bmin[3],bmax[3],quantFactor
            int bvhS = r.ReadInt32(), offS = r.ReadInt32();
            r.ReadInt32(); r.ReadInt32();
            // The reads below have no step for off-mesh data, so a tile with any makes the whole
            // export fail.
            if (offN != 0 || offS != 0)
            {
                throw new Exception($"{name}: tile {t}: off-mesh connections are not handled");
            }
            tile.Verts = new float[vertN * 3];
            for (int i = 0; i < tile.Verts.Length; i++)
            {
                tile.Verts[i] = r.ReadSingle();
            }
            for (int i = 0; i < polyN; i++)
            {
                r.ReadUInt32(); //firstLink
                ushort[] vin = new ushort[VertsPerPoly], nei = new ushort[VertsPerPoly];
                for (int k = 0; k < VertsPerPoly; k++) vin[k] = r.ReadUInt16();
                for (int k = 0; k < VertsPerPoly; k++) nei[k] = r.ReadUInt16();
                r.ReadUInt16(); //flags
                int vc = r.ReadByte();
                // For example, a byte of 0x45 gives area 5.
                int at = r.ReadByte() & 63;
                tile.Polys.Add(new Poly { V = vin[..vc], N = nei[..vc], Area = at });
            }
            for (int i = 0; i < detN; i++)
            {
                // Base indices are read as uint and cast to int, and the counts are single bytes,
                // so they range from 0 to 255.
                tile.Detail.Add([(int)r.ReadUInt32(), (int)r.ReadUInt32(), r.ReadByte(), r.ReadByte()]);
            }
            tile.DetailVerts = new float[dvN * 3];
            for (int i = 0; i < tile.DetailVerts.Length; i++)
            {
                tile.DetailVerts[i] = r.ReadSingle();
            }
            tile.DetailTris = r.ReadBytes(dtriN * 4); //v0,v1,v2,flags
            // Skips bvhN*16 + bvhS*12 + polyN*2 bytes. For example, 10, 0 and 50 skip 260 bytes,
            // and then a length-prefixed compressed block is skipped.
            r.BaseStream.Seek(bvhN * 16 + bvhS * 12 + polyN * 2, SeekOrigin.Current);
            int compressedLen = r.ReadInt32();
            r.BaseStream.Seek(compressedLen, SeekOrigin.Current);
            m.Tiles.Add(tile);
        }
        // Any leftover or overrun byte count means a field was misread, and the throw reaches
        // Write's per-level catch.
        if (r.BaseStream.Position != r.BaseStream.Length)
        {
            throw new Exception($"{name}: {r.BaseStream.Length - r.BaseStream.Position} bytes left over");
        }
        return m;
    }
}
