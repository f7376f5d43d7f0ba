/*
 * Converts exported textures into DDS files placed next to their images. WriteAll walks each .png
 * and .hdr under root/SummerCamp, loads the package at the same path, and hands a 2D texture to
 * Write or, if there is none, a cube texture to WriteCube. Both writers use Dxgi for the format
 * code, emit a DDS header plus the DX10 extension, then the raw mip bytes. Non-wrapping address
 * modes are gathered into texture_address.json, and a summary line reports written and skipped
 * counts with a tally of 2D formats.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Objects.Core.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class DdsExporter {
    public static (int written, int skipped) WriteAll(IFileProvider provider, string root) {
        var texRoot = Path.Combine(root, "SummerCamp");
        if (!Directory.Exists(texRoot)) return (0, 0);
        int written = 0, skipped = 0;
        var formats = new Dictionary<string, int>();
        var texAddr = new SortedDictionary<string, string[]>();
        foreach (var imagePath in Directory.EnumerateFiles(texRoot, "*.png", SearchOption.AllDirectories)
                     .Concat(Directory.EnumerateFiles(texRoot, "*.hdr", SearchOption.AllDirectories))) {
            var assetPath = Path.GetRelativePath(root, imagePath).Replace(Path.DirectorySeparatorChar, '/');
            // Both extensions are four characters long, so this strips either one:
            // "SummerCamp/T/Rock.hdr" becomes "SummerCamp/T/Rock".
            var key = assetPath[..^".png".Length];
            var ddsPath = Path.ChangeExtension(imagePath, ".dds");
            UTexture2D? tex;
            UTextureCube? cube = null;
            try {
                var exports = provider.LoadPackage(key).GetExports().ToList();
                tex = exports.OfType<UTexture2D>().FirstOrDefault();
                cube = exports.OfType<UTextureCube>().FirstOrDefault();
            } catch { tex = null; }
            if (tex is null && cube is not null) {
                if (WriteCube(cube, ddsPath)) written++; else skipped++;
                continue;
            }
            if (tex is null) {
                skipped++;
                continue;
            }
            var props = JObject.Parse(JsonConvert.SerializeObject(tex))["Properties"];
            var ax = props?["AddressX"]?.ToString() ?? "TA_Wrap";
            var ay = props?["AddressY"]?.ToString() ?? "TA_Wrap";
            // Only textures where either axis differs from TA_Wrap are recorded; the sorted
            // dictionary keeps the JSON key order stable between runs.
            if (ax != "TA_Wrap" || ay != "TA_Wrap") texAddr[key] = new[] { ax, ay };
            var fmt = tex.Format.ToString();
            formats[fmt] = formats.GetValueOrDefault(fmt) + 1;
            if (Write(tex, ddsPath)) written++; else skipped++;
        }
        // Written whenever SummerCamp exists, as an empty object if nothing was recorded.
        File.WriteAllText(Path.Combine(root, "texture_address.json"), JsonConvert.SerializeObject(texAddr, Formatting.Indented));
        Console.WriteLine($"dds: {written} written, {skipped} skipped; formats {string.Join(", ", formats.OrderByDescending(f => f.Value).Select(f => $"{f.Key} {f.Value}"))}");
        return (written, skipped);
    }

    /// <summary>
    /// Maps the engine pixel format to a DXGI format code, choosing the sRGB variant where one
    /// exists; null means the format is unsupported and the caller counts the texture as skipped.
    /// </summary>
    static uint? Dxgi(EPixelFormat f, bool srgb) => f switch {
        EPixelFormat.PF_DXT1 => srgb ? 72u : 71,
        EPixelFormat.PF_DXT3 => srgb ? 75u : 74,
        EPixelFormat.PF_DXT5 => srgb ? 78u : 77,
        EPixelFormat.PF_BC4 => 80,
        EPixelFormat.PF_BC5 => 83,
        EPixelFormat.PF_B8G8R8A8 => srgb ? 91u : 87,
        EPixelFormat.PF_FloatRGBA => 10,
        EPixelFormat.PF_G8 => 61,
        EPixelFormat.PF_BC7 => srgb ? 99u : 98,
        _ => null,
    };

    static bool Write(UTexture2D tex, string path) {
        var pd = tex.PlatformData;
        uint? dxgi = pd is null ? null : Dxgi(tex.Format, tex.SRGB);
        if (dxgi is null) return false;
        // Mips are taken from the top until the first one without data, so a chain with a missing
        // level is cut there and the header's mip count matches what is written.
        var mips = pd!.Mips.TakeWhile(m => m.BulkData?.Data is { Length: > 0 }).ToList();
        if (mips.Count == 0) return false;
        using var o = new BinaryWriter(File.Create(path));
        o.Write(0x20534444u);
        o.Write(124u);
        o.Write(0x000A1007u);
        // The DDS header stores height before width.
        o.Write((uint)mips[0].SizeY);
        o.Write((uint)mips[0].SizeX);
        // Linear size is the byte length of the top mip only.
        o.Write((uint)mips[0].BulkData.Data.Length);
        o.Write(0u); o.Write((uint)mips.Count);
        for (int i = 0; i < 11; i++) o.Write(0u);
        o.Write(32u);  // DDS_PIXELFORMAT dwSize
        o.Write(4u);
        // FourCC "DX10" together with the FourCC flag above tells readers that the extended header
        // carrying the DXGI format follows.
        o.Write(0x30315844u);
        for (int i = 0; i < 5; i++) o.Write(0u);
        o.Write(0x401008u);  // DDSCAPS_TEXTURE|MIPMAP|COMPLEX
        for (int i = 0; i < 4; i++) o.Write(0u);
        o.Write(dxgi.Value);
        o.Write(3u);    // D3D10_RESOURCE_DIMENSION_TEXTURE2D
        o.Write(0u);
        o.Write(1u);
        o.Write(0u);
        // Mip payloads follow back to back, largest first, with no padding.
        foreach (var mip in mips) o.Write(mip.BulkData.Data);
        return true;
    }

    static bool WriteCube(UTextureCube cube, string path) {
        var pd = cube.PlatformData;
        uint? dxgi = pd is null ? null : Dxgi(cube.Format, cube.SRGB);
        if (dxgi is null) return false;
        var mips = pd!.Mips.TakeWhile(m => m.BulkData?.Data is { Length: > 0 }).ToList();
        // Each mip's data is treated as six equal face slices, so a length not divisible by six is
        // rejected.
        if (mips.Count == 0 || mips.Any(m => m.BulkData.Data.Length % 6 != 0)) return false;
        using var o = new BinaryWriter(File.Create(path));
        o.Write(0x20534444u);
        o.Write(124u);
        o.Write(0x000A1007u);
        o.Write((uint)mips[0].SizeY);
        o.Write((uint)mips[0].SizeX);
        o.Write((uint)(mips[0].BulkData.Data.Length / 6));
        o.Write(0u); o.Write((uint)mips.Count);
        for (int i = 0; i < 11; i++) o.Write(0u);
        o.Write(32u); o.Write(4u);
        o.Write(0x30315844u);
        for (int i = 0; i < 5; i++) o.Write(0u);
        o.Write(0x401008u);  // DDSCAPS_TEXTURE|MIPMAP|COMPLEX
        o.Write(0xFE00u);    // DDSCAPS2_CUBEMAP with all six faces
        for (int i = 0; i < 3; i++) o.Write(0u);
        o.Write(dxgi.Value);
        o.Write(3u); o.Write(4u);  // misc_flag 4
        o.Write(1u); o.Write(0u);  // arraySize 1: one cube, its six faces implied by the cube flag
        // Output is face-major: every mip of face 0, then every mip of face 1, and so on. For a
        // 64x64 BC1 top mip of 12288 bytes, n is 2048 and face 2 starts at offset 4096.
        for (int face = 0; face < 6; face++)
            foreach (var mip in mips) {
                var d = mip.BulkData.Data; int n = d.Length / 6;
                o.Write(d, face * n, n);
            }
        return true;
    }
}
