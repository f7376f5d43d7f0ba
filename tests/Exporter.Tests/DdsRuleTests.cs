/*
 * Builds a small game of four texture packages and five images, runs DdsExporter.WriteAll over it,
 * and reads each written .dds back: eight header fields at fixed offsets, then the pixel bytes
 * after the 148-byte header. The cases are an sRGB 8-bit texture whose last mip has no data, a
 * linear DXT5 texture with a clamp mode, a float cube with two mips, a format that gets no .dds,
 * and an image with no package.
 */
using Newtonsoft.Json.Linq;

/// <summary>DdsExporter.WriteAll: a .dds beside each .png/.hdr from its texture package, with the
/// DXGI format, the stored mip chain, cube faces face-major, and the non-wrap address modes.</summary>
public class DdsRuleTests
{
    /// <summary>
    /// Yields n consecutive byte values, so Bytes(101, 8) is 101 to 108 and each mip's data can be
    /// told apart.
    /// </summary>
    static byte[] Bytes(int from, int n) => Enumerable.Range(from, n).Select(i => (byte)i).ToArray();

    [Fact]
    public void TexturesBecomeDdsWithTheirFormatMipsAndFaces()
    {
        string T(string name, string type, string format, string mips, string props = "{}") =>
            $$$"""[{"Type":"{{{type}}}","Name":"{{{name}}}","Properties":{{{props}}},"PlatformData":{"PixelFormat":"{{{format}}}","Mips":[{{{mips}}}]}}]""";
        // A null data leaves out the Data key entirely, which is how T_A's third mip has no stored
        // bytes.
        string Mip(int x, int y, byte[] data) => $$"""{"SizeX":{{x}},"SizeY":{{y}}{{(data is null ? "" : $",\"Data\":\"{Convert.ToBase64String(data)}\"")}}}""";
        using var g = new TinyGame(
            // sRGB 8-bit, two stored mips then one without data
            ("SummerCamp/Content/Tex/T_A.json", T("T_A", "Texture2D", "PF_B8G8R8A8", $"{Mip(4, 2, Bytes(1, 32))},{Mip(2, 1, Bytes(101, 8))},{Mip(1, 1, null)}")),
            ("SummerCamp/Content/Tex/T_Lin.json", T("T_Lin", "Texture2D", "PF_DXT5", Mip(4, 4, Bytes(1, 16)), """{"SRGB":false,"AddressX":"TA_Clamp"}""")),
            // six faces a mip, one after another
            ("SummerCamp/Content/Tex/T_Cube.json", T("T_Cube", "TextureCube", "PF_FloatRGBA", $"{Mip(1, 1, Bytes(0, 48))},{Mip(1, 1, Bytes(100, 48))}")),
            ("SummerCamp/Content/Tex/T_Bad.json", T("T_Bad", "Texture2D", "PF_A32B32G32R32F", Mip(1, 1, Bytes(0, 16)))),
            ("SummerCamp/Content/Tex/T_A.png", ""), ("SummerCamp/Content/Tex/T_Lin.png", ""), ("SummerCamp/Content/Tex/T_Cube.hdr", ""),
            ("SummerCamp/Content/Tex/T_Bad.png", ""), ("SummerCamp/Content/Tex/T_Gone.png", ""));

        // The expected pair is three converted textures and two images left without a .dds: T_Bad,
        // checked below, and T_Gone, which has no package JSON.
        Assert.Equal((3, 2), DdsExporter.WriteAll(g.Provider, g.Dir));

        (uint[] Fields, byte[] Data) Dds(string name)
        {
            var b = File.ReadAllBytes(Path.Combine(g.Dir, "SummerCamp/Content/Tex", name + ".dds"));
            // Joins bytes 0 to 4 (magic) and 84 to 88 (the four-character code) into one string to
            // check both at once.
            Assert.Equal("DDS DX10", System.Text.Encoding.ASCII.GetString([.. b[..4], .. b[84..88]]));
            // height, width, linear size, mips, caps2, DXGI format, misc flag, array size
            return (new[] { 12, 16, 20, 28, 112, 128, 136, 140 }.Select(o => BitConverter.ToUInt32(b, o)).ToArray(), b[148..]);
        }
        var (a, lin, cube) = (Dds("T_A"), Dds("T_Lin"), Dds("T_Cube"));
        // 4x2 texels of 4 bytes give linear size 32; the dataless third mip is dropped, so the
        // count is 2; DXGI 91 is B8G8R8A8_UNORM_SRGB.
        Assert.Equal([2u, 4, 32, 2, 0, 91, 0, 1], a.Fields);
        Assert.Equal([.. Bytes(1, 32), .. Bytes(101, 8)], a.Data);
        // One DXT5 block covers 4x4 texels in 16 bytes; with SRGB false the format is 77,
        // BC3_UNORM.
        Assert.Equal([4u, 4, 16, 1, 0, 77, 0, 1], lin.Fields);
        Assert.Equal(Bytes(1, 16), lin.Data);
        // Each mip is one RGBA16F texel of 8 bytes; caps2 0xFE00 flags a cubemap with all six
        // faces, DXGI 10 is R16G16B16A16_FLOAT, and misc flag 4 marks a texture cube.
        Assert.Equal([1u, 1, 8, 2, 0xFE00, 10, 4, 1], cube.Fields);
        // Each 48-byte input mip holds six 8-byte faces; the output is face-major, so face 1 is
        // bytes 8 to 15 of mip 0, then 108 to 115 of mip 1.
        Assert.Equal(Enumerable.Range(0, 6).SelectMany(f => Bytes(8 * f, 8).Concat(Bytes(100 + 8 * f, 8))), cube.Data);
        Assert.False(File.Exists(Path.Combine(g.Dir, "SummerCamp/Content/Tex/T_Bad.dds")));
        // Only T_Lin is listed, keyed by path without extension, so textures whose modes are all
        // TA_Wrap get no entry; Y keeps its TA_Wrap default.
        Assert.Equal("""{"SummerCamp/Content/Tex/T_Lin":["TA_Clamp","TA_Wrap"]}""",
            JToken.Parse(File.ReadAllText(Path.Combine(g.Dir, "texture_address.json"))).ToString(Newtonsoft.Json.Formatting.None));
    }
}
