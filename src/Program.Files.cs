/*
 * Helpers for output files: they map object paths to output paths and back, write a half-float
 * cubemap and its average color, check the game folder before anything is read, and post-process
 * GLB files that the export sessions have already written. FixMorphSeams and FillEmptyAccessors
 * each split a GLB into its JSON and binary chunks and edit the JSON with Newtonsoft. They append
 * bytes to the binary chunk and write the whole file back with the chunk lengths aligned again.
 * FixMorphSeams leaves the file untouched when it copies nothing, and FillEmptyAccessors returns
 * early when every accessor has data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse_Conversion.Exporters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

partial class Program
{
    // Writes a half-float cubemap as "F13C", face size, mip count and every mip's raw data.
    static string WriteCubemap(UTextureCube cube, string outDir)
    {
        // Any other format returns null and writes nothing; the caller only gets here after
        // CubemapAverage has accepted the same format.
        if (cube.Format != EPixelFormat.PF_FloatRGBA)
            return null;
        // This is the package path with no object name and no leading slash, with "Game/" mapped
        // to the content folder, so "/Game/Env/Sky.Sky" becomes "SummerCamp/Content/Env/Sky.cube".
        // The caller stores this relative path in the level JSON.
        string file = cube.GetPathName().Split('.')[0].TrimStart('/').Replace("Game/", "SummerCamp/Content/") + ".cube";
        string path = Path.Combine(outDir, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("F13C"u8.ToArray());
        // The face size comes from the top mip's width, and the mips follow in the order the
        // platform data lists them.
        writer.Write((uint)cube.PlatformData.Mips[0].SizeX);
        writer.Write((uint)cube.PlatformData.Mips.Length);
        foreach (var mip in cube.PlatformData.Mips)
            writer.Write(mip.BulkData?.Data ?? new byte[mip.SizeX * mip.SizeY * 6 * 8]);
        return file;
    }

    // The average color of a half-float cubemap's top mip.
    static float[] CubemapAverage(UTextureCube cube)
    {
        // Returns null when the format is not four half floats or the top mip has no bulk data;
        // the caller then skips the cubemap file as well.
        if (cube.Format != EPixelFormat.PF_FloatRGBA || cube.PlatformData.Mips[0].BulkData?.Data is not { } data)
            return null;
        // Sums are kept in double so that many half-float additions keep their precision until the
        // final division.
        var sum = new double[3];
        // Every 8-byte texel in the top mip's data counts, but only its first three halves (RGB)
        // are summed and alpha is skipped. Two texels (1,0,0) and (0,1,0) average to (0.5, 0.5,
        // 0).
        int count = data.Length / 8;
        for (int i = 0; i < count; i++)
            for (int c = 0; c < 3; c++)
                sum[c] += (float)BitConverter.ToHalf(data, i * 8 + c * 2);
        return [(float)(sum[0] / count), (float)(sum[1] / count), (float)(sum[2] / count)];
    }

    /// <summary>
    /// Maps an object path to the package path the file provider loads: the ".Object" suffix is
    /// dropped and a leading "/Game/" becomes the content folder. "/Game/Maps/Lake.Lake" gives
    /// "SummerCamp/Content/Maps/Lake", and any other prefix is kept as it is.
    /// </summary>
    static string PackagePath(string objectPath)
    {
        string path = objectPath.Split('.')[0];
        if (path.StartsWith("/Game/"))
            path = "SummerCamp/Content/" + path["/Game/".Length..];
        return path;
    }

    // Null when the folder holds extracted game content, otherwise what is wrong with it.
    static string CheckGameFolder(string game)
    {
        string summerCamp = Path.Combine(game, "SummerCamp");
        if (!Directory.Exists(summerCamp))
            return $"--game: no SummerCamp folder in \"{game}\"; pass the F13Game install folder (the one containing SummerCamp).";
        // The main map's .umap as a loose file is taken as proof that the content was extracted.
        // It is checked before the pak folder, so an extracted install that still has its paks
        // passes.
        if (File.Exists(Path.Combine(summerCamp, "Content", "Maps", "CrystalLake_Small", "CrystalLake_Small.umap")))
            return null;
        // Without loose files, the message tells a folder with neither loose files nor paks apart
        // from a stock install that has only its .pak files.
        string paks = Path.Combine(summerCamp, "Content", "Paks");
        if (!Directory.Exists(paks) || !Directory.EnumerateFiles(paks, "*.pak").Any())
            return $"\"{game}\" has no extracted game content (SummerCamp/Content/Maps/CrystalLake_Small is missing).";
        return $"\"{game}\" is a stock install: its content is still packed in Content/Paks/*.pak, which this tool can't read.\n"
               + "Extract the main pak to loose files under SummerCamp/Content first (the usual modding setup), then run this again.";
    }

    /// <summary>
    /// The output path of a static mesh's GLB, relative to the output folder. The same string keys
    /// collision.json, the placement File entries and the class exporter's mesh references, so all
    /// of them have to come from here.
    /// </summary>
    static string MeshFile(UStaticMesh mesh) => new StaticMeshExporter(mesh).SavePath + ".glb";

    // The object path an exported file came from.
    static string ObjectPath(string p)
    {
        // The inverse of PackagePath plus the MeshFile naming: null, empty, or anything outside
        // the content folder yields null.
        if (string.IsNullOrEmpty(p) || !p.StartsWith("SummerCamp/Content/"))
            return null;
        string path = "/Game/" + p["SummerCamp/Content/".Length..];
        // A GLB path gets its object name back, so "SummerCamp/Content/Props/SM_Box.glb" becomes
        // "/Game/Props/SM_Box.SM_Box". Other files keep their extension and get no object name.
        if (path.EndsWith(".glb"))
        {
            path = path[..^4];
            path = path + "." + path.Split('/')[^1];
        }
        return path;
    }

    // Vertices split along seams share a position; morph targets that move only one of
    // them get its delta copied onto the twins that don't move.
    static void FixMorphSeams(string path)
    {
        // Files that were not written are skipped.
        if (!File.Exists(path))
            return;
        byte[] glb = File.ReadAllBytes(path);
        // GLB layout: a 12-byte header comes first. The JSON chunk's length is at byte 12, its
        // type at byte 16 and its text from byte 20. The binary chunk, if any, follows with its
        // own 8-byte length and type header.
        int jsonLength = BitConverter.ToInt32(glb, 12);
        var gltf = JObject.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
        int binStart = 20 + jsonLength;
        // A GLB without a binary chunk gives an empty buffer, and any data appended later then
        // starts at offset 0.
        byte[] binChunk = binStart + 8 > glb.Length
            ? []
            : glb.AsSpan(binStart + 8, BitConverter.ToInt32(glb, binStart)).ToArray();
        var bin = new List<byte>(binChunk);
        var accessors = (JArray)gltf["accessors"];
        // The array is created when it is missing, so that new views can be appended.
        var views = (JArray)(gltf["bufferViews"] ??= new JArray());

        // Returns the byte position of an accessor's data in the binary chunk, or null when the
        // accessor has no buffer view. The position is the view's offset plus the accessor's
        // offset, each 0 when absent.
        int? offset(JToken accessor)
        {
            var view = accessor["bufferView"];
            if (view is null)
                return null;
            return ((int?)views[(int)view]["byteOffset"]).GetValueOrDefault()
                   + ((int?)accessor["byteOffset"]).GetValueOrDefault();
        }

        // Returns count × components floats. They stay zero unless the accessor has a view and its
        // componentType is 5126 (32-bit float in glTF), so an accessor without a view or with
        // another component type reads as all zeros.
        float[] read(int index)
        {
            var accessor = accessors[index];
            var values = new float[(int)accessor["count"] * ComponentCount(accessor["type"].ToString())];
            if (offset(accessor) is int start && (int)accessor["componentType"] == 5126)
            {
                // Reads from the buffer as it is now, including bytes appended for earlier targets
                // whose accessors were repointed.
                byte[] bytes = bin.ToArray();
                for (int i = 0; i < values.Length; i++)
                    values[i] = BitConverter.ToSingle(bytes, start + 4 * i);
            }
            return values;
        }

        int copied = 0;
        foreach (var mesh in gltf["meshes"] ?? new JArray())
        foreach (var primitive in mesh["primitives"] ?? new JArray())
        {
            if (primitive["targets"] is not JArray targets)
                continue;
            var position = primitive["attributes"]?["POSITION"];
            if (position is null)
                continue;
            float[] pos = read((int)position);
            // Twins are grouped by position rounded to 1/20000 of a unit on each axis. x = 1.00001
            // and x = 1.00002 scale to 20000.2 and 20000.4, both round to 20000, and so they share
            // a group. Groups with a single vertex are dropped.
            var twins = Enumerable.Range(0, pos.Length / 3)
                .GroupBy(v => (MathF.Round(pos[3 * v] * 20000f), MathF.Round(pos[3 * v + 1] * 20000f), MathF.Round(pos[3 * v + 2] * 20000f)))
                .Where(g => g.Count() > 1)
                .Select(g => g.ToArray())
                .ToList();
            // A primitive with no shared positions has nothing to copy.
            if (twins.Count == 0)
                continue;

            foreach (var target in targets)
            foreach (var property in ((JObject)target).Properties().ToList())
            {
                // Each property of a target, such as POSITION or NORMAL, points to an accessor of
                // per-vertex deltas indexed like the positions.
                int index = (int)property.Value;
                var accessor = accessors[index];
                int width = ComponentCount(accessor["type"].ToString());
                float[] deltas = read(index);

                // A vertex counts as moved when any component of its delta exceeds 1e-6 in
                // magnitude.
                bool moved(int v)
                {
                    for (int c = 0; c < width; c++)
                        if (MathF.Abs(deltas[width * v + c]) > 1e-6f)
                            return true;
                    return false;
                }

                bool changed = false;
                foreach (int[] group in twins)
                {
                    // The first moving vertex of the group is the source. A group where no vertex
                    // moves is skipped, and one where all move has no still vertex to fill.
                    int source = group.FirstOrDefault(moved, -1);
                    if (source < 0)
                        continue;
                    // Every still vertex in the group takes the source's delta, so the copies
                    // split along the seam move together. The copied count adds up vertices across
                    // all targets.
                    foreach (int v in group.Where(x => !moved(x)))
                    {
                        for (int c = 0; c < width; c++)
                            deltas[width * v + c] = deltas[width * source + c];
                        changed = true;
                        copied++;
                    }
                }
                if (!changed)
                    continue;

                // Changed deltas are appended as a new buffer view aligned to 4 bytes, and the
                // accessor is repointed to it with offset 0. The old bytes stay where they were.
                byte[] data = deltas.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
                while (bin.Count % 4 != 0)
                    bin.Add(0);
                views.Add(new JObject { ["buffer"] = 0, ["byteOffset"] = bin.Count, ["byteLength"] = data.Length });
                bin.AddRange(data);
                accessor["bufferView"] = views.Count - 1;
                accessor["byteOffset"] = 0;
                // Bounds are recomputed only when the accessor already had them, so that they
                // match the new data.
                if (accessor["min"] is not null)
                {
                    accessor["min"] = new JArray(Enumerable.Range(0, width)
                        .Select(c => (double)Enumerable.Range(0, deltas.Length / width).Min(v => deltas[width * v + c])));
                    accessor["max"] = new JArray(Enumerable.Range(0, width)
                        .Select(c => (double)Enumerable.Range(0, deltas.Length / width).Max(v => deltas[width * v + c])));
                }
            }
        }
        // When nothing was copied, the original file stays untouched.
        if (copied == 0)
            return;

        while (bin.Count % 4 != 0)
            bin.Add(0);
        // The buffer's declared length must match the padded binary chunk.
        gltf["buffers"][0]["byteLength"] = bin.Count;
        byte[] json = Encoding.UTF8.GetBytes(gltf.ToString(Formatting.None));
        // (n + 3) & -4 rounds up to a multiple of 4, so 37 becomes 40. GLB chunks must be aligned
        // to 4 bytes, and the JSON chunk is padded with spaces.
        byte[] padded = new byte[(json.Length + 3) & -4];
        Array.Fill(padded, (byte)' ');
        Array.Copy(json, padded, json.Length);
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(0x46546C67u); // "glTF"
            writer.Write(2u);
            // The total length is the 12-byte header, plus the 8-byte JSON chunk header and the
            // JSON, plus the 8-byte binary chunk header and the binary data.
            writer.Write((uint)(20 + padded.Length + 8 + bin.Count));
            writer.Write((uint)padded.Length);
            writer.Write(0x4E4F534Au); // "JSON"
            writer.Write(padded);
            writer.Write((uint)bin.Count);
            writer.Write(0x004E4942u); // "BIN"
            writer.Write(bin.ToArray());
            Console.WriteLine($"{Path.GetFileName(path)}: {copied} morph deltas copied onto their seam twins");
        }
    }

    /// <summary>
    /// Components per element of a glTF accessor type; any other type counts as 4.
    /// </summary>
    static int ComponentCount(string type) => type switch
    {
        "SCALAR" => 1,
        "VEC2" => 2,
        "VEC3" => 3,
        "VEC4" => 4,
        _ => 4,
    };

    // Accessors with neither a buffer view nor sparse data get a shared zero-filled view.
    static void FillEmptyAccessors(string path)
    {
        if (!File.Exists(path))
            return;
        byte[] glb = File.ReadAllBytes(path);
        int jsonLength = BitConverter.ToInt32(glb, 12);
        var gltf = JObject.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
        int binStart = 20 + jsonLength;
        byte[] bin = binStart + 8 <= glb.Length
            ? glb.AsSpan(binStart + 8, BitConverter.ToInt32(glb, binStart)).ToArray()
            : [];
        // An accessor with neither a view nor sparse data has no bytes, so all such accessors are
        // pointed at one shared view of zeros.
        var empty = gltf["accessors"].Where(a => a["bufferView"] is null && a["sparse"] is null).ToList();
        if (empty.Count == 0)
            return;

        // The view is as long as the largest of them at 4 bytes per component, so every one of
        // them reads zeros within range; 100 VEC3 elements need 1200 bytes.
        int size = empty.Max(a => (int)a["count"] * AccessorComponents(a["type"].ToString()) * 4);
        // The zero view starts at the binary data's length rounded up to 4.
        int offset = (bin.Length + 3) & -4;
        var views = (JArray)gltf["bufferViews"];
        views.Add(new JObject { ["buffer"] = 0, ["byteOffset"] = offset, ["byteLength"] = size });
        foreach (var accessor in empty)
            accessor["bufferView"] = views.Count - 1;
        // The new array is zero-filled, so neither the alignment gap nor the zero view needs
        // writing. The declared buffer length leaves out only the final padding.
        byte[] buffer = new byte[(offset + size + 3) & -4];
        Array.Copy(bin, buffer, bin.Length);
        gltf["buffers"][0]["byteLength"] = offset + size;

        byte[] json = Encoding.UTF8.GetBytes(gltf.ToString(Formatting.None));
        byte[] padded = new byte[(json.Length + 3) & -4];
        Array.Fill(padded, (byte)' ');
        Array.Copy(json, padded, json.Length);
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(0x46546C67u); // "glTF"
            writer.Write(2u);
            writer.Write((uint)(20 + padded.Length + 8 + buffer.Length));
            writer.Write((uint)padded.Length);
            writer.Write(0x4E4F534Au); // "JSON"
            writer.Write(padded);
            writer.Write((uint)buffer.Length);
            writer.Write(0x004E4942u); // "BIN"
            writer.Write(buffer);
        }
    }

    /// <summary>
    /// Works like ComponentCount but also knows MAT4 (16 components); it sizes the zero view, and
    /// unknown types count as 4.
    /// </summary>
    static int AccessorComponents(string type) => type switch
    {
        "SCALAR" => 1,
        "VEC2" => 2,
        "VEC3" => 3,
        "VEC4" => 4,
        "MAT4" => 16,
        _ => 4,
    };
}
