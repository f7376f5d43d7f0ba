// Part of the CUE4Parse stand-in (stubs/CUE4Parse): the export session that writes queued objects to disk.
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse_Conversion.Exporters;
using CUE4Parse_Conversion.Options;

namespace CUE4Parse_Conversion;

public class ExportResult(bool success, string objectPath, string diskFilePath, string error)
{
    public bool Success { get; } = success;
    public string ObjectPath { get; } = objectPath;
    public string DiskFilePath { get; } = diskFilePath;
    public string Error { get; } = error;
}

public class ExportSession
{
    public ExportSession(IFileProvider provider) { }

    private readonly List<ExporterBase> _queue = [];
    private readonly HashSet<string> _paths = [];

    public int TotalQueued => _queue.Count;

    // Static meshes, skeletal meshes, textures and materials; each object path is queued once.
    public void Add(UObject obj) => Add(obj switch
    {
        UStaticMesh mesh => new StaticMeshExporter(mesh),
        USkinnedAsset mesh => new SkinnedAssetExporter(mesh),
        UTexture texture => new TextureExporter(texture),
        UMaterialInterface material => new MaterialExporter(material),
        _ => throw new ArgumentException($"{obj.ExportType} can't be exported", nameof(obj)),
    });

    public void Add(ExporterBase exporter)
    {
        if (_paths.Add(exporter.Object.GetPathName()))
            _queue.Add(exporter);
    }

    // Writes every queued object to <baseDirectory>/<SavePath>.<ext>, one result per object; a
    // mesh's materials follow it, each path once in the session (a queued one in its own place).
    public Task<IEnumerable<ExportResult>> RunAsync(string baseDirectory, ExportOptions options) => Task.Run(() =>
    {
        var results = new List<ExportResult>();
        foreach (var exporter in _queue)
        {
            results.Add(Run(exporter, baseDirectory));
            foreach (var material in exporter.Materials.Where(m => m is not null && _paths.Add(m.GetPathName())))
                results.Add(Run(new MaterialExporter(material), baseDirectory));
        }
        return (IEnumerable<ExportResult>)results;
    });

    private static ExportResult Run(ExporterBase exporter, string baseDirectory)
    {
        string objectPath = exporter.Object.GetPathName();
        try
        {
            var (extension, data) = exporter.Export();
            string path = Path.Combine(baseDirectory, exporter.SavePath + extension);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, data);
            return new ExportResult(true, objectPath, path, null);
        }
        catch (Exception e)
        {
            Console.WriteLine($"export {objectPath}: {e.Message}");
            return new ExportResult(false, objectPath, null, e.Message);
        }
    }
}
