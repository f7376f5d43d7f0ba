// Part of the CUE4Parse stand-in (stubs/CUE4Parse): the class an export is created as, by its dump "Type".
using CUE4Parse.UE4.Assets.Exports.Actor;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Component;
using CUE4Parse.UE4.Assets.Exports.Component.Landscape;
using CUE4Parse.UE4.Assets.Exports.Component.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.Component.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.Sound;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.PhysicsEngine;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports;

internal static class ExportTypes
{
    /// <summary>
    /// A fixed table here, whereas CUE4Parse fills its type registry from the UObject classes it
    /// defines.
    /// </summary>
    static readonly Dictionary<string, Type> Known = new()
    {
        ["StaticMesh"] = typeof(UStaticMesh),
        ["SkeletalMesh"] = typeof(USkeletalMesh),
        ["Texture2D"] = typeof(UTexture2D),
        ["TextureCube"] = typeof(UTextureCube),
        ["Material"] = typeof(UMaterial),
        ["MaterialInstanceConstant"] = typeof(UMaterialInstanceConstant),
        ["AnimSequence"] = typeof(UAnimSequence),
        ["AnimMontage"] = typeof(UAnimMontage),
        ["Skeleton"] = typeof(USkeleton),
        ["SoundWave"] = typeof(USoundWave),
        ["SoundCue"] = typeof(USoundCue),
        ["Level"] = typeof(ULevel),
        ["World"] = typeof(UWorld),
        ["BodySetup"] = typeof(UBodySetup),
        ["Class"] = typeof(UClass),
        ["BlueprintGeneratedClass"] = typeof(UBlueprintGeneratedClass),
        ["WidgetBlueprintGeneratedClass"] = typeof(UBlueprintGeneratedClass),
        ["AnimBlueprintGeneratedClass"] = typeof(UBlueprintGeneratedClass),
        ["SceneComponent"] = typeof(USceneComponent),
        ["StaticMeshComponent"] = typeof(UStaticMeshComponent),
        ["SkeletalMeshComponent"] = typeof(USkeletalMeshComponent),
        ["LandscapeProxy"] = typeof(ALandscapeProxy),
        ["Landscape"] = typeof(ALandscapeProxy),
        ["LandscapeStreamingProxy"] = typeof(ALandscapeProxy),
        ["LandscapeComponent"] = typeof(ULandscapeComponent),
    };

    /// <summary>
    /// Known types; LevelStreaming*; *StaticMeshComponent and SplineMeshComponent are static mesh
    /// components, *SkeletalMeshComponent skeletal ones, movement and inventory components plain
    /// actor components, any other *Component a scene component; anything else a plain UObject.
    /// </summary>
    internal static Type For(string type) =>
        Known.TryGetValue(type, out var t) ? t
        : type.StartsWith("LevelStreaming") ? typeof(ULevelStreaming)
        : type.EndsWith("StaticMeshComponent") || type == "SplineMeshComponent" ? typeof(UStaticMeshComponent)
        : type.EndsWith("SkeletalMeshComponent") ? typeof(USkeletalMeshComponent)
        : !type.EndsWith("Component") ? typeof(UObject)
        : type.Contains("Movement") || type.Contains("Inventory") ? typeof(UActorComponent)
        : typeof(USceneComponent);
}
