// Part of the CUE4Parse stand-in (stubs/CUE4Parse): one file of the game folder.
namespace CUE4Parse.FileProvider.Objects;

public class GameFile
{
    internal readonly string Path;
    internal readonly string FullPath;

    internal GameFile(string path, string fullPath) { Path = path; FullPath = fullPath; }

    public byte[] Read() => File.ReadAllBytes(FullPath);
}
