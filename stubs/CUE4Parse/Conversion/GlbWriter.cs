// Part of the CUE4Parse stand-in (stubs/CUE4Parse): binary glTF 2.0 writer for one mesh with one primitive.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CUE4Parse_Conversion.Exporters;

internal static class GlbWriter
{
    // positions: x,y,z per vertex; indices: triangles; morphs: name and x,y,z deltas per vertex.
    // A target whose deltas are all zero gets an accessor without a buffer view (reads as zeros).
    public static byte[] Write(string name, float[] positions, uint[] indices, List<(string Name, float[] Deltas)> morphs)
    {
        var bin = new MemoryStream();
        var views = new JArray();
        var accessors = new JArray();

        int View(ReadOnlySpan<byte> bytes, int target)
        {
            var view = new JObject { ["buffer"] = 0, ["byteOffset"] = bin.Length, ["byteLength"] = bytes.Length };
            if (target != 0)
                view["target"] = target;
            bin.Write(bytes);
            while (bin.Length % 4 != 0)
                bin.WriteByte(0);
            views.Add(view);
            return views.Count - 1;
        }

        int Vec3(float[] values, int target, bool withView)
        {
            var accessor = new JObject { ["componentType"] = 5126, ["count"] = values.Length / 3, ["type"] = "VEC3" };
            if (withView)
                accessor.AddFirst(new JProperty("bufferView", View(System.Runtime.InteropServices.MemoryMarshal.AsBytes(values.AsSpan()), target)));
            var bounds = Enumerable.Range(0, 3).Select(c => MinMax(values, c)).ToList();
            accessor["min"] = new JArray(bounds.Select(m => m.Min));
            accessor["max"] = new JArray(bounds.Select(m => m.Max));
            accessors.Add(accessor);
            return accessors.Count - 1;
        }

        var primitive = new JObject
        {
            ["attributes"] = new JObject { ["POSITION"] = Vec3(positions, 34962, true) },
        };
        accessors.Add(new JObject
        {
            ["bufferView"] = View(System.Runtime.InteropServices.MemoryMarshal.AsBytes(indices.AsSpan()), 34963),
            ["componentType"] = 5125, ["count"] = indices.Length, ["type"] = "SCALAR",
        });
        primitive["indices"] = accessors.Count - 1;
        primitive["mode"] = 4;
        var mesh = new JObject { ["name"] = name, ["primitives"] = new JArray(primitive) };
        if (morphs.Count > 0)
        {
            primitive["targets"] = new JArray(morphs.Select(m =>
                new JObject { ["POSITION"] = Vec3(m.Deltas, 34962, m.Deltas.Any(d => d != 0)) }));
            mesh["extras"] = new JObject { ["targetNames"] = new JArray(morphs.Select(m => m.Name)) };
        }

        var gltf = new JObject
        {
            ["asset"] = new JObject { ["version"] = "2.0", ["generator"] = "CUE4Parse stand-in" },
            ["scene"] = 0,
            ["scenes"] = new JArray(new JObject { ["nodes"] = new JArray(0) }),
            ["nodes"] = new JArray(new JObject { ["name"] = name, ["mesh"] = 0 }),
            ["meshes"] = new JArray(mesh),
            ["accessors"] = accessors,
            ["bufferViews"] = views,
            ["buffers"] = new JArray(new JObject { ["byteLength"] = bin.Length }),
        };

        byte[] json = System.Text.Encoding.UTF8.GetBytes(gltf.ToString(Formatting.None));
        int jsonLength = (json.Length + 3) & ~3;
        var output = new MemoryStream();
        using (var writer = new BinaryWriter(output))
        {
            writer.Write(0x46546C67u); // "glTF"
            writer.Write(2u);
            writer.Write((uint)(12 + 8 + jsonLength + 8 + bin.Length));
            writer.Write((uint)jsonLength);
            writer.Write(0x4E4F534Au); // "JSON"
            writer.Write(json);
            for (int i = json.Length; i < jsonLength; i++)
                writer.Write((byte)' ');
            writer.Write((uint)bin.Length);
            writer.Write(0x004E4942u); // "BIN\0"
            writer.Write(bin.GetBuffer(), 0, (int)bin.Length);
        }
        return output.ToArray();
    }

    private static (float Min, float Max) MinMax(float[] values, int component)
    {
        float min = float.MaxValue, max = float.MinValue;
        for (int i = component; i < values.Length; i += 3)
            (min, max) = (Math.Min(min, values[i]), Math.Max(max, values[i]));
        return values.Length < 3 ? (0, 0) : (min, max);
    }
}
