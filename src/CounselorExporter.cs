/*
 * Loads a counselor Blueprint's generated class and its default object, then reads the components
 * and class values into one Info record that is saved under "counselors". Every mesh, material and
 * texture it touches is handed to the queue callback, while Info keeps only the paths those assets
 * are given. Values the Blueprint does not set fall back to hard-coded defaults. Bones, sockets
 * and ragdoll are added before the animations, which are written last, just ahead of the save.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse_Conversion.Animations;
using CUE4Parse_Conversion.Exporters;
using CUE4Parse.UE4.Assets.Objects.Properties;

// Reads the compiled counselor Blueprints and exports their meshes, parts, values and animations.
internal partial class CounselorExporter(DefaultFileProvider provider, string outDir, Action<UObject> queue)
{
    private readonly Dictionary<string, string> shakeClasses = [];

    /// <summary>
    /// The rotator is turned into a quaternion stored as X, Y, Z, W; scale is fixed at 1 on every
    /// axis, so a component's relative scale is not carried over.
    /// </summary>
    private static Xform Xf(FVector t, FRotator r)
    {
        var qt = r.Quaternion();
        return new Xform { T = [t.X, t.Y, t.Z], R = [qt.X, qt.Y, qt.Z, qt.W], S = [1f, 1f, 1f] };
    }

    private static T Prop<T>(UObject o, string name) => o.GetOrDefault<T>(name);

    /// <summary>
    /// Throws, naming the owning object, when the property is absent or does not load, so a
    /// Blueprint without Mesh, FaceLimb, Hair, Flashlight or CapsuleComponent aborts the whole
    /// export.
    /// </summary>
    private UObject Component(UObject cdo, string name) =>
        cdo.GetOrDefault<FPackageIndex>(name)?.Load() ?? throw new Exception(cdo.Name + " has no " + name);

    // Queue a texture for export and return its package path without the leading slash.
    private string Texture(UTexture t)
    {
        queue(t);
        // For example "/Game/Tex/T_Mask.T_Mask" becomes "Game/Tex/T_Mask".
        return t.GetPathName().Split('.')[0].TrimStart('/');
    }

    /// <summary>
    /// Takes the SavePath the skinned-asset exporter computes for the mesh and appends ".glb".
    /// </summary>
    private static string MeshFile(USkeletalMesh m) => new SkinnedAssetExporter(m).SavePath + ".glb";

    public void Export(string blueprint, IEnumerable<string> animations, ICollection<string> keepRoot)
    {
        // The generated class lives at package path, a dot, then the last path segment plus "_C":
        // "Game/Chars/BP_A" gives "Game/Chars/BP_A.BP_A_C".
        var cls = provider.LoadPackageObject<UBlueprintGeneratedClass>($"{blueprint}.{blueprint.Split('/')[^1]}_C");
        var cdo = cls.ClassDefaultObject.Load();
        Info info = new() { Name = blueprint.Split('/')[^1] };
        // A name is kept only when its text is non-empty; if both are empty, Names stays null
        // until the gender is added.
        foreach (var key in new[] { "CharacterName", "CharacterTropeName" })
            if (cdo.GetOrDefault<FText>(key)?.Text is { Length: > 0 } text)
                (info.Names ??= [])[key] = text;

        var mesh = Component(cdo, "Mesh");
        var body = mesh.GetOrDefault<FPackageIndex>("SkeletalMesh").Load<USkeletalMesh>()!;
        queue(body);
        info.Body = MeshFile(body);
        info.MeshTransform = Xf(
            mesh.GetOrDefault("RelativeLocation", FVector.ZeroVector),
            mesh.GetOrDefault("RelativeRotation", default(FRotator)));
        // 88 is used when the capsule does not override its half height.
        info.CapsuleHalfHeight = Component(cdo, "CapsuleComponent").GetOrDefault("CapsuleHalfHeight", 88f);

        var outfit = cdo.GetOrDefault<FPackageIndex>("DefaultCounselorOutfit").Load<UBlueprintGeneratedClass>()!.ClassDefaultObject.Load()!;
        var outfitMesh = provider.LoadPackageObject<USkeletalMesh>(outfit.GetOrDefault<FSoftObjectPath>("ClothingMesh").AssetPathName.Text);
        queue(outfitMesh);
        Dictionary<string, string> material = [];
        // For each clothing slot, the first material option's class supplies a MaterialInstance
        // path; slots with no option or an empty or "None" path are skipped.
        foreach (var slot in outfit.GetOrDefault("ClothingSlots", Array.Empty<FStructFallback>()))
        {
            var slotIndex = slot.GetOrDefault<int>("SlotIndex");
            var pkg = slot.GetOrDefault("MaterialOptions", Array.Empty<FPackageIndex>()).FirstOrDefault();
            var matClass = pkg?.Load<UBlueprintGeneratedClass>();
            var matCdo = matClass?.ClassDefaultObject.Load();
            if (matCdo is null) continue;
            var path = matCdo.GetOrDefault<FSoftObjectPath>("MaterialInstance").AssetPathName.Text;
            if (string.IsNullOrEmpty(path) || path == "None") continue;
            var resolved = provider.LoadPackageObject<UMaterialInterface>(path);
            queue(resolved);
            // The resolved material has already been queued, so a slot index past the mesh's
            // material array still exports the material but adds no mapping.
            if (slotIndex >= outfitMesh.SkeletalMaterials.Length) continue;
            // The map goes from the baked material's name to the replacement's name, and only when
            // they differ.
            if (outfitMesh.SkeletalMaterials[slotIndex].MaterialInterface?.Load() is UMaterialInterface baked && baked.Name != resolved.Name)
                material[baked.Name] = resolved.Name;
        }
        // MaterialMap is null rather than empty when no slot changes a material.
        info.Parts.Add(new Part { Name = "Outfit", File = MeshFile(outfitMesh), Attach = "MasterPose",
            MaterialMap = material.Count > 0 ? material : null });
        var maskPath = cdo.GetOrDefault<FSoftObjectPath>("AlphaMaskApplicationMaterial").AssetPathName.Text;
        // An unset soft object path reads as "None" here, so it is treated like an empty one.
        if (!string.IsNullOrEmpty(maskPath) && maskPath != "None")
        {
            var mask = provider.LoadPackageObject<UMaterialInstanceConstant>(maskPath);
            if (mask.TextureParameterValues.FirstOrDefault(p => p.Name == "FaceMask")?.ParameterValue.Load<UTexture>() is { } tex)
                info.SkinMasks.Add(Texture(tex));
        }
        var skinMaskPath = outfit.GetOrDefault<FSoftObjectPath>("SkinAlphaMask").AssetPathName.Text;
        if (!string.IsNullOrEmpty(skinMaskPath) && skinMaskPath != "None")
            info.SkinMasks.Add(Texture(provider.LoadPackageObject<UTexture>(skinMaskPath)));

        info.Outfits = Outfits(cls, queue);

        var face = Component(cdo, "FaceLimb");
        var faceMesh = face.GetOrDefault<FPackageIndex>("SkeletalMesh").Load<USkeletalMesh>()!;
        queue(faceMesh);
        info.Parts.Add(new Part { Name = "Face", File = MeshFile(faceMesh), Attach = "head" });

        var hair = Component(cdo, "Hair");
        var hairMesh = hair.GetOrDefault<FPackageIndex>("SkeletalMesh").Load<USkeletalMesh>()!;
        queue(hairMesh);
        info.Parts.Add(new Part { Name = "Hair", File = MeshFile(hairMesh), Attach = "Face",
            Transform = Xf(
                hair.GetOrDefault("RelativeLocation", FVector.ZeroVector),
                hair.GetOrDefault("RelativeRotation", default(FRotator))) });
        // The hair's AnimClass is looked up with Inherited. From the class-default properties, the
        // first one whose name starts with "AnimGraphNode_AnimDynamics_" is taken as the dynamics
        // node, and TargetFramerate and MaxAlpha are copied only when present.
        if (Inherited<FPackageIndex>(hair, "AnimClass")?.Load() is UBlueprintGeneratedClass hairAnim
            && CdoProps(hairAnim) is { } hairProps
            && hairProps.Properties().FirstOrDefault(p => p.Name.StartsWith("AnimGraphNode_AnimDynamics_"))?.Value is JObject hairNode)
        {
            info.HairDynamics = new JObject { ["Node"] = hairNode };
            foreach (var key in new[] { "TargetFramerate", "MaxAlpha" })
                if (hairProps[key] is { } value) info.HairDynamics[key] = value;
        }

        var skeleton = body.Skeleton.Load<USkeleton>()!;

        AddBones(info, body, skeleton);

        // Sorted so the values come out in key order.
        var v = new SortedDictionary<string, float>();
        foreach (var (name, fallback) in new[] { ("CrouchingNoiseMod", 1f), ("WalkingNoiseMod", 2f), ("RunningNoiseMod", 3f),
            ("SprintingNoiseMod", 4f), ("SwimmingNoiseMod", 10f), ("MaxVisibilityDistance", 6000f), ("MinLightStrength", 0.3f) })
            v[name] = ClassValue<float?>(cls, name) ?? fallback;

        var flash = Component(cdo, "Flashlight");
        // A flashlight without LightColor counts as opaque white.
        var lc = flash.GetOrDefault<FColor?>("LightColor") ?? new FColor(255, 255, 255, 255);
        v["FlashlightIntensity"] = flash.GetOrDefault("Intensity", 5000f);
        v["FlashlightColorR"] = lc.R; v["FlashlightColorG"] = lc.G; v["FlashlightColorB"] = lc.B;
        // The colour temperature only applies when its checkbox is on.
        v["FlashlightTemperature"] = flash.GetOrDefault("bUseTemperature", false) ? flash.GetOrDefault("Temperature", 6500f) : 0f;
        v["FlashlightInnerConeAngle"] = flash.GetOrDefault("InnerConeAngle", 0f);
        v["FlashlightOuterConeAngle"] = flash.GetOrDefault("OuterConeAngle", 44f);
        v["FlashlightAttenuationRadius"] = flash.GetOrDefault("AttenuationRadius", 1000f);
        v["FlashlightFalloffExponent"] = flash.GetOrDefault("LightFalloffExponent", 8f);
        // Values holds only floats, so flags are stored as 1 or 0.
        v["FlashlightInverseSquared"] = flash.GetOrDefault("bUseInverseSquaredFalloff", true) ? 1f : 0f;
        v["FlashlightLerpSpeed"] = ClassValue<float?>(cls, "FlashlightLerpSpeed") ?? 15f;

        foreach (var (name, fallback) in new[] { ("StartChaseKillerAngle", 45f), ("EndChaseKillerAngle", 90f),
            ("StartChaseDistance", 1500f), ("EndChaseDistance", 3000f),
            ("ChaseTimeout", 2f), ("MaxVehicleCameraYawAngle", 70f), ("MaxVehicleCameraPitchAngle", 40f) })
            v[name] = ClassValue<float?>(cls, name) ?? fallback;
        // A missing value and false both give 0.
        v["ChasingKillerMustBeMoving"] = ClassValue<bool?>(cls, "ChasingKillerMustBeMoving") == true ? 1f : 0f;

        var rotate = ClassValue<FVector2D?>(cls, "CameraRotateScale") ?? new FVector2D(0.5f, 0.5f);
        v["CameraRotateScaleX"] = rotate.X; v["CameraRotateScaleY"] = rotate.Y;

        // FaceAnim writes into the same dictionary that becomes info.Values, so the breath and
        // item values added after this line still end up in Values.
        FaceAnim(face, v, info);
        info.Values = v;

        info.Stats = new() { ["NoiseStatMod"] = StatValue(cls, "NoiseStatMod", 1f, []) };
        foreach (var (name, fallback) in new[] { ("MaxBreath", 100f), ("MinHoldBreathThreshold", 50f), ("MinHoldBreathTimer", 1.5f) })
            v[name] = ClassValue<float?>(cls, name) ?? fallback;
        // The integer count is stored as a float, like every other value.
        v["MaxSmallItems"] = ClassValue<int?>(cls, "MaxSmallItems") ?? 3;
        v["DropItemHoldTime"] = ClassValue<float?>(cls, "DropItemHoldTime") ?? 1.5f;
        info.Stats["BreathHoldModifier"] = StatValue(cls, "BreathHoldModifier", 10, new[] { (6, 1f) });
        info.Stats["BreathRechargeModifier"] = StatValue(cls, "BreathRechargeModifier", 10, new[] { (5, 1f) });
        info.Stats["BreathNoiseMod"] = StatValue(cls, "BreathNoiseMod", 1f, new[] { (6, 0.2f) });
        info.Music = MusicObject(cls);
        // The scary-sound curve comes from the music object class, not the counselor class; Curves
        // is created only when a curve is found.
        if (ClassValue<FPackageIndex>(cls, "MusicObjectClass")?.Load<UStruct>() is { } musicClass)
            if (CurveValue(musicClass, "ScarySoundCooldownCurve") is { } scary)
                (info.Curves ??= [])["ScarySoundCooldownCurve"] = scary;
        if (CurveValue(cls, "HUDOpacityFearCurve") is { } hud)
            (info.Curves ??= [])["HUDOpacityFearCurve"] = hud;

        info.Cameras = DynamicCameras(cls);

        info.BodyParts = BodyParts(cls, queue);

        info.CameraShakes = new JObject();
        // Each shake's default object is serialized to JSON and only its "Properties" section is
        // kept, or an empty object if it has none.
        foreach (var shakePath in new[] { "SummerCamp/Content/Cameras/CameraShakes/ED_Shake2" })
        {
            var shake = provider.LoadPackageObject<UBlueprintGeneratedClass>($"{shakePath}.{shakePath.Split('/')[^1]}_C");
            if (shake.ClassDefaultObject.Load() is { } shakeCdo)
                info.CameraShakes[shakePath.Split('/')[^1]] = JObject.Parse(JsonConvert.SerializeObject(shakeCdo))["Properties"] ?? new JObject();
        }

        info.Sounds = VoiceOvers(cls);
        AddSockets(info, body, skeleton);
        AddRagdoll(info, body);
        // Only an explicit false makes the counselor male; a missing flag counts as female.
        var female = ClassValue<bool?>(cls, "bIsFemale") != false;
        (info.Names ??= [])["Gender"] = female ? "Female" : "Male";
        // Requested animations, menu poses and emote montages are merged, and duplicates are
        // removed before export; male counselors also pass MaleCounterpart.
        WriteAnimations(info, skeleton, animations.Concat(MenuPoses()).Concat(EmoteMontages()).Distinct(), "anims", keepRoot,
            female ? null : MaleCounterpart);
        Save(info, "counselors");
    }
}
