/// <summary>Program.CheckGameFolder: what is wrong with a --game folder, or nothing.</summary>
public class GameFolderRuleTests
{
    const string Map = "SummerCamp/Content/Maps/CrystalLake_Small/CrystalLake_Small.umap", Pak = "SummerCamp/Content/Paks/Main.pak";

    /// <summary>
    /// Each row creates its listed files empty and expects CheckGameFolder to return a message
    /// containing the given fragment, or null when the folder is usable.
    /// </summary>
    [Theory]
    [InlineData("no SummerCamp folder", "Other/readme.txt")]
    [InlineData("has no extracted game content", "SummerCamp/Config/DefaultGame.ini", "SummerCamp/Content/Paks/readme.txt")]
    [InlineData("is a stock install", Pak)]
    [InlineData(null, Map)]
    [InlineData(null, Map, Pak)]   // the map wins over paks
    public void NamesTheFoldersProblem(string problem, params string[] files)
    {
        using var g = new TinyGame(files.Select(f => (f, "")).ToArray());
        var got = (string)TinyGame.Call("CheckGameFolder", g.Dir);
        // Contains pins only a fragment of the message, so the rest of the wording can change.
        if (problem is null) Assert.Null(got);
        else Assert.Contains(problem, got);
    }
}
