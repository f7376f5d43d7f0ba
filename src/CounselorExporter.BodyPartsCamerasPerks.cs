/*
 * Builds JSON descriptions of counselor body parts, dynamic cameras and perks from cooked game
 * assets that are read through the shared `provider`. Referenced assets are handed to helper
 * methods such as `TexturePath`, `QueueMesh` and `Texture`, and `BodyParts` threads its queue
 * callback through them. `BodyParts` and `DynamicCameras` both follow a class's super-struct
 * chain, though in opposite orders, so that values from derived classes take precedence.
 * `ExportPerks` scans the perk blueprint folder and writes `perks.json` into `outDir`, while
 * `Emotes` and `EmoteMontages` enumerate emote blueprints lazily.
 */
using System.Text.Json;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse_Conversion.UEFormat.Exports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

partial class CounselorExporter
{
    JObject BodyParts(UStruct cls, Action<UObject> queue)
    {
        // gore mask default textures
        foreach (var p in new[] { "/Game/Characters/Counselors/Gore/DismembermentMasks/UV2_Gore_normal", "/Game/Characters/Counselors/Gore/DismembermentMasks/UV2_Gore_Colormask",
                                  "/Game/Characters/Counselors/Gore/Textures/gore_burn_RGB_mask_01",
                                  "/Game/Characters/Counselors/Gore/GoreCAps/gorecap_meat_D","/Game/Characters/Counselors/Gore/GoreCAps/gorecap_meat_AO","/Game/Characters/Counselors/Gore/GoreCAps/gorecap_meat_normal" })
            TexturePath(new JObject { ["AssetPathName"] = p }, queue);

        // Both maps are keyed by component export name and ignore case, so a component redeclared
        // in a subclass lands on the same entry as its base declaration.
        var partProps = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        var limbMeshes = new Dictionary<string, USkeletalMesh>(StringComparer.OrdinalIgnoreCase);
        // Inserting at index 0 orders the chain from the root base class down to `cls`; for Child
        // → Parent → Base this gives [Base, Parent, Child], so subclass values are applied last.
        var chain = new List<UStruct>();
        for (var c = cls; c != null; c = c.SuperStruct?.Load<UStruct>())
            chain.Insert(0, c);
        // Only blueprint-generated classes are scanned, and every export in each class's owning
        // package is checked for body-part components.
        foreach (var classExport in chain.OfType<UBlueprintGeneratedClass>())
        foreach (var export in classExport.Owner?.GetExports() ?? [])
        {
            if (export.ExportType != "SCCharacterBodyPartComponent") continue;
            // Properties are read by round-tripping the export through Newtonsoft serialization;
            // if no "Properties" object is present, an empty one is used.
            var props = JObject.Parse(JsonConvert.SerializeObject(export))["Properties"] as JObject ?? new JObject();
            // With Replace, an array in a subclass overwrites the inherited array rather than
            // being appended to it, and scalar values are overwritten by the later class.
            if (partProps.TryGetValue(export.Name, out var existing)) existing.Merge(props, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            else partProps[export.Name] = props;
            // A later class in the chain overwrites the limb mesh recorded for the same part name.
            if (export.GetOrDefault<FPackageIndex?>("SkeletalMesh")?.Load<USkeletalMesh>() is { } sm)
                limbMeshes[export.Name] = sm;
        }

        var dict = new JObject();
        foreach (var (name, p) in partProps)
        {
            var masks = new JObject();
            foreach (var w in p["CombatDamageGoreInfo"] as JArray ?? [])
            {
                // ObjectName has the form Type'Name', so splitting on apostrophes and taking the
                // second-to-last piece yields the name; "BlueprintGeneratedClass'Foo_C'" splits
                // into ["BlueprintGeneratedClass", "Foo_C", ""] and gives "Foo_C".
                var weaponType = w["WeaponType"]?["ObjectName"]?.ToString().Split('\'')[^2];
                // An entry is skipped when it has no weapon type or no resolvable blood mask; a
                // repeated weapon type keeps the last mask seen.
                if (weaponType != null && TexturePath(w["BloodMask"], queue) is { } bm) masks[weaponType] = bm;
            }
            dict[name] = new JObject {
                ["Parameter"] = p["TextureParameterName"],
                ["Mask"] = TexturePath(p["LimbUVTexture"], queue),
                ["WeaponMasks"] = masks,
                ["Elements"] = p["ParentMaterialElementIndices"] ?? new JArray(),
                ["BoneToHide"] = p["BoneToHide"],
                ["GoreCap"] = SkeletalMeshPath(p["ParentLimbGoreCap"], queue),
                ["GoreCapSocket"] = p["ParentLimbGoreCapSocket"],
                ["BloodEffect"] = p["ParentLimbBloodEffect"]?["AssetPathName"]?.ToString().Split('.')[^1] is { } be and not ("None" or "") ? be : null,
                ["EmitterSocket"] = p["ParentLimbEmitterSocket"],
                ["Limb"] = limbMeshes.TryGetValue(name, out var lm) ? QueueMesh(lm, queue) : null,
                ["LimbCap"] = StaticMeshPath(p["LimbGoreCap"], queue),
                ["MeshSwaps"] = SwapMeshes(p["MeshSwaps"], queue),
                ["LimbBodies"] = lm != null ? RagdollJson(lm) : null,
                ["LimbCapAt"] = lm != null && p["LimbGoreCapSocket"]?.ToString() is { } s and not "None" ? SocketJson(lm, s) : null
            };
        }
        // Returns null rather than an empty object when the class has no body-part components.
        return dict.Count > 0 ? dict : null;
    }

    static JObject DynamicCameras(UStruct cls)
    {
        // Unlike `BodyParts`, this chain runs from `cls` up toward its base, so the most-derived
        // blueprint comes first.
        var chain = new List<UBlueprintGeneratedClass>();
        for (var c = cls; c != null; c = c.SuperStruct?.Load<UStruct>())
            if (c is UBlueprintGeneratedClass bp) chain.Add(bp);

        // Because `TryAdd` keeps the first value and the chain starts at the most-derived class,
        // the nearest subclass's component override wins for each SCS variable name.
        var overrides = new Dictionary<string, UObject>(StringComparer.OrdinalIgnoreCase);
        foreach (var bp in chain)
            foreach (var rec in bp.InheritableComponentHandler?.Load()?.GetOrDefault<FStructFallback[]>("Records") ?? [])
                if (rec.GetOrDefault<FStructFallback?>("ComponentKey")?.GetOrDefault<FName>("SCSVariableName").Text is { } v
                    && rec.GetOrDefault<FPackageIndex?>("ComponentTemplate")?.Load() is { } t)
                    overrides.TryAdd(v, t);

        var result = new JObject();
        void Walk(FPackageIndex idx)
        {
            var node = idx.Load();
            if (node is null) return;
            var name = node.GetOrDefault<FName>("InternalVariableName").Text;
            var cdo = node.GetOrDefault<FPackageIndex?>("ComponentTemplate")?.Load();
            var over = overrides.GetValueOrDefault(name);
            var icon = over ?? cdo;
            if (icon?.ExportType == "ILLDynamicCameraComponent" && result[name] is null)
            {
                // Settings, spring arm and camera are read from the template when there is one,
                // otherwise from the node itself, with the override merged over it.
                var meta = MergedProps(kv => kv, cdo ?? node, over);
                result[name] = new JObject
                {
                    ["Settings"] = meta["MovementBasedSettings"] ?? new JArray(),
                    ["Use2DVelocity"] = meta["bUse2DVelocity"] ?? true,
                    ["SpringArm"] = MergedProps(on => on.GetOrDefault<FPackageIndex?>("SpringArm")?.Load(), cdo ?? node, over),
                    ["Camera"] = MergedProps(on => on.GetOrDefault<FPackageIndex?>("Camera")?.Load(), cdo ?? node, over)
                };
            }
            foreach (var child in node.GetOrDefault<FPackageIndex[]>("ChildNodes", []))
                Walk(child);
        }
        // The root nodes of every class's construction script are passed to `CollectCameras`,
        // which shares the override map and a single result object across the whole chain.
        foreach (var bp in chain)
        {
            var scs = bp.SimpleConstructionScript?.Load();
            if (scs is null) continue;
            foreach (var root in scs.GetOrDefault<FPackageIndex[]>("RootNodes", []))
                CollectCameras(root, overrides, result);
        }
        // Returns null when no camera entries were collected.
        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// An empty or "None" soft path yields null; otherwise the texture is loaded by name and passed
    /// to `Texture`.
    /// </summary>
    string SoftTexture(FSoftObjectPath p){
        var name=p.AssetPathName.Text;
        return string.IsNullOrEmpty(name)||name=="None"?null:Texture(provider.LoadPackageObject<UTexture>(name));
    }
    /// <summary>
    /// Each ".uasset" key under the emotes folder is stripped of its extension and loaded as
    /// "path.Name_C"; for example, ".../Emotes/Foo.uasset" loads ".../Emotes/Foo.Foo_C". Files that
    /// are not blueprint classes or that lack a default object are dropped, and keys are sorted so
    /// the order is stable.
    /// </summary>
    IEnumerable<(string, UObject)> Emotes()
        => from path in provider.Files.Keys.Where(k => k.StartsWith("SummerCamp/Content/Blueprints/Emotes/") && k.EndsWith(".uasset")).Order().Select(f => f[..^".uasset".Length])
           let name = path.Split('/')[^1]
           let cdo = provider.LoadPackageObject(path + "." + path.Split('/')[^1] + "_C") is UBlueprintGeneratedClass bp ? bp.ClassDefaultObject.Load() : null
           where cdo != null
           select (name, cdo);

    /// <summary>
    /// Keeps only the package part of each female montage path, skips emotes without one, and
    /// removes duplicates.
    /// </summary>
    IEnumerable<string> EmoteMontages()
        => Emotes().Select(e => e.Item2.GetOrDefault<FPackageIndex?>("FemaleMontage")?.Load<UAnimMontage>()?.GetPathName()?.Split('.')[0]).OfType<string>().Distinct();

    public void ExportPerks()
    {
        var perks = new JObject();
        foreach (var file in provider.Files.Keys.Where(k => k.StartsWith("SummerCamp/Content/Blueprints/Perks/") && k.EndsWith(".uasset")).Order())
        {
            var path = file[..^".uasset".Length]; var n = path.Split('/')[^1];
            if (!(provider.LoadPackageObject(path + "." + n + "_C") is UBlueprintGeneratedClass bp)) continue;
            if (bp.ClassDefaultObject.Load() is not { } cdo) continue;
            // The serialized properties are used only for the numeric scan below, while text and
            // object values are read directly from the default object.
            var properties = JObject.Parse(JsonConvert.SerializeObject(cdo))["Properties"] as JObject ?? [];
            string? Str(string k) => cdo.GetOrDefault<FText?>(k)?.Text;
            var mods = new JObject();
            foreach (var prop in properties.Properties())
            {
                // Only top-level numeric properties become modifiers. "StatModifiers" is stored as
                // "StatModifiers.0", and indexed names are rewritten so that "Speed[2]" becomes
                // "Speed.2".
                if (prop.Value.Type is JTokenType.Integer or JTokenType.Float)
                {
                    var key = prop.Name == "StatModifiers" ? "StatModifiers.0" : prop.Name.Replace("[", ".").Replace("]", "");
                    mods[key] = prop.Value;
                }
            }
            string? icon = null;
            if (cdo.GetOrDefault<FPackageIndex?>("LoadoutIcon")?.Load<UTexture>() is { } it) icon = Texture(it);
            // Null item names are dropped, and a trailing "_C" is trimmed so that "Knife_C"
            // becomes "Knife".
            var sitems = new JArray([.. cdo.GetOrDefault<FPackageIndex[]>("StartingItems", []).Select(i => i.Name).Where(n => n != null).Select(n => n.EndsWith("_C") ? n[..^2] : n)]);
            // Perks are keyed by blueprint file name, which also serves as the display name when
            // "PerkName" is missing.
            perks[n] = new JObject {
                ["Name"] = Str("PerkName") ?? n, ["Description"] = Str("Description"), ["Positive"] = Str("PositiveDescription"), ["Negative"] = Str("NegativeDescription"), ["Legendary"] = Str("LegendaryDescription"),
                ["Icon"] = icon, ["Modifiers"] = mods,
                ["StartingItems"] = sitems,
                ["RequiredWeapon"] = SoftClassName(cdo, "RequiredWeapon"),
                ["RequiredCharacterClassToHit"] = SoftClassName(cdo, "RequiredCharacterClassToHit")
            };
        }
        File.WriteAllText(Path.Combine(outDir, "perks.json"), perks.ToString());
        Console.WriteLine($"perks.json: {perks.Count} perks");
    }


    /// <summary>
    /// Returns the object name after the last dot of a soft path property, or null when the
    /// property is empty or "None".
    /// </summary>
    static string SoftClassName(UObject o, string prop)
    {
        var p = o.GetOrDefault<FSoftObjectPath>(prop);
        if (string.IsNullOrEmpty(p.AssetPathName.Text) || p.AssetPathName.Text == "None") return null;
        return p.AssetPathName.Text.Split('.')[^1];
    }

}
