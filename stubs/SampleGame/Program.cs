// The stand-in for the game install (stubs/SampleGame): `dotnet run --project stubs/SampleGame -- <folder>`
// writes a small game folder with every package the exporter names, for the exporter to run on.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: SampleGame <folder>");
    return 1;
}
string root = args[0];
Game.Build(root);
Game.WritePackages(root);
Console.WriteLine($"sample game written to {root}");
return 0;

static partial class Game
{
    /// <summary>Fills the packages and loose files; each part of the sample is one method.</summary>
    public static void Build(string root)
    {
        Assets(root);
        Tuning(root);
        Levels(root);
        Lighting(root);
        Characters(root);
        Classes(root);
        Sounds(root);
        Ui(root);
    }
}
