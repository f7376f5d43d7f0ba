// Part of the CUE4Parse stand-in (stubs/CUE4Parse): PNG and Radiance HDR encoders for texture export.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace CUE4Parse_Conversion.Exporters;

internal static class ImageWriter
{
    // 8-bit PNG: 4 channels = RGBA (color type 6), 1 channel = grayscale (color type 0).
    public static byte[] Png(int width, int height, int channels, byte[] pixels)
    {
        int stride = width * channels;
        var raw = new MemoryStream();
        using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
            for (int y = 0; y < height; y++)
            {
                zlib.WriteByte(0); // filter: none
                zlib.Write(pixels, y * stride, stride);
            }
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = (byte)(channels == 4 ? 6 : 0);

        var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        Span<byte> word = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
        png.Write(word);
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        png.Write(typeBytes);
        png.Write(data);
        BinaryPrimitives.WriteUInt32BigEndian(word, ~Crc(Crc(0xFFFFFFFFu, typeBytes), data));
        png.Write(word);
    }

    private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++)
            c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    private static uint Crc(uint crc, byte[] data)
    {
        foreach (byte b in data)
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc;
    }

    // Radiance RGBE from half-float RGBA texels (alpha dropped), flat (uncompressed) scanlines, top row first.
    public static byte[] Hdr(int width, int height, byte[] halves)
    {
        var hdr = new MemoryStream();
        hdr.Write(Encoding.ASCII.GetBytes($"#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y {height} +X {width}\n"));
        for (int i = 0; i < width * height; i++)
        {
            float r = Math.Max(0f, (float)BitConverter.ToHalf(halves, i * 8)),
                  g = Math.Max(0f, (float)BitConverter.ToHalf(halves, i * 8 + 2)),
                  b = Math.Max(0f, (float)BitConverter.ToHalf(halves, i * 8 + 4));
            float v = Math.Max(r, Math.Max(g, b));
            if (v < 1e-32f)
            {
                hdr.Write([0, 0, 0, 0]);
                continue;
            }
            int e = Math.ILogB(v) + 1; // v = m * 2^e with m in [0.5, 1)
            float scale = MathF.ScaleB(256f, -e);
            hdr.Write([(byte)(r * scale), (byte)(g * scale), (byte)(b * scale), (byte)(e + 128)]);
        }
        return hdr.ToArray();
    }
}
