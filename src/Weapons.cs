/*
 * Collects weapon data from the game's blueprint classes and writes it to weapons.json. All takes
 * a list of package paths, loads each generated class, and gathers its WeaponClass and
 * AllowedWeaponClasses paths without duplicates. It then loads each weapon class and reads its
 * properties from class default objects through ClassValue, which walks parent classes. The result
 * is kept in a static cache. Write calls All, passes each weapon's mesh and thumbnail texture to
 * the caller's queue, and serializes one row per weapon.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse_Conversion.Exporters;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

static class Weapons
{
    /// <summary>
    /// Null means the list has not been built yet. Once it is set, All returns it for any later
    /// provider and path list, because the arguments are not compared.
    /// </summary>
    static List<Weapon> cache;

    /// <summary>Reads a property from the class default object, walking up the parent classes.</summary>
    static T ClassValue<T>(UStruct cls, string name)
    {
        // The walk starts at the given class, so a child's value wins over a parent's.
        // Non-blueprint classes are skipped, but the walk still moves past them to their parents.
        for (; cls is not null; cls = cls.SuperStruct?.Load<UStruct>())
            if (cls is UBlueprintGeneratedClass bp &&
                bp.ClassDefaultObject.Load() is { } cdo &&
                cdo.TryGetValue(out T v, name))
                return v;
        // Returned when no class in the chain has the property: null for reference types, zero for
        // numbers.
        return default;
    }

    /// <summary>
    /// Used for a component's StaticMesh, because a component may leave it unset and rely on its
    /// template. Returns default when no object in the chain has the property.
    /// </summary>
    static T Inherited<T>(UObject component, string name)
    {
        // the component itself first, then up the archetype chain
        for (var o = component; o is not null; o = o.Template?.Load())
            if (o.TryGetValue(out T v, name))
                return v;
        return default;
    }

    /// <summary>/SummerCamp/Content/... → /Game/... (the exporter expects a game path).</summary>
    static string GamePath(string objectPath) =>
        "/Game/" + Regex.Replace(objectPath.Split('.')[0].TrimStart('/'), "^(SummerCamp/Content|Game)/", "");

    public static List<Weapon> All(IFileProvider provider, IEnumerable<string> jasons)
    {
        // Because the cache is checked before anything is loaded, a cached list ignores the given
        // provider and paths.
        if (cache is not null)
            return cache;

        // While Build runs this is an empty list. If it throws outside the per-weapon try, the
        // cache is cleared, so a later call tries again.
        cache = [];
        static List<Weapon> Build(IFileProvider provider, IEnumerable<string> jasons)
        {
            var found = new List<Weapon>();
            var paths = new List<string>();
            foreach (var jason in jasons)
            {
                // Turns a package path into its generated class object, for example "/Game/X/BP_A"
                // becomes "/Game/X/BP_A.BP_A_C".
                var class_ = provider.LoadPackageObject<UBlueprintGeneratedClass>(jason + "." + jason.Split('/')[^1] + "_C");
                var weapon = ClassValue<FSoftObjectPath>(class_, "WeaponClass").AssetPathName.Text;

                // WeaponClass comes first, then the allowed classes, in the order they were first
                // seen. Empty names, "None" and repeats are dropped. A failure in this first loop
                // is not caught here, so it ends the whole build.
                foreach (var p in (new[] { weapon }).Concat(
                             (ClassValue<FSoftObjectPath[]>(class_, "AllowedWeaponClasses")
                              ?? []).Select(s => s.AssetPathName.Text)))
                    if (!string.IsNullOrEmpty(p) && p != "None" && !paths.Contains(p))
                        paths.Add(p);
            }

            // Each weapon is loaded inside its own try, so one bad class is logged and skipped
            // while the rest are still read.
            foreach (var path in paths)
                try
                {
                    UBlueprintGeneratedClass class_ = provider.LoadPackageObject<UBlueprintGeneratedClass>(path);

                    Attack AttackOf(string prop)
                    {
                        // Takes the first section whose AttackMontage loads. If no section does,
                        // section is null and all three montages are null.
                        var section = (ClassValue<FStructFallback[]>(class_, prop)
                                       ?? [])
                            .FirstOrDefault(s => s.GetOrDefault<FPackageIndex>("AttackMontage")?.Load<UAnimMontage>() is { });
                        var attack = MontageAt("AttackMontage");
                        var recoil = MontageAt("RecoilMontage");
                        var impact = MontageAt("ImpactMontage");
                        // If the attack montage yields no sequence name, its path is also blanked,
                        // so the path and the take are either both set or both empty.
                        var take = TakeNames(attack).FirstOrDefault();
                        return new Attack(attack is null || take is null ? "" : GamePath(attack.GetPathName()),
                            take ?? "",
                            recoil is null ? "" : GamePath(recoil.GetPathName()),
                            TakeNames(recoil),
                            impact is null ? "" : GamePath(impact.GetPathName()),
                            TakeNames(impact));

                        UAnimMontage? MontageAt(string name)
                        {
                            if (section is null)
                                return null;
                            return section.GetOrDefault<FPackageIndex>(name)?.Load<UAnimMontage>();
                        }
                    }

                    var light = AttackOf("NeutralAttack");   // the light combo
                    var heavy = AttackOf("ForwardAttack");   // the heavy ("forward") combo
                    // Null when the class has no ItemMesh3P component or that component has no
                    // static mesh.
                    var mesh = ClassValue<FPackageIndex>(class_, "ItemMesh3P")?.Load()
                        is { } meshComponent ? Inherited<FPackageIndex>(meshComponent, "StaticMesh")?.Load<UStaticMesh>() : null;

                    // May be null. Each stat then falls back to the default written beside it.
                    FStructFallback? stats = ClassValue<FStructFallback>(class_, "WeaponStats");
                    UObject? idle = ClassValue<FPackageIndex>(class_, "CombatIdleAsset")?.Load();

                    // The name falls back to the class name. The thumbnail path drops the object
                    // suffix and is rewritten into the SummerCamp/Content form, for example
                    // "/Game/UI/T_A.T_A" becomes "SummerCamp/Content/UI/T_A".
                    found.Add(new Weapon(
                        class_.Name,
                        ClassValue<FText>(class_, "FriendlyName")?.Text ?? class_.Name,
                        ClassValue<FPackageIndex>(class_, "ThumbnailImage")?.Load<UTexture2D>()?.GetPathName().Split('.')[0]
                            .TrimStart('/').Replace("Game/", "SummerCamp/Content/") ?? "",
                        mesh,
                        stats?.GetOrDefault<float>("Damage", 20) ?? 20,
                        ClassValue<FPackageIndex>(class_, "DefaultGrabKill")?.Name ?? "",
                        light,
                        heavy,
                        idle?.Name ?? "",
                        new JObject
                        {
                            ["StuckChance"] = stats?.GetOrDefault("StuckChance", 0) ?? 0,
                            ["StuckSurfaceTypes"] = new JArray(
                                (stats?.GetOrDefault("StuckSurfaceTypes", Array.Empty<FName>()) ?? [])
                                .Select(n => Regex.Match(n.Text, @"SurfaceType(\d+)")
                                    is { Success: true } m ? int.Parse(m.Groups[1].Value) : 0)),
                            ["MinimumSurfacePenetration"] = stats?.GetOrDefault("MinimumSurfacePenetration", 0f) ?? 0,
                            ["MaximumStuckAngle"] = stats?.GetOrDefault("MaximumStuckAngle", 15f) ?? 15f,
                            ["MaximumRecoilAngle"] = stats?.GetOrDefault("MaximumRecoilAngle", 35f) ?? 35f,
                        }));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"weapon {path}: {e.Message}");
                }

            Console.WriteLine($"weapons: {found.Count}");
            return found;
        }
        // Clearing the cache on failure lets a later call build again, instead of returning the
        // empty placeholder list.
        try { cache = Build(provider, jasons); }
        catch { cache = null; throw; }
        return cache;
    }

    public static void Write(IFileProvider provider, string outDir, IEnumerable<string> jasons, Action<UObject> queue)
    {
        var rows = new JArray();
        foreach (var w in All(provider, jasons))
        {
            if (w.Mesh is not null) queue(w.Mesh);
            // Reverses the thumbnail conversion, so "SummerCamp/Content/UI/T_A" loads
            // "/Game/UI/T_A.T_A". A texture that fails to load is not queued, but its row still
            // names the .png.
            if (!string.IsNullOrEmpty(w.Image) && provider.TryLoadPackageObject<UTexture2D>(
                    w.Image.Replace("SummerCamp/Content/", "/Game/") + "." + w.Image.Split('/')[^1],
                    out var texture))
                queue(texture);

            rows.Add(new JObject
            {
                ["Class"] = w.Class,
                ["Name"] = w.Name,
                ["Image"] = string.IsNullOrEmpty(w.Image) ? "" : w.Image + ".png",
                ["Mesh"] = w.Mesh is null ? "" : new StaticMeshExporter(w.Mesh).SavePath + ".glb",
                ["Damage"] = w.Damage,
                ["DefaultGrabKill"] = w.DefaultGrabKill,
                ["LightTake"] = w.Light.Take,
                ["HeavyTake"] = w.Heavy.Take,
                ["LightRecoil"] = new JArray(w.Light.RecoilTakes),
                ["LightImpact"] = new JArray(w.Light.ImpactTakes),
                ["HeavyRecoil"] = new JArray(w.Heavy.RecoilTakes),
                ["HeavyImpact"] = new JArray(w.Heavy.ImpactTakes),
                ["Stuck"] = w.Stuck,
                ["CombatIdle"] = w.CombatIdle,
            });
        }

        // Replaces any existing weapons.json in outDir.
        File.WriteAllText(Path.Combine(outDir, "weapons.json"), rows.ToString());
    }

    /// <summary>
    /// Returns the sequence names of every segment of every slot track, in track order. Segments
    /// that do not load as a UAnimSequence are skipped. A null montage gives an empty array.
    /// </summary>
    internal static string[] TakeNames(UAnimMontage? m)
    {
        return m?.SlotAnimTracks?.SelectMany(s => s.AnimTrack.AnimSegments ?? [])
            .Select(s => s.AnimReference.TryLoad<UAnimSequence>(out var seq) ? seq?.Name : null)
            .OfType<string>().ToArray() ?? [];
    }
}
