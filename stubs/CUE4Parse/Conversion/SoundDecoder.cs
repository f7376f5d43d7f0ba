// Part of the CUE4Parse stand-in (stubs/CUE4Parse): hands back a sound wave's encoded audio from the dump.
using CUE4Parse.UE4.Assets.Exports.Sound;

namespace CUE4Parse_Conversion.Sounds;

public static class SoundDecoder
{
    // format: the dump's "Format" ("OGG", "WAV"...); data: its base64 "Data", null when absent.
    public static void Decode(USoundWave wave, bool shouldDecompress, out string format, out byte[] data)
    {
        format = (string)wave.Json["Format"];
        data = wave.Json["Data"] is { Type: Newtonsoft.Json.Linq.JTokenType.String } d ? Convert.FromBase64String((string)d) : null;
    }
}
