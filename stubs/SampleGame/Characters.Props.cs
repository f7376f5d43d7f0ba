// Part of the stand-in for the game install (stubs/SampleGame): the animated props (Mvp.TentMesh,
// CarMesh, TrapMesh, PlacedKillProps), each a tiny skeletal mesh on its own two-bone skeleton, with
// their animations.
using Newtonsoft.Json.Linq;

static partial class Game
{
    /// <summary>A prop's skeletal mesh on a skeleton of its own beside it (or the skeleton another part gave the mesh).</summary>
    static Exp PropMesh(string path)
    {
        string dir = path[..path.LastIndexOf('/')], name = path.Split('/')[^1];
        return P(path).Exports.Count > 0 ? P(path).Main("SkeletalMesh")
            : SkMesh(path, Skeleton(path + "_Skeleton", PropBones), [MatInst($"{dir}/Materials/MI_{name}")], null, 30);
    }

    /// <summary>The export a reference of the dump points at.</summary>
    static Exp Resolve(JToken reference)
    {
        string path = reference["ObjectPath"].ToString();
        int dot = path.LastIndexOf('.');
        return P(path[..dot]).Exports[int.Parse(path[(dot + 1)..])];
    }

    static void PropAnims()
    {
        foreach (var (mesh, anims) in new[] { (Mvp.TentMesh, Mvp.TentAnims), (Mvp.CarMesh, Mvp.CarAnims), (Mvp.TrapMesh, Mvp.TrapAnims) }
                     .Concat(Mvp.PlacedKillProps.Select(p => (p.Item1, new[] { p.Item2 }))))
        {
            var skeleton = Resolve(PropMesh(mesh).Props["Skeleton"]);
            foreach (var anim in anims) Seq(anim, skeleton, 3, false);
        }
    }
}
