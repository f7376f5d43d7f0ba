/*
 * Gathers counselor data from the game's assets, loaded through the provider: emote listings
 * written to emotes.json, outfits with their meshes, material slots, swatch options and icons, and
 * per-prop animation folders with a JSON index. Outfit blueprints are found by filtering provider
 * file keys to the ClothingData folder and the _Outfit.uasset suffix, in sorted order. Several
 * helpers walk a class and its SuperStruct chain and read the first Blueprint class default object
 * that carries a property. Assets found while building outfits are handed to a caller-supplied
 * queue callback, and textures, meshes and sequences go through Texture, MeshFile, Sequences and
 * WriteSequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal partial class CounselorExporter {
    /// <summary>
    /// Writes emotes.json: every emote that has a playable take, with its display name, icon and looping flag,
    /// plus the emotes the base counselor starts with.
    /// </summary>
    public void ExportEmotes() {
        var emotes = new JObject();
        foreach (var (name, emote) in Emotes()) {
            // Only the female montage is read, and its path name is cut at the first '.' to keep
            // the package path, so "A/B/M.M" becomes "A/B/M", the form Sequences takes.
            string montage = emote.GetOrDefault<FPackageIndex>("FemaleMontage")?.Load<UAnimMontage>()?.GetPathName().Split('.')[0];
            string take = montage == null ? null : Sequences(montage).FirstOrDefault()?.Name;
            // An emote whose montage is unset, fails to load or yields no sequence is left out of
            // the output entirely.
            if (take == null)
                continue;
            string icon = null;
            UTexture texture = emote.GetOrDefault<FPackageIndex>("EmoteIcon")?.Load<UTexture>();
            if (texture != null)
                icon = Texture(texture);
            // The display name falls back to the key from Emotes() when EmoteName is unset.
            emotes[name] = new JObject {
                ["Name"] = emote.GetOrDefault<FText>("EmoteName")?.Text ?? name,
                ["Icon"] = icon,
                ["Looping"] = emote.GetOrDefault<bool>("bLooping"),
                ["Take"] = take
            };
        }

        var defaults = new JArray();
        string basePath = "SummerCamp/Content/Characters/Counselors/Base/Base_Counselor";
        // If the base counselor class fails to load, Default stays an empty array and emotes.json
        // is still written.
        if (provider.LoadPackageObject(basePath + ".Base_Counselor_C") is UBlueprintGeneratedClass baseClass) {
            UObject cdo = baseClass.ClassDefaultObject.Load();
            if (cdo != null)
                foreach (FPackageIndex index in cdo.GetOrDefault("DefaultEmotes", Array.Empty<FPackageIndex>())) {
                    string className = index.Name;
                    if (className != null)
                        defaults.Add(className.EndsWith("_C") ? className.Substring(0, className.Length - 2) : className);
                }
        }

        var result = new JObject { ["Emotes"] = emotes, ["Default"] = defaults };
        File.WriteAllText(Path.Combine(outDir, "emotes.json"), result.ToString());
        Console.WriteLine($"emotes.json: {emotes.Count} emotes, {defaults.Count} default");
    }

    /// <summary>Package path of the montage an outfit shows in the menu, or null.</summary>
    private static string MenuPose(UObject outfitCdo) {
        // Yields null when MenuAnimation is unset or the montage fails to load, and the path is
        // cut at '.' the same way as for emotes.
        UAnimMontage montage = outfitCdo.GetOrDefault<FPackageIndex>("MenuAnimation")?.Load<UAnimMontage>();
        return montage?.GetPathName().Split('.')[0];
    }

    /// <summary>Distinct menu poses over all outfits.</summary>
    private IEnumerable<string> MenuPoses() {
        // Sorting the keys fixes the order, and Distinct keeps only the first occurrence of a pose
        // that several outfits share.
        return provider.Files.Keys
            .Where(k => k.StartsWith("SummerCamp/Content/Blueprints/ClothingData/") && k.EndsWith("_Outfit.uasset"))
            .Order()
            .Select(f => f.Substring(0, f.Length - ".uasset".Length))
            .Select(p => {
                string[] parts = p.Split('/');
                // The class object name repeats the last path segment with "_C", so
                // ".../Foo_Outfit" loads ".../Foo_Outfit.Foo_Outfit_C".
                if (provider.LoadPackageObject(p + "." + parts[parts.Length - 1] + "_C") is not UBlueprintGeneratedClass outfitClass)
                    return null;
                UObject cdo = outfitClass.ClassDefaultObject.Load();
                return cdo == null ? null : MenuPose(cdo);
            })
            .OfType<string>()
            .Distinct();
    }

    /// <summary>
    /// Outfits made for the given counselor class, ordered by their sort index; every mesh, material and
    /// icon they reference is handed to <paramref name="queue"/>. Null when the counselor has none.
    /// </summary>
    private List<Outfit> Outfits(UStruct counselorClass, Action<UObject> queue) {
        // Each outfit is paired with its sort index so the list can be ordered once every file has
        // been read.
        var outfits = new List<(int, Outfit)>();
        foreach (string file in provider.Files.Keys.Where(k => k.StartsWith("SummerCamp/Content/Blueprints/ClothingData/") && k.EndsWith("_Outfit.uasset")).Order()) {
            string path = file.Substring(0, file.Length - ".uasset".Length);
            string[] parts = path.Split('/');
            string className = parts[parts.Length - 1];
            if (provider.LoadPackageObject(string.Concat(path, ".", className, "_C")) is not UBlueprintGeneratedClass outfitClass)
                continue;
            UObject cdo = outfitClass.ClassDefaultObject.Load();
            if (cdo == null)
                continue;
            // An outfit belongs to the counselor when its Counselor soft path ends with "." plus
            // the class name, e.g. ".../Foo.Foo_C" matches a class named "Foo_C". Every other
            // outfit is skipped.
            if (!cdo.GetOrDefault<FSoftObjectPath>("Counselor").AssetPathName.Text.EndsWith("." + counselorClass.Name))
                continue;
            string meshPath = cdo.GetOrDefault<FSoftObjectPath>("ClothingMesh").AssetPathName.Text;
            // The string "None" is treated like an empty path, and an outfit with no clothing mesh
            // is dropped entirely.
            if (string.IsNullOrEmpty(meshPath) || meshPath == "None")
                continue;

            USkeletalMesh mesh = provider.LoadPackageObject<USkeletalMesh>(meshPath);
            // The mesh is queued for export, while the outfit stores only the file name MeshFile
            // gives it.
            queue(mesh);
            var outfit = new Outfit {
                Class = className,
                Name = cdo.GetOrDefault<FText>("OutfitName")?.Text ?? className,
                File = MeshFile(mesh)
            };

            string skinMask = cdo.GetOrDefault<FSoftObjectPath>("SkinAlphaMask").AssetPathName.Text;
            if (!string.IsNullOrEmpty(skinMask) && skinMask != "None")
                outfit.SkinMask = Texture(provider.LoadPackageObject<UTexture>(skinMask));

            string sweaterPath = cdo.GetOrDefault<FSoftObjectPath>("SweaterOutfitMesh").AssetPathName.Text;
            USkeletalMesh sweater = null;
            if (!string.IsNullOrEmpty(sweaterPath) && sweaterPath != "None") {
                sweater = provider.LoadPackageObject<USkeletalMesh>(sweaterPath);
                queue(sweater);
                outfit.Sweater = MeshFile(sweater);
            }

            foreach (FStructFallback slot in cdo.GetOrDefault("ClothingSlots", Array.Empty<FStructFallback>())) {
                int slotIndex = slot.GetOrDefault<int>("SlotIndex");
                // A slot whose index lies past the end of the mesh's material list is skipped
                // rather than failing.
                if (slotIndex >= mesh.SkeletalMaterials.Length)
                    continue;
                if (mesh.SkeletalMaterials[slotIndex].MaterialInterface?.Load() is not UMaterialInterface material)
                    continue;
                // Own holds the name of the material the clothing mesh itself uses at this slot
                // index.
                var outfitSlot = new OutfitSlot { Own = material.Name };
                outfitSlot.Name = slot.GetOrDefault<FText>("SlotName")?.Text;
                outfitSlot.Icon = SoftTexture(slot.GetOrDefault<FSoftObjectPath>("SlotIcon"));
                string slotName = slot.GetOrDefault<string>("SlotMaterialName") ?? "";
                // An empty slot name skips matching, since every name contains "". Otherwise the
                // first sweater material whose name contains the slot name, ignoring case, is
                // used, and null is stored when none matches.
                if (sweater != null && slotName.Length > 0)
                    outfitSlot.SweaterOwn = sweater.SkeletalMaterials
                        .Select(m => m.MaterialInterface?.Load()?.Name)
                        .FirstOrDefault(n => n != null && n.Contains(slotName, StringComparison.OrdinalIgnoreCase));

                // Options and OptionIcons always grow together, so an icon sits at the same index
                // as its material name. Options without a MaterialInstance path add to neither
                // list.
                foreach (FPackageIndex option in slot.GetOrDefault("MaterialOptions", Array.Empty<FPackageIndex>())) {
                    UObject optionCdo = option.Load<UBlueprintGeneratedClass>()?.ClassDefaultObject.Load();
                    string materialPath = optionCdo?.GetOrDefault<FSoftObjectPath>("MaterialInstance").AssetPathName.Text;
                    if (string.IsNullOrEmpty(materialPath) || materialPath == "None")
                        continue;
                    UMaterialInterface optionMaterial = provider.LoadPackageObject<UMaterialInterface>(materialPath);
                    queue(optionMaterial);
                    outfitSlot.Options.Add(optionMaterial.Name);
                    outfitSlot.OptionIcons.Add(optionCdo != null ? SoftTexture(optionCdo.GetOrDefault<FSoftObjectPath>("SwatchIcon")) : null);
                }
                outfit.Slots.Add(outfitSlot);
            }

            string menuPose = MenuPose(cdo);
            if (menuPose != null)
                outfit.MenuAnimation = Sequences(menuPose).FirstOrDefault()?.Name;

            string iconPath = cdo.GetOrDefault<FSoftObjectPath>("OutfitIcon").AssetPathName.Text;
            if (!string.IsNullOrEmpty(iconPath) && iconPath != "None") {
                UTexture icon = provider.LoadPackageObject<UTexture>(iconPath);
                queue(icon);
                outfit.Icon = Texture(icon);
            }
            outfit.SortIndex = cdo.GetOrDefault<int>("SortIndex");
            outfit.Description = cdo.GetOrDefault<FText>("OutfitDescription")?.Text;
            // SortIndex reads as 0 when the outfit does not set it.
            outfits.Add((outfit.SortIndex, outfit));
        }
        // A counselor with no matching outfits gets null, not an empty list.
        if (outfits.Count <= 0)
            return null;
        // OrderBy is stable, so outfits with the same sort index keep the sorted file-path order
        // of the loop.
        return outfits.OrderBy(r => r.Item1).Select(r => r.Item2).ToList();
    }

    /// <summary>The class default object's properties as JSON.</summary>
    private static JObject CdoProps(UBlueprintGeneratedClass bp) {
        UObject cdo = bp.ClassDefaultObject.Load();
        if (cdo == null)
            return null;
        // The default object is serialized to JSON and parsed back so its "Properties" member can
        // be reworked by FlattenRefs. Null is returned when that member is missing or FlattenRefs
        // does not give back an object.
        JToken props = JObject.Parse(JsonConvert.SerializeObject(cdo))["Properties"];
        if (props != null)
            return FlattenRefs(props) as JObject;
        return null;
    }

    /// <summary>Properties of the class's music object default, as JSON.</summary>
    private static JObject MusicObject(UStruct cls) {
        // The music class comes from ClassValue, so a value set on a parent class also counts.
        // Unlike CdoProps, the properties pass through StripRefs.
        if (ClassValue<FPackageIndex>(cls, "MusicObjectClass")?.Load<UStruct>() is not UBlueprintGeneratedClass musicClass)
            return null;
        UObject cdo = musicClass.ClassDefaultObject.Load();
        if (cdo == null)
            return null;
        JToken props = JObject.Parse(JsonConvert.SerializeObject(cdo))["Properties"];
        if (props != null)
            return StripRefs(props) as JObject;
        return null;
    }

    /// <summary>A float element of an array property, looked up along the class hierarchy.</summary>
    private static float? ClassArrayValue(UStruct cls, string name, int index) {
        // Non-Blueprint classes in the chain are skipped, but the walk continues to their parent
        // until SuperStruct is unset.
        for (; cls != null; cls = cls.SuperStruct?.Load<UStruct>()) {
            if (cls is not UBlueprintGeneratedClass bp)
                continue;
            UObject cdo = bp.ClassDefaultObject.Load();
            if (cdo == null)
                continue;
            // Each element of a fixed array is its own tag, so the name and ArrayIndex must both
            // match. The nearest class setting that element wins, and null means no class in the
            // chain sets it.
            foreach (FPropertyTag tag in cdo.Properties)
                if (tag.Name.Text == name && tag.ArrayIndex == index && tag.Tag?.GetValue(typeof(float)) is float value)
                    return value;
        }
        return null;
    }

    /// <summary>The object name in an array property element ("" for none), looked up along the class hierarchy.</summary>
    private static string ClassArrayObject(UStruct cls, string name, int index) {
        for (; cls != null; cls = cls.SuperStruct?.Load<UStruct>()) {
            if (cls is not UBlueprintGeneratedClass bp)
                continue;
            UObject cdo = bp.ClassDefaultObject.Load();
            if (cdo == null)
                continue;
            foreach (FPropertyTag tag in cdo.Properties)
                if (tag.Name.Text == name && tag.ArrayIndex == index && tag.Tag?.GetValue(typeof(FPackageIndex)) is FPackageIndex value)
                    return value.IsNull ? "" : value.Name;
        }
        return null;
    }

    /// <summary>A property's value from the nearest class default object in the hierarchy that sets it.</summary>
    private static T ClassValue<T>(UStruct cls, string name) {
        for (; cls != null; cls = cls.SuperStruct?.Load<UStruct>()) {
            if (cls is not UBlueprintGeneratedClass bp)
                continue;
            UObject cdo = bp.ClassDefaultObject.Load();
            // Returns default(T) when no class sets the property, so an unset number reads as 0
            // and an unset reference reads as null.
            if (cdo != null && cdo.TryGetValue(out T value, name))
                return value;
        }
        return default;
    }

    /// <summary>Writes every sequence of the given assets for a prop's skeleton, plus an index of them.</summary>
    public void ExportPropAnims(string mesh, IEnumerable<string> sequences, string folder = "props", string name = null) {
        // The object inside the mesh package is assumed to share the package's last path segment,
        // so "P/Q/Gun" loads "P/Q/Gun.Gun".
        string[] parts = mesh.Split('/');
        string meshName = parts[parts.Length - 1];
        if (name == null)
            name = meshName;
        // The prop is skipped with a message when the path is not a skeletal mesh or its skeleton
        // fails to load.
        if (provider.LoadPackageObject(mesh + "." + meshName) is not USkeletalMesh skeletalMesh || skeletalMesh.Skeleton.Load<USkeleton>() is not USkeleton skeleton) {
            Console.WriteLine("prop " + mesh + ": no skeletal mesh");
            return;
        }
        string dir = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.Combine(outDir, dir));
        // The sorted map orders the index by sequence name. A name that appears in more than one
        // source path keeps the entry written last.
        var anims = new SortedDictionary<string, AnimInfo>();
        foreach (string path in sequences)
            foreach (UAnimSequence sequence in Sequences(path))
                anims[sequence.Name] = WriteSequence(sequence, skeleton, dir, true);
        // Sequences are written inside folder/name, while the index goes beside that directory as
        // folder/name.json.
        File.WriteAllText(Path.Combine(outDir, folder, name + ".json"), JsonConvert.SerializeObject(anims, Formatting.Indented));
        Console.WriteLine($"prop {name}: {anims.Count} animations");
    }
}
