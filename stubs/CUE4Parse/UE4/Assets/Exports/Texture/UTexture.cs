// Part of the CUE4Parse stand-in (stubs/CUE4Parse): textures; pixels from the dump's typed key
// "PlatformData": {"PixelFormat", "Mips": [{"SizeX", "SizeY", "Data": base64}]}.
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets.Exports.Texture;

/// <summary>
/// This stub lists a subset of the library's formats, and from PF_FloatRGB on their numeric values
/// differ; a dump naming another format reads as PF_Unknown.
/// </summary>
public enum EPixelFormat
{
    PF_Unknown, PF_A32B32G32R32F, PF_B8G8R8A8, PF_G8, PF_G16, PF_DXT1, PF_DXT3, PF_DXT5,
    PF_FloatRGB, PF_FloatRGBA, PF_R8G8B8A8, PF_BC4, PF_BC5, PF_BC6H, PF_BC7,
}

public enum ETexturePlatform { DesktopMobile }

public class UTexture : UObject
{
    FTexturePlatformData _platformData;

    public bool SRGB => GetOrDefault("SRGB", true);
    public FTexturePlatformData PlatformData => _platformData ??= FTexturePlatformData.Read(Json["PlatformData"] as JObject);
    public EPixelFormat Format => PlatformData?.PixelFormat ?? EPixelFormat.PF_Unknown;
}

public class UTexture2D : UTexture { }

/// <summary>A cube's mips hold the six faces one after another.</summary>
public class UTextureCube : UTexture { }

public class FTexturePlatformData
{
    public FTexture2DMipMap[] Mips = [];
    internal EPixelFormat PixelFormat;

    internal static FTexturePlatformData Read(JObject json) => json is null ? null : new()
    {
        PixelFormat = Enum.TryParse<EPixelFormat>((string)json["PixelFormat"], out var format) ? format : EPixelFormat.PF_Unknown,
        Mips = (json["Mips"] as JArray ?? []).Select(m => new FTexture2DMipMap
        {
            SizeX = (int?)m["SizeX"] ?? 0,
            SizeY = (int?)m["SizeY"] ?? 0,
            BulkData = m["Data"] is { Type: JTokenType.String } data ? new FByteBulkData { Data = Convert.FromBase64String((string)data) } : null,
        }).ToArray(),
    };
}

public class FTexture2DMipMap
{
    public int SizeX;
    public int SizeY;
    public FByteBulkData BulkData;
}

public class FByteBulkData
{
    public byte[] Data;
}
