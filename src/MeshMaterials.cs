/*
 * Fills empty material slots on a static mesh from its StaticMaterials property, then compares
 * per-slot override materials against the mesh's own. Each override that differs is passed to a
 * caller-supplied queue and recorded in a name map.
 */
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Objects.UObject;

static class MeshMaterials
{
    public static void RestoreStaticMaterials(UStaticMesh sm)
    {
        if (sm.StaticMaterials.Length != 0) return;
        var staticMaterials = sm.GetOrDefault("StaticMaterials", System.Array.Empty<FStaticMaterial>(), System.StringComparison.Ordinal);
        if (staticMaterials.Length == 0) return;
        // Both properties are set through reflection, and Materials is built from the same slots
        // so the two arrays match.
        typeof(UStaticMesh).GetProperty("StaticMaterials")!.SetValue(sm, staticMaterials);
        typeof(UStaticMesh).GetProperty("Materials")!.SetValue(sm, staticMaterials.Select(m => m.MaterialInterface).ToArray());
    }

    public static Dictionary<string, string>? OverrideMap(UStaticMesh mesh, FPackageIndex[] overrides, Action<CUE4Parse.UE4.Assets.Exports.UObject> queue)
    {
        RestoreStaticMaterials(mesh);
        Dictionary<string, string>? map = null;
        // Only slots present in both arrays are compared, so overrides beyond the mesh's slot
        // count are ignored.
        for (int i = 0; i < overrides.Length && i < mesh.StaticMaterials.Length; i++)
        {
            if (overrides[i]?.Load() is not CUE4Parse.UE4.Assets.Exports.Material.UMaterialInterface o) continue;
            var ownName = mesh.StaticMaterials[i].MaterialInterface?.Name;
            if (ownName is not null && ownName != o.Name)
            {
                queue(o);
                (map ??= [])[ownName] = o.Name;
            }
        }
        return map;
    }
}
