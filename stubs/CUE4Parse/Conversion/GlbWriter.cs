// Part of the CUE4Parse stand-in (stubs/CUE4Parse): binary glTF 2.0 writer for one mesh, a primitive per section.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CUE4Parse_Conversion.Exporters;

internal static class GlbWriter
{
    // positions: x,y,z per vertex; indices: triangles; morphs: name and x,y,z deltas per vertex;
    // materials: the slots' names (null for an empty slot); sections: a primitive each over its
    // triangles with its slot's material, else one primitive over all with slot 0.
    // A target whose deltas are all zero gets an accessor without a buffer view (reads as zeros).
    public static byte[] Write(string name, float[] positions, uint[] indices, List<(string Name, float[] Deltas)> morphs,
        string[] materials, List<(int Material, int FirstIndex, int NumTriangles)> sections)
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

        int position = Vec3(positions, 34962, true);
        var primitives = new JArray();
        foreach (var (material, first, triangles) in sections.Count > 0 ? sections : [(0, 0, indices.Length / 3)])
        {
            accessors.Add(new JObject
            {
                ["bufferView"] = View(System.Runtime.InteropServices.MemoryMarshal.AsBytes(indices.AsSpan(first, 3 * triangles)), 34963),
                ["componentType"] = 5125, ["count"] = 3 * triangles, ["type"] = "SCALAR",
            });
            var primitive = new JObject
            {
                ["attributes"] = new JObject { ["POSITION"] = position },
                ["indices"] = accessors.Count - 1,
                ["mode"] = 4,
            };
            if (material < materials.Length)
                primitive["material"] = material;
            primitives.Add(primitive);
        }
        var mesh = new JObject { ["name"] = name, ["primitives"] = primitives };
        if (morphs.Count > 0)
        {
            var targets = new JArray(morphs.Select(m =>
                new JObject { ["POSITION"] = Vec3(m.Deltas, 34962, m.Deltas.Any(d => d != 0)) }));
            foreach (var primitive in primitives)
                primitive["targets"] = targets.DeepClone();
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

        if (materials.Length > 0)
            gltf["materials"] = new JArray(materials.Select(m => m is null ? new JObject() : new JObject { ["name"] = m }));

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
