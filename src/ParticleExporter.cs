/*
 * For each distinct name, finds the first package whose path ends in "/name.uasset", ignoring
 * case. It writes every export's type, name and Properties to particles/name.json and passes
 * referenced objects to the caller's queue callback. ParticleModuleRequired exports give their
 * Material, plus its textures through QueueTextures, and ParticleModuleTypeDataMesh exports give
 * their Mesh. The count returned is the number of JSON files written, and names without a package
 * are only logged.
 */
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class ParticleExporter
{
    //Each particle system package is written as JSON of its exports.
    //Each pulls its emitter Materials and the TextureParameterValues Textures.
    public static int Write(IFileProvider provider, string outDir, IEnumerable<string> names, Action<UObject> queue)
    {
        string pd = Path.Combine(outDir, "particles");
        Directory.CreateDirectory(pd);
        int n = 0;
        foreach (string name in names.Distinct())
        {
            string key = provider.Files.Keys.FirstOrDefault(k => k.EndsWith("/" + name + ".uasset", StringComparison.OrdinalIgnoreCase));
            if (key == null)
            {
                Console.WriteLine("particles: " + name + ": no package"); continue;
            }
            // The path without its extension is what LoadPackage gets and what the JSON records as
            // Package.
            string pkg = key[..^".uasset".Length];
            List<UObject> exports = provider.LoadPackage(pkg).GetExports().ToList();
            JArray exportsJson = new();
            foreach (UObject e in exports)
            {
                // Each export goes through JSON text to reach its Properties, and a missing one
                // becomes an empty object.
                JObject json = JObject.Parse(JsonConvert.SerializeObject(e));
                exportsJson.Add(new JObject { ["Type"] = e.ExportType, ["Name"] = e.Name, ["Props"] = json["Properties"] ?? new JObject() });
                if (e.ExportType == "ParticleModuleRequired")
                {
                    UObject? mat = e.GetOrDefault<FPackageIndex>("Material")?.Load();
                    if (mat != null)
                    {
                        queue(mat);
                        QueueTextures(mat, queue);
                    }
                }
                if (e.ExportType == "ParticleModuleTypeDataMesh")
                {
                    UObject? mesh = e.GetOrDefault<FPackageIndex>("Mesh")?.Load();
                    if (mesh != null)
                    {
                        queue(mesh);
                    }
                }
            }
            JObject doc = new() { ["Name"] = name, ["Package"] = pkg, ["Exports"] = exportsJson };
            File.WriteAllText(Path.Combine(pd, name + ".json"), doc.ToString(Formatting.Indented));
            n++;
        }
        return n;
    }

    public static void QueueTextures(UObject material, Action<UObject> queue)
    {
        // Walks the material and then each Parent until one is missing or fails to load. No
        // texture is deduplicated, so the queue may receive the same one several times.
        for (UObject? m = material; m != null; m = m.GetOrDefault<FPackageIndex>("Parent")?.Load())
        {
            foreach (FStructFallback tpv in m.GetOrDefault<FStructFallback[]>("TextureParameterValues", []))
            {
                if (tpv.GetOrDefault<FPackageIndex>("ParameterValue")?.Load() is UTexture t)
                {
                    queue(t);
                }
            }
            // Scans every export of the package that owns this material, so texture expressions
            // from other objects in that package are queued too.
            if (m.Owner is { } owner)
            {
                foreach (UObject e in owner.GetExports())
                {
                    // The prefix match takes in every expression type whose name starts with it.
                    if (e.ExportType.StartsWith("MaterialExpressionTextureSampleParameter")
                        || e.ExportType == "MaterialExpressionTextureObjectParameter"
                        || e.ExportType == "MaterialExpressionSpriteTextureSampler")
                    {
                        if (e.GetOrDefault<FPackageIndex>("Texture")?.Load() is UTexture t)
                        {
                            queue(t);
                        }
                    }
                }
            }
        }
    }
}
