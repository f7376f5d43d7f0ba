// Part of the CUE4Parse stand-in (stubs/CUE4Parse): engine version settings (only UE4.18 is read).
using CUE4Parse.UE4.Assets.Exports.Texture;

namespace CUE4Parse.UE4.Versions;

public enum EGame { GAME_UE4_18 }

public class VersionContainer
{
    public VersionContainer(EGame game, ETexturePlatform platform) { }
}
