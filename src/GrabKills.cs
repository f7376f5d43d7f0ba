/*
 * Collects the grab kills listed on the kill-select widget's default object and writes some of
 * their fields to JSON. All reads the widget's NonWeaponGrabKills and WeaponGrabKills arrays in
 * that order. It passes each entry to Resolve, which loads the kill blueprint's default object and
 * its context-kill component to build one GrabKill. Results go into a static cache shared by All
 * and Write, so the package is read at most once per process.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

internal record GrabKill(string Class, string Path, string Weapon, string KillName, string Name, string Description, string Icon, string His, string HisTake, string Hers, string HersTake);

internal static class GrabKills {
    private static List<GrabKill> cache;

    public static List<GrabKill> All(IFileProvider provider) {
        if (cache != null) return cache;
        // The cache is assigned before loading, so any later call returns this list even if this
        // pass stops early.
        cache = [];
        var cdo = provider.LoadPackage("SummerCamp/Content/UI/Menu/Character/Killer/Kill_Select_Widget").GetExports()
            .FirstOrDefault(e => e.Name.StartsWith("Default__"));
        foreach (var array in new[] { "NonWeaponGrabKills", "WeaponGrabKills" }) {
            // A missing default object or array yields no entries, and a failing entry is logged
            // and skipped without stopping the rest.
            foreach (var k in cdo?.GetOrDefault(array, Array.Empty<FPackageIndex>()) ?? Array.Empty<FPackageIndex>()) {
                try {
                    var g = Resolve(provider, k);
                    if (g != null) cache.Add(g);
                } catch (Exception e) { Console.WriteLine($"grab kill {k.Name}: {e.Message}"); }
            }
        }
        Console.WriteLine($"grab kills: {cache.Count}");
        return cache;
    }

    /// <summary>
    /// Keeps the text before the first dot, drops leading slashes and one SummerCamp/Content/ or
    /// Game/ prefix, then prepends /Game/; SummerCamp/Content/Anim/M.M becomes /Game/Anim/M.
    /// </summary>
    private static string GamePath(string objectPath) => "/Game/" + System.Text.RegularExpressions.Regex.Replace(objectPath.Split('.')[0].TrimStart('/'), "^(SummerCamp/Content|Game)/", "");

    private static GrabKill Resolve(IFileProvider provider, FPackageIndex k) {
        var bp = k.Load<UBlueprintGeneratedClass>();
        var cdo = bp?.ClassDefaultObject.Load();
        if (cdo == null) return null;
        var classPath = bp.GetPathName().Split('.')[0].TrimStart('/');
        var component = Obj("ContextKillComponent");
        // The interactor's (the killer's) montage fills the His fields and the victim's fills the Hers fields.
        var his = Montage("InteractorSpecialClass");
        var her = Montage("VictimSpecialClass");
        // A kill lacking either side's animation is dropped rather than returned half-filled.
        if (her == null || his == null) { Console.WriteLine($"grab kill {bp.Name}: no montages"); return null; }
        var w = cdo.GetOrDefault("WeaponClass", new FSoftObjectPath()).AssetPathName.Text;
        // Keeps only the text after the last dot, so /Game/W/Axe.Axe_C gives Axe_C; an unset or
        // None path gives an empty string.
        w = string.IsNullOrEmpty(w) || w == "None" ? "" : w.Split('.')[^1];
        var info = component?.GetOrDefault<FPackageIndex>("KillInfo")?.Load<UBlueprintGeneratedClass>()?.ClassDefaultObject.Load();
        var icon = cdo.GetOrDefault<FPackageIndex>("ContextKillHUDIcon")?.Load<UTexture2D>();
        return new GrabKill(bp.Name, classPath, w,
            Str(info, "KillName") ?? bp.Name,
            cdo.GetOrDefault<CUE4Parse.UE4.Objects.Core.i18N.FText>("FriendlyName")?.Text ?? "",
            cdo.GetOrDefault<CUE4Parse.UE4.Objects.Core.i18N.FText>("Description")?.Text ?? "",
            icon?.Name ?? "",
            his.Value.Item1, his.Value.Item2, her.Value.Item1, her.Value.Item2);

        UObject Obj(string name) =>
            cdo.GetOrDefault<FPackageIndex>(name)?.Load();

        (string, string)? Montage(string prop) {
            var specialCdo = component?.GetOrDefault<FPackageIndex>(prop)?.Load<UBlueprintGeneratedClass>()?.ClassDefaultObject.Load();
            if (specialCdo == null) return null;
            var montage = specialCdo.GetOrDefault<FPackageIndex>("ContextMontage")?.Load<UAnimMontage>();
            if (montage == null) return null;
            // Scans every slot track's segments in order and takes the first animation sequence
            // that loads, skipping references that fail to load.
            var anim = montage.SlotAnimTracks?.SelectMany(s => s.AnimTrack.AnimSegments ?? [])
                .Select(s => s.AnimReference.TryLoad<UAnimSequence>(out var q) ? q : null)
                .FirstOrDefault(q => q != null)?.Name;
            // Returning null when nothing loads makes Resolve drop the whole kill.
            return anim == null ? null : (GamePath(montage.GetPathName()), anim);
        }
    }

    private static string Str(UObject o, string name) {
        if (o == null) return null;
        // Only the first property with that name is read; strings, names and texts yield their
        // text, and any other value yields its ToString result.
        foreach (var p in o.Properties) if (p.Name.Text == name) return p.Tag?.GenericValue switch {
            string s => s, FName f => f.Text, CUE4Parse.UE4.Objects.Core.i18N.FText t => t.Text, var v => v?.ToString(),
        };
        return null;
    }

    public static void Write(IFileProvider provider, string outDir) {
        var arr = new JArray();
        // Path, His and Hers are not written; only the listed fields reach the file.
        foreach (var g in All(provider))
            arr.Add(new JObject {
                ["Class"] = g.Class, ["Weapon"] = g.Weapon, ["KillName"] = g.KillName, ["Name"] = g.Name, ["Description"] = g.Description,
                ["Icon"] = g.Icon, ["HisTake"] = g.HisTake, ["HersTake"] = g.HersTake,
            });
        // Overwrites any existing grab_kills.json in the output folder.
        File.WriteAllText(Path.Combine(outDir, "grab_kills.json"), arr.ToString());
    }
}
