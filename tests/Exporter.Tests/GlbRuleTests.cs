/*
 * Writes a four-vertex glb with two morph targets and two accessors without a buffer view, runs
 * FixMorphSeams or FillEmptyAccessors on it in place, and reads it back as JSON and binary chunks.
 * Write and Read share the GLB layout: a 12-byte header, a JSON chunk padded to four bytes, then a
 * BIN chunk. Read also checks that the total length and the buffer's byteLength still agree with
 * the file.
 */
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>Program.FixMorphSeams and Program.FillEmptyAccessors on a small glb: four vertices,
/// two pairs of seam twins (0 and 2, 1 and 3), one morph target with deltas and one without a
/// buffer view (as the exporter writes an all-zero target), and a sparse accessor.</summary>
public sealed class GlbRuleTests : IDisposable
{
    /// <summary>
    /// Each test gets its own class instance under xUnit, so each test uses a fresh temporary
    /// folder, which Dispose deletes.
    /// </summary>
    readonly string path = Path.Combine(Directory.CreateTempSubdirectory("glb-").FullName, "SK_Face.glb");

    public GlbRuleTests()
    {
        // Accessor 0 holds positions and accessor 1 holds the first target's deltas; accessor 2
        // has no data, and accessor 3 has only an empty sparse block.
        var gltf = JObject.Parse("""
            {"asset":{"version":"2.0"},"buffers":[{"byteLength":96}],
             "bufferViews":[{"buffer":0,"byteOffset":0,"byteLength":48},{"buffer":0,"byteOffset":48,"byteLength":48}],
             "accessors":[{"bufferView":0,"count":4,"type":"VEC3","componentType":5126},
                          {"bufferView":1,"count":4,"type":"VEC3","componentType":5126},
                          {"count":4,"type":"VEC3","componentType":5126},
                          {"count":4,"type":"VEC3","componentType":5126,"sparse":{"count":0}}],
             "meshes":[{"primitives":[{"attributes":{"POSITION":0},"targets":[{"POSITION":1},{"POSITION":2}]}]}]}
            """);
        // Vertex 2 sits 0.00001 from vertex 0 with a zero delta, so it counts as a still twin;
        // vertices 1 and 3 share a position, but both carry their own deltas (2 and 3 along Y).
        float[] positions = [0, 0, 0, 1, 0, 0, 0.00001f, 0, 0, 1, 0, 0], deltas = [0, 0, 1, 0, 2, 0, 0, 0, 0, 0, 3, 0];
        Write(gltf, positions.Concat(deltas).SelectMany(BitConverter.GetBytes).ToArray());
    }

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(path)!, true);

    void Write(JObject gltf, byte[] bin)
    {
        var text = gltf.ToString();
        // The JSON chunk is padded with spaces to a multiple of four: a 101-character text becomes
        // 104 bytes.
        var json = Encoding.UTF8.GetBytes(text.PadRight((text.Length + 3) & -4));
        using var w = new BinaryWriter(File.Create(path));
        // The total length is 12 header bytes, plus 8 bytes for each chunk header, plus both
        // payloads: 28 + JSON + BIN.
        w.Write(0x46546C67u); w.Write(2u); w.Write((uint)(28 + json.Length + bin.Length));
        w.Write(json.Length); w.Write(0x4E4F534Au); w.Write(json);
        w.Write(bin.Length); w.Write(0x004E4942u); w.Write(bin);
    }

    (JObject Gltf, byte[] Bin) Read()
    {
        var glb = File.ReadAllBytes(path);
        // The JSON chunk's length is at offset 12 and its text at 20; the BIN chunk header follows
        // at 20 + n, with its data 8 bytes later.
        int n = BitConverter.ToInt32(glb, 12), b = 20 + n;
        Assert.Equal(glb.Length, BitConverter.ToInt32(glb, 8));
        var bin = glb[(b + 8)..(b + 8 + BitConverter.ToInt32(glb, b))];
        var gltf = JObject.Parse(Encoding.UTF8.GetString(glb, 20, n));
        // The BIN chunk must equal the buffer's byteLength rounded up to four, so any bytes
        // appended to the buffer must update both.
        Assert.Equal(bin.Length, ((int)gltf["buffers"]![0]!["byteLength"]! + 3) & -4);
        return (gltf, bin);
    }

    static float[] Floats((JObject Gltf, byte[] Bin) g, int accessor)
    {
        var a = g.Gltf["accessors"]![accessor]!;
        var view = g.Gltf["bufferViews"]![(int)a["bufferView"]!]!;
        int start = (int)view["byteOffset"]! + ((int?)a["byteOffset"] ?? 0), count = (int)a["count"]! * 3;
        // Fails the test if the accessor's floats run past its buffer view or past the binary
        // chunk.
        Assert.True(start + 4 * count <= (int)view["byteOffset"]! + (int)view["byteLength"]! && start + 4 * count <= g.Bin.Length);
        return Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(g.Bin, start + 4 * i)).ToArray();
    }

    [Fact]
    public void MorphDeltasAreCopiedOntoStillSeamTwinsOnce()
    {
        TinyGame.Call("FixMorphSeams", path);
        var g = Read();
        // vertex 2 takes vertex 0's delta; 1 and 3 both move and keep their own
        Assert.Equal([0, 0, 1, 0, 2, 0, 0, 0, 1, 0, 3, 0], Floats(g, 1));
        Assert.Equal([0, 0, 0, 1, 0, 0, 0.00001f, 0, 0, 1, 0, 0], Floats(g, 0));
        Assert.Null(g.Gltf["accessors"]![2]!["bufferView"]);   // nothing moves on the empty target
        // Writes the fixed file back through Write; its bytes become the baseline that the second
        // call must leave as they are.
        Write(g.Gltf, g.Bin);
        var once = File.ReadAllBytes(path);
        TinyGame.Call("FixMorphSeams", path);
        Assert.Equal(once, File.ReadAllBytes(path));         // nothing left to copy: not rewritten
    }

    [Fact]
    public void AccessorsWithoutDataGetAZeroFilledView()
    {
        TinyGame.Call("FillEmptyAccessors", path);
        var g = Read();
        Assert.Equal(new float[12], Floats(g, 2));
        // The zero-filled view starts at byte 96, right after the existing 96 bytes, so it is
        // appended to the end of the buffer.
        Assert.Equal(96, (int)g.Gltf["bufferViews"]![(int)g.Gltf["accessors"]![2]!["bufferView"]!]!["byteOffset"]!);
        Assert.Null(g.Gltf["accessors"]![3]!["bufferView"]);   // sparse data is data
        // The existing target's deltas still read the same after the buffer has grown.
        Assert.Equal([0, 0, 1, 0, 2, 0, 0, 0, 0, 0, 3, 0], Floats(g, 1));
    }
}
