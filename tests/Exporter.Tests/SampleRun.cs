using System.Reflection;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes the stand-in game install and runs the program on it once for the whole suite, as the
/// start command does.
/// </summary>
public sealed class SampleRun : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("exporter-").FullName;
    public string Game => Path.Combine(root, "game");
    public string Out => Path.Combine(root, "out");
    public string TuningFile => Path.Combine(root, "tuning.json");
    public readonly int Exit;

    public SampleRun()
    {
        Assembly.Load("SampleGame").EntryPoint!.Invoke(null, [new[] { Game }]);
        Exit = Main("--game", Game, "--out", Out, "--tuning", TuningFile);
    }

    /// <summary>The program's Main with these arguments.</summary>
    public static int Main(params string[] args) =>
        ((Task<int>)TinyGame.Call("Main", [args])!).GetAwaiter().GetResult();

    public string File(string rel) => Path.Combine(Out, rel);
    public JToken Json(string rel) => JToken.Parse(System.IO.File.ReadAllText(File(rel)));

    public void Dispose() => Directory.Delete(root, true);
}

[CollectionDefinition("sample")]
public class SampleCollection : ICollectionFixture<SampleRun>;
