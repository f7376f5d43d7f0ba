using System.Reflection;
using System.Text.RegularExpressions;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Versions;
using Newtonsoft.Json.Linq;

/// <summary>
/// A tiny game folder for tests of the rules: each file is a path below the folder and its text.
/// A dump "SummerCamp/Content/X/Y.json" also gets an empty Y.uasset (unless Y.umap is among the
/// files), and in dumps a string "@X/Y.3 Name" stands for a reference to export 3 of /Game/X/Y
/// named Name ("@X/Y": export 0, named Y). Provider is built over SummerCamp as Main builds it.
/// </summary>
public sealed class TinyGame : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory("tiny-").FullName;
    DefaultFileProvider provider;

    public TinyGame(params (string Path, string Text)[] files)
    {
        foreach (var (rel, text) in files)
        {
            var path = Path.Combine(Dir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            bool dump = rel.StartsWith("SummerCamp/Content/") && rel.EndsWith(".json");
            File.WriteAllText(path, dump ? Expand(JToken.Parse(text)).ToString() : text);
            if (dump && !files.Any(f => f.Path == rel[..^5] + ".umap"))
                File.WriteAllBytes(Path.ChangeExtension(path, ".uasset"), []);
        }
    }

    static JToken Expand(JToken t)
    {
        foreach (var v in ((JContainer)t).DescendantsAndSelf().OfType<JValue>().Where(v => v.Value is string s && s.StartsWith('@')).ToList())
        {
            var m = Regex.Match((string)v.Value!, @"^@([^ .]+)(?:\.(\d+))?(?: (.+))?$");
            v.Replace(new JObject
            {
                ["ObjectName"] = $"Object'{(m.Groups[3].Success ? m.Groups[3].Value : m.Groups[1].Value.Split('/')[^1])}'",
                ["ObjectPath"] = $"/Game/{m.Groups[1].Value}.{(m.Groups[2].Success ? m.Groups[2].Value : "0")}",
            });
        }
        return t;
    }

    public DefaultFileProvider Provider
    {
        get
        {
            if (provider is null)
            {
                provider = new DefaultFileProvider(new DirectoryInfo(Path.Combine(Dir, "SummerCamp")), SearchOption.AllDirectories,
                    new VersionContainer(EGame.GAME_UE4_18, ETexturePlatform.DesktopMobile), StringComparer.OrdinalIgnoreCase);
                provider.Initialize();
                provider.Mount();
            }
            return provider;
        }
    }

    /// <summary>A private static method of Program, by reflection.</summary>
    public static object Call(string method, params object[] args) =>
        typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);

    public void Dispose() => Directory.Delete(Dir, true);
}
