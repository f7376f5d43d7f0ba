// Part of the CUE4Parse stand-in (stubs/CUE4Parse): exporters of meshes, landscapes, textures and materials.
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Actor;
using CUE4Parse.UE4.Assets.Exports.Component.Landscape;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CUE4Parse_Conversion.Exporters;

public abstract class ExporterBase
{
    internal readonly UObject Object;

    // The output path below the export root, without extension: the package path in file form,
    // then the outers below the top-level object as folders, then the object's name unless it is
    // a top-level object named like its package.
    public string SavePath { get; }

    private protected ExporterBase(UObject obj)
    {
        Object = obj;
        string package = obj.Owner.Name.TrimStart('/');
        var chain = new List<string>();
        for (var o = obj; o is not null; o = o.OuterObject)
            chain.Insert(0, o.Name);
        if (chain[0] == package[(package.LastIndexOf('/') + 1)..])
            chain.RemoveAt(0);
        SavePath = string.Join('/', [package, .. chain]);
    }

    // The file extension (with its dot) and the file's bytes; throws when the object can't be written.
    internal abstract (string Extension, byte[] Data) Export();

    UMaterialInterface[] _materials;
    // A mesh's material slots in order (null where a slot has none or it doesn't load); the session
    // writes them beside the mesh.
    internal UMaterialInterface[] Materials => _materials ??= MaterialSlots.Select(m => m?.Load<UMaterialInterface>()).ToArray();
    private protected virtual IEnumerable<FPackageIndex> MaterialSlots => [];

    private protected static float[] Floats(JToken token) => token?.ToObject<float[]>() ?? [];

    // The mesh as .glb, naming its material slots, a primitive per dump section.
    private protected byte[] Glb(float[] positions, uint[] indices, List<(string Name, float[] Deltas)> morphs)
        => GlbWriter.Write(Object.Name, positions, indices, morphs, [.. Materials.Select(m => m?.Name)],
            [.. (Object.Json["Sections"] as JArray ?? []).Select(s => ((int)s["MaterialIndex"], (int)s["FirstIndex"], (int)s["NumTriangles"]))]);
}

public class StaticMeshExporter(UStaticMesh mesh) : ExporterBase(mesh)
{
    // Materials holds the StaticMaterials' interfaces, index-aligned.
    private protected override IEnumerable<FPackageIndex> MaterialSlots => ((UStaticMesh)Object).Materials;

    internal override (string, byte[]) Export()
        => (".glb", Glb(Floats(Object.Json["Vertices"]), Object.Json["Indices"].ToObject<uint[]>(), []));
}

public class SkinnedAssetExporter(USkinnedAsset mesh) : ExporterBase(mesh)
{
    private protected override IEnumerable<FPackageIndex> MaterialSlots
        => (Object as USkeletalMesh)?.SkeletalMaterials.Select(m => m?.MaterialInterface) ?? [];

    internal override (string, byte[]) Export()
    {
        var morphs = (Object.Json["MorphTargets"] as JArray ?? [])
            .Select(m => ((string)m["Name"], Floats(m["Deltas"]))).ToList();
        return (".glb", Glb(Floats(Object.Json["Vertices"]), Object.Json["Indices"].ToObject<uint[]>(), morphs));
    }
}

// All landscape components in one mesh, each component's vertices placed by its absolute transform.
public class LandscapeMeshExporter(ALandscapeProxy landscape) : ExporterBase(landscape)
{
    private protected override IEnumerable<FPackageIndex> MaterialSlots
        => Object.GetOrDefault<FPackageIndex>("LandscapeMaterial") is { } material ? [material] : [];

    internal override (string, byte[]) Export()
    {
        var positions = new List<float>();
        var indices = new List<uint>();
        foreach (var index in ((ALandscapeProxy)Object).LandscapeComponents)
        {
            var component = index?.Load<ULandscapeComponent>();
            if (component is null)
                continue;
            var transform = component.GetAbsoluteTransform();
            float[] vertices = Floats(component.Json["Vertices"]);
            uint first = (uint)(positions.Count / 3);
            for (int i = 0; i + 2 < vertices.Length; i += 3)
            {
                var p = transform.TransformPosition(new FVector(vertices[i], vertices[i + 1], vertices[i + 2]));
                positions.AddRange([p.X, p.Y, p.Z]);
            }
            indices.AddRange(component.Json["Indices"].ToObject<uint[]>().Select(i => first + i));
        }
        return (".glb", Glb([.. positions], [.. indices], []));
    }
}

// Textures: 8-bit formats as PNG, half-float formats as Radiance HDR; mip 0, a cube's six faces stacked vertically.
internal class TextureExporter(UTexture texture) : ExporterBase(texture)
{
    internal override (string, byte[]) Export()
    {
        var texture = (UTexture)Object;
        var mip = texture.PlatformData?.Mips.FirstOrDefault() ?? throw new InvalidDataException("no mips");
        byte[] data = mip.BulkData?.Data is { Length: > 0 } d ? d : throw new InvalidDataException("mip 0 has no data");
        int width = mip.SizeX, height = mip.SizeY * (texture is UTextureCube ? 6 : 1);
        return texture.Format switch
        {
            EPixelFormat.PF_B8G8R8A8 => (".png", ImageWriter.Png(width, height, 4, Bgra(data))),
            EPixelFormat.PF_G8 => (".png", ImageWriter.Png(width, height, 1, data)),
            EPixelFormat.PF_FloatRGBA => (".hdr", ImageWriter.Hdr(width, height, data)),
            _ => throw new NotSupportedException($"can't decode {texture.Format}"),
        };
    }

    private static byte[] Bgra(byte[] data)
    {
        var rgba = (byte[])data.Clone();
        for (int i = 0; i + 3 < rgba.Length; i += 4)
            (rgba[i], rgba[i + 2]) = (rgba[i + 2], rgba[i]);
        return rgba;
    }
}

internal class MaterialExporter(UMaterialInterface material) : ExporterBase(material)
{
    internal override (string, byte[]) Export()
        => (".json", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Object, Formatting.Indented)));
}
