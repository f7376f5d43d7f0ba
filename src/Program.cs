/*
 * Drives the whole export from the command line. Main declares shared state: the file provider,
 * the output folder, the set of queued object paths, the mesh collision table, two export
 * sessions, the face list and the class exporter. It assigns this state after checking the
 * arguments, then runs a fixed sequence of steps. These steps write JSON for levels, kill cameras,
 * water, special moves, weather, classes, characters, sounds, widgets and particles, and queue
 * meshes, materials and textures through QueueExport. Only then do the queued sessions run,
 * followed by the steps that read the written files: GLB fixes, material textures, materials.json,
 * collision.json and the remaining exporters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CUE4Parse.Encryption.Aes;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Actor;
using CUE4Parse.UE4.Assets.Exports.Component;
using CUE4Parse.UE4.Assets.Exports.Component.Landscape;
using CUE4Parse.UE4.Assets.Exports.Component.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.Engine;
using CUE4Parse.UE4.Objects.Engine.Curves;
using CUE4Parse.UE4.Objects.PhysicsEngine;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Versions;
using CUE4Parse_Conversion;
using CUE4Parse_Conversion.Exporters;
using CUE4Parse_Conversion.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

partial class Program
{
    /// <summary>
    /// Returns 1 for missing arguments or an unusable game folder, and 0 after a full run; an
    /// exception from a step without its own catch ends the run.
    /// </summary>
    static async Task<int> Main(string[] args)
    {

        // Built on first use by EngineMesh, which happens only when a level references the engine
        // sky sphere.
        DefaultFileProvider engineProvider = null;
        string game;
        // The locals below are captured by the local functions. They are assigned only after the
        // argument checks, before any of those functions is called.
        DefaultFileProvider provider;
        string outDir;
        HashSet<string> queued;
        SortedDictionary<string, Collision.MeshShapes> meshCollision;
        ExportSession faceSession;
        List<string> faces;
        ExportSession session;
        ClassExporter classes;
        ExportOptions options;

        // Engine content (the sky sphere) lives outside the game folder's packages.
        UStaticMesh EngineMesh(string path)
        {
            if (engineProvider is null)
            {
                // The engine provider is rooted at the game's Engine folder and uses the same
                // engine version, texture platform and case-insensitive paths as the main
                // provider.
                engineProvider = new DefaultFileProvider(new DirectoryInfo(Path.Combine(game, "Engine")), SearchOption.AllDirectories,
                    new VersionContainer(EGame.GAME_UE4_18, ETexturePlatform.DesktopMobile), StringComparer.OrdinalIgnoreCase);
                engineProvider.Initialize();
                engineProvider.Mount();
            }
            try
            {
                // Returns the package's first static mesh export, or null when it has none; a
                // failed load is logged and also gives null.
                return engineProvider.LoadPackage(path).GetExports().OfType<UStaticMesh>().FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine($"engine mesh {path}: {e.Message}");
                return null;
            }
        }

        // The counselor animation list is the fixed set plus each grab kill's counselor-side
        // animation, without duplicates, and it is rebuilt on every call.
        string[] CounselorAnimations()
            => Mvp.CounselorAnims.Concat(GrabKills.All(provider).Select(g => g.Hers)).Distinct().ToArray();

        // The killer animation list is the fixed set, each grab kill's killer side, and every
        // weapon's light and heavy attack montage, recoil and impact animation, with empty names
        // dropped.
        string[] KillerAnimations()
            => Mvp.KillerAnims
                .Concat(GrabKills.All(provider).Select(g => g.His))
                .Concat(Weapons.All(provider, Mvp.Jasons)
                    .SelectMany(w => new[] { w.Light, w.Heavy })
                    .SelectMany(a => new[] { a.Montage, a.Recoil, a.Impact })
                    .Where(m => m.Length > 0))
                .Distinct().ToArray();

        List<string> ExportAnimSounds()
        {
            // Every collector below gets the same counselor-plus-killer animation list. Props,
            // blendables and gore can queue meshes and textures through QueueExport, so this has
            // to run before the sessions do.
            var (sounds, cues) = AnimSounds.Collect(provider, CounselorAnimations().Concat(KillerAnimations()));
            File.WriteAllText(Path.Combine(outDir, "anim_sounds.json"), sounds.ToString(Formatting.Indented));
            Console.WriteLine($"anim sounds: {sounds.Count} animations, {cues.Distinct().Count()} cues");
            var props = AnimSounds.Props(provider, CounselorAnimations().Concat(KillerAnimations()), QueueExport,
                m => new SkinnedAssetExporter(m).SavePath + ".glb");
            File.WriteAllText(Path.Combine(outDir, "anim_props.json"), props.ToString(Formatting.Indented));
            Console.WriteLine($"anim props: {props.Count} animations");
            var blendables = AnimSounds.Blendables(provider, CounselorAnimations().Concat(KillerAnimations()), QueueExport,
                t => t.GetPathName().Split('.')[0].TrimStart('/').Replace("Game/", "SummerCamp/Content/") + ".dds");
            File.WriteAllText(Path.Combine(outDir, "anim_blendables.json"), blendables.ToString(Formatting.Indented));
            var gore = AnimSounds.Gore(provider, CounselorAnimations().Concat(KillerAnimations()), QueueExport,
                t => t.GetPathName().Split('.')[0].TrimStart('/').Replace("Game/", "SummerCamp/Content/") + ".png");
            File.WriteAllText(Path.Combine(outDir, "anim_gore.json"), gore.ToString(Formatting.Indented));
            Console.WriteLine($"anim gore: {gore.Count} takes");
            Console.WriteLine($"anim blendables: {blendables.Count} animations");
            // The collected sound cues go back to the caller, which exports them together with the
            // other sound lists.
            return cues;
        }

        // Meshes, materials and textures are exported once each; faces go to their own session.
        void QueueExport(UObject obj)
        {
            // Only meshes, materials and textures are queued, and each object path (compared
            // ignoring case) only once. A repeat returns before any side effect.
            if (obj is not (UStaticMesh or USkeletalMesh or UMaterialInterface or UTexture) || !queued.Add(obj.GetPathName()))
                return;
            if (obj is UStaticMesh mesh)
            {
                // Static meshes get their materials restored and, when they have collision shapes,
                // an entry under their GLB path for collision.json.
                MeshMaterials.RestoreStaticMaterials(mesh);
                var shapes = Collision.Shapes(mesh);
                if (shapes != null)
                    meshCollision[MeshFile(mesh)] = shapes;
            }
            // Skeletal meshes named "..._Face" go only to the face session. Their GLB paths are
            // remembered so that FixMorphSeams can process them after export.
            if (obj is USkeletalMesh skeletal && skeletal.Name.EndsWith("_Face", StringComparison.OrdinalIgnoreCase))
            {
                faceSession.Add(obj);
                faces.Add(new SkinnedAssetExporter(skeletal).SavePath + ".glb");
                return;
            }
            session.Add(obj);
        }

        void QueuePackage(string path)
        {
            // Queues the static meshes, skeletal meshes and 2D textures of one package; the
            // printed count includes exports that were already queued.
            var package = provider.LoadPackage(PackagePath(path));
            int count = 0;
            foreach (var export in package.GetExports())
            {
                if (export is UStaticMesh or USkeletalMesh or UTexture2D)
                {
                    QueueExport(export);
                    count++;
                }
            }
            Console.WriteLine($"{path}: {count} meshes or textures");
        }

        // Writes levels/<map>.json: the map and every streamed sublevel's actors, placements and landscapes.
        void ExportLevel(string mapPath, params string[] extra)
        {
            // A breadth-first walk: the map first, then the given sublevels, then each level's
            // streaming levels as they are found. The seen set limits each path, compared ignoring
            // case, to one visit.
            var layout = new LevelLayout { Map = mapPath };
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<string>();
            pending.Enqueue(mapPath);
            foreach (string streamed in extra)
                pending.Enqueue(streamed);
            while (pending.Count > 0)
            {
                string levelPath = pending.Dequeue();
                if (!seen.Add(levelPath))
                    continue;
                UWorld world;
                try
                {
                    // A level whose package fails to load or holds no world is logged and skipped,
                    // and it is not added to Levels.
                    world = (UWorld)provider.LoadPackage(PackagePath(levelPath)).GetExports().First(x => x is UWorld);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"  skip {levelPath}: {e.Message}");
                    continue;
                }
                layout.Levels.Add(levelPath);
                foreach (var streaming in world.StreamingLevels ?? [])
                {
                    // Each streaming entry gives an object path such as "/Game/Maps/Sub.Sub", and
                    // its package part is queued.
                    string asset = streaming.Load<ULevelStreaming>()?.WorldAsset?.AssetPathName.Text;
                    if (!string.IsNullOrEmpty(asset))
                        pending.Enqueue(asset.Split('.')[0]);
                }
                var level = world.PersistentLevel.Load<ULevel>();
                if (level is null)
                    continue;

                string levelName = levelPath.Split('/').Last();
                // Components of the whole package are grouped by their outer's name, so that an
                // actor's components can be looked up by the actor's name.
                var components = world.Owner.GetExports()
                    .Where(x => x.Outer is not null && x.ExportType.EndsWith("Component"))
                    .GroupBy(x => x.Outer.Name.Text)
                    .ToDictionary(g => g.Key, g => g.ToList());
                foreach (var actorIndex in level.Actors)
                {
                    // Null indices and actors that fail to load are skipped without a message.
                    if (actorIndex is null || actorIndex.IsNull)
                        continue;
                    UObject actor;
                    try
                    {
                        actor = actorIndex.Load();
                    }
                    catch
                    {
                        continue;
                    }
                    if (actor is null)
                        continue;

                    // The root component's absolute transform becomes the actor transform; an
                    // actor without a root component gets none.
                    var root = actor.GetOrDefault<FPackageIndex>("RootComponent")?.Load<USceneComponent>();
                    var info = new ActorInfo
                    {
                        Level = levelName,
                        Name = actor.Name,
                        Class = actor.ExportType,
                        Transform = root is not null ? ToXform(root.GetAbsoluteTransform()) : null,
                    };
                    var parent = root?.GetOrDefault<FPackageIndex>("AttachParent")?.Load<USceneComponent>();
                    if (parent is not null)
                    {
                        string parentActor = parent.Outer?.Name.Text;
                        // An attach parent is recorded only when the parent component belongs to
                        // another actor, and a socket named "None" is stored as null.
                        if (parentActor != null && parentActor != actor.Name)
                        {
                            info.AttachParent = parentActor;
                            string socket = root.GetOrDefault<FName>("AttachSocketName").Text;
                            info.AttachSocket = socket != null && socket != "None" ? socket : null;
                        }
                    }
                    layout.Actors.Add(info);
                    try
                    {
                        // A class that fails to load is passed over silently, and the actor stays
                        // in the layout.
                        classes.Add(actor.Class?.Load());
                    }
                    catch
                    {
                    }

                    // Static mesh actors and blocking volumes get no props or components here.
                    // Their meshes come from the component pass below, and blocking volumes get
                    // their hulls in their own branch.
                    if (actor.ExportType is not ("StaticMeshActor" or "BlockingVolume"))
                    {
                        info.Props = ClassExporter.Sanitize(ClassExporter.PropsOf(actor));
                        info.Components = new List<JObject>();
                        foreach (var component in components.GetValueOrDefault(actor.Name) ?? new List<UObject>())
                        {
                            // Static mesh components are skipped here because the later pass
                            // writes them as placements.
                            if (component is UStaticMeshComponent)
                                continue;
                            string attachParent = null;
                            // AttachParent is looked up on the component and then on its
                            // templates, stopping at the first one that names a parent.
                            for (var o = component; o is not null && attachParent == null; o = o.Template?.Load())
                                attachParent = o.GetOrDefault<FPackageIndex>("AttachParent")?.Name;
                            var description = classes.Describe(component, component.Name, attachParent);
                            if (description is null)
                                continue;
                            // Scene components also get their absolute world transform.
                            if (component is USceneComponent scene)
                                description["World"] = ClassExporter.Xf(scene.GetAbsoluteTransform());
                            info.Components.Add(description);
                        }
                        // The world settings list the vehicles and items spawned at runtime, and
                        // their classes are added to the class export.
                        if (actor.ExportType == "SCWorldSettings")
                            QueueWorldSettingsClasses(info.Props);
                        if (actor.ExportType == "PostProcessVolume")
                        {
                            // The ambient cubemap's average color is stored, and its raw file
                            // written, only when the cubemap is half-float RGBA with data;
                            // otherwise neither prop is set.
                            var cube = actor.GetOrDefault<FStructFallback>("Settings")
                                ?.GetOrDefault<FPackageIndex>("AmbientCubemap")?.Load<UTextureCube>();
                            if (cube is not null)
                            {
                                float[] average = CubemapAverage(cube);
                                if (average != null)
                                {
                                    info.Props["AmbientCubemapAverage"] = new JArray(average);
                                    string cubeFile = WriteCubemap(cube, outDir);
                                    if (cubeFile != null)
                                        info.Props["AmbientCubemapFile"] = cubeFile;
                                }
                            }
                        }
                        if (actor.ExportType == "PostProcessVolume")
                        {
                            var lut = actor.GetOrDefault<FStructFallback>("Settings")
                                ?.GetOrDefault<FPackageIndex>("ColorGradingLUT")?.Load<UTexture>();
                            if (lut is not null)
                            {
                                // The LUT is queued for export, and its path is stored as the
                                // package path without the leading slash.
                                QueueExport(lut);
                                info.Props["ColorGradingLUTFile"] = lut.GetPathName().Split('.')[0].TrimStart('/');
                            }
                        }
                    }

                    if (actor.ExportType == "BlockingVolume")
                    {
                        var body = root?.GetOrDefault<FPackageIndex>("BrushBodySetup")?.Load() as UBodySetup;
                        // Each channel check runs on the root with "BlockAll" as its argument.
                        // Vehicle blocking is recorded for every blocking volume with a root,
                        // while the other flags and the hulls are recorded only when pawn, camera
                        // or world-dynamic is blocked.
                        bool pawn = root is not null && Collision.BlocksPawn(root, "BlockAll");
                        bool camera = root is not null && Collision.BlocksCamera(root, "BlockAll");
                        bool worldDynamic = root is not null && Collision.BlocksWorldDynamic(root, "BlockAll");
                        info.HullsBlockVehicle = root is not null && Collision.BlocksVehicle(root, "BlockAll");
                        if (root is not null && body?.AggGeom is not null && (pawn | camera | worldDynamic))
                        {
                            info.HullsBlockPawn = pawn;
                            info.HullsBlockCamera = camera;
                            info.HullsBlockWorldDynamic = worldDynamic;
                            var w = root.GetAbsoluteTransform();
                            // Each convex element with at least 4 vertices becomes a flat x, y, z
                            // list of world positions. The element's own transform is applied
                            // first, then the root's absolute transform.
                            info.Hulls = body.AggGeom.ConvexElems
                                .Where(c => c.VertexData is { Length: >= 4 })
                                .Select(c => c.VertexData.SelectMany(v =>
                                {
                                    var p = w.TransformPosition(c.Transform.TransformPosition(v));
                                    return new[] { p.X, p.Y, p.Z };
                                }).ToArray())
                                .ToList();
                        }
                    }
                    if (actor.ExportType == "AudioVolume")
                    {
                        var body = root?.GetOrDefault<FPackageIndex>("BrushBodySetup")?.Load() as UBodySetup;
                        if (root is not null && body?.AggGeom is not null)
                        {
                            var w = root.GetAbsoluteTransform();
                            // Audio volumes get hulls built the same way, with no blocking check.
                            info.Hulls = body.AggGeom.ConvexElems
                                .Where(c => c.VertexData is { Length: >= 4 })
                                .Select(c => c.VertexData.SelectMany(v =>
                                {
                                    var p = w.TransformPosition(c.Transform.TransformPosition(v));
                                    return new[] { p.X, p.Y, p.Z };
                                }).ToArray())
                                .ToList();
                        }
                    }
                    if (actor.ExportType is "NavMeshBoundsVolume" or "SCMiniMapVolume")
                    {
                        var body = root?.GetOrDefault<FPackageIndex>("BrushBodySetup")?.Load() as UBodySetup;
                        if (root is not null && body?.AggGeom is not null)
                        {
                            var w = root.GetAbsoluteTransform();
                            // Nav mesh bounds and minimap volumes keep only an axis-aligned box
                            // around all convex vertices, written as [minX, minY, minZ, maxX,
                            // maxY, maxZ]. Points (0,0,0) and (2,−1,5) give [0, −1, 0, 2, 0, 5].
                            var points = body.AggGeom.ConvexElems
                                .SelectMany(c => c.VertexData.Select(v => w.TransformPosition(c.Transform.TransformPosition(v))))
                                .ToList();
                            if (points.Count > 0)
                                info.Bounds =
                                [
                                    points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z),
                                    points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z),
                                ];
                        }
                    }
                    if (actor is ALandscapeProxy landscape)
                    {
                        // Landscapes are exported through the main session, and the layout records
                        // the GLB path they will get.
                        var exporter = new LandscapeMeshExporter(landscape);
                        session.Add(exporter);
                        layout.Landscapes.Add(new LandscapeInfo { Level = levelName, Actor = actor.Name, File = exporter.SavePath + ".glb" });
                        var surfaces = new SortedDictionary<string, int>();
                        foreach (var componentIndex in landscape.LandscapeComponents)
                        {
                            var landscapeComponent = componentIndex.Load<ULandscapeComponent>();
                            if (landscapeComponent is null)
                                continue;
                            // Each weightmap layer name maps to the surface of its physical
                            // material. A layer seen in several components keeps the last value,
                            // and the sorted map keeps surfaces.json in name order.
                            foreach (var allocation in landscapeComponent.GetWeightmapLayerAllocations())
                            {
                                var layer = allocation.LayerInfo.Load<UObject>();
                                if (layer is not null)
                                    surfaces[layer.Name] = Collision.SurfaceOf(layer.GetOrDefault<FPackageIndex>("PhysMaterial")?.Load<UObject>());
                            }
                        }
                        string dir = Path.Combine(outDir, exporter.SavePath);
                        Directory.CreateDirectory(dir);
                        // surfaces.json goes into a folder named after the exporter's save path,
                        // under the output folder.
                        File.WriteAllText(Path.Combine(dir, "surfaces.json"),
                            System.Text.Json.JsonSerializer.Serialize(surfaces, new JsonSerializerOptions { WriteIndented = true }));
                    }
                }

                // Every static mesh component in the level's package becomes a placement, whether
                // or not its actor was listed above.
                foreach (var export in world.Owner.GetExports())
                {
                    if (export is not UStaticMeshComponent meshComponent)
                        continue;
                    var mesh = meshComponent.GetOrDefault<FPackageIndex>("StaticMesh")?.Load<UStaticMesh>();
                    if (mesh is null)
                    {
                        var missing = meshComponent.GetOrDefault<FPackageIndex>("StaticMesh");
                        if (missing is not null && !missing.IsNull && missing.Name == "SM_SkySphere")
                            mesh = EngineMesh("Engine/Content/EngineSky/SM_SkySphere");
                    }
                    var meshIndex = meshComponent.GetOrDefault<FPackageIndex>("StaticMesh");
                    // For a sky sphere, the first override material's scalar and vector parameters
                    // become the layout's sky, and a later sky sphere replaces an earlier one. The
                    // textures sampled by that material's parent are queued.
                    if (meshIndex is not null && !meshIndex.IsNull && meshIndex.Name == "SM_SkySphere")
                    {
                        var sky = meshComponent.GetOrDefault<FPackageIndex[]>("OverrideMaterials", [])
                            .FirstOrDefault(m => m is not null && !m.IsNull)?.Load<UMaterialInstanceConstant>();
                        if (sky is not null)
                        {
                            var values = new JObject { ["Material"] = sky.Name };
                            foreach (var p in sky.ScalarParameterValues)
                                values[p.Name] = p.ParameterValue;
                            foreach (var p in sky.VectorParameterValues)
                                if (p.ParameterValue is { } c)
                                    values[p.Name] = new JArray(c.R, c.G, c.B);
                            layout.Sky = values;
                            var skyParent = sky.GetOrDefault<FPackageIndex>("Parent")?.Load<UObject>();
                            if (skyParent is not null)
                                foreach (var sample in skyParent.Owner.GetExports().Where(x => x.ExportType.StartsWith("MaterialExpressionTextureSample")))
                                    if (sample.GetOrDefault<FPackageIndex>("Texture")?.Load<UObject>() is UTexture texture)
                                        QueueExport(texture);
                        }
                    }
                    // A component whose mesh could not be loaded produces no placement.
                    if (mesh is null)
                        continue;

                    QueueExport(mesh);
                    // Hidden is set when the component is hidden in game or not visible, with
                    // visibility defaulting to true. Materials holds each override slot's path,
                    // null for empty slots. CullDistance is the smallest positive of the three
                    // distances, or 0 when none is positive: [0, 15000, 20000] gives 15000.
                    var placement = new Placement
                    {
                        Level = levelName,
                        Component = export.GetPathName(),
                        Mesh = mesh.GetPathName(),
                        File = MeshFile(mesh),
                        Hidden = meshComponent.GetOrDefault<bool>("bHiddenInGame") || !meshComponent.GetOrDefault("bVisible", true),
                        Materials = meshComponent.GetOrDefault<FPackageIndex[]>("OverrideMaterials", [])
                            .Select(m => m?.ResolvedObject?.GetPathName(true)).ToArray(),
                        MaterialMap = MeshMaterials.OverrideMap(mesh, meshComponent.GetOrDefault<FPackageIndex[]>("OverrideMaterials", []), QueueExport),
                        BlocksPawn = Collision.BlocksPawn(meshComponent, "BlockAll"),
                        BlocksCamera = Collision.BlocksCamera(meshComponent, "BlockAll"),
                        BlocksWorldDynamic = Collision.BlocksWorldDynamic(meshComponent, "BlockAll"),
                        BlocksVehicle = Collision.BlocksVehicle(meshComponent, "BlockAll"),
                        BlocksVisibility = Collision.BlocksVisibility(meshComponent, "BlockAll"),
                        CastShadow = meshComponent.GetOrDefault("CastShadow", true),
                        CullDistance = new[]
                        {
                            meshComponent.GetOrDefault<int>("InstanceEndCullDistance"),
                            (int)meshComponent.GetOrDefault<float>("LDMaxDrawDistance"),
                            (int)meshComponent.GetOrDefault<float>("CachedMaxDrawDistance"),
                        }.Where(d => d > 0).DefaultIfEmpty(0).Min(),
                    };
                    // Spline mesh components also carry their spline parameters.
                    if (meshComponent.ExportType == "SplineMeshComponent")
                        placement.Spline = SplineMeshParams(meshComponent);
                    // Instanced components (registered as F13InstancedMeshComponent at startup)
                    // store each instance's transform composed with the component's world
                    // transform, instead of a single transform.
                    var worldTransform = WorldTransform(meshComponent);
                    if (meshComponent is F13InstancedMeshComponent instanced)
                        placement.Instances = instanced.Instances.Select(x => ToXform(x.TransformData * worldTransform)).ToList();
                    else
                        placement.Transform = ToXform(worldTransform);
                    layout.Placements.Add(placement);
                }
                // The count includes null and unloadable actor entries.
                Console.WriteLine($"  {levelPath}: {level.Actors.Length} actors");
            }
            // One file is written per map, named after the map's last path segment, and it holds
            // all visited sublevels.
            string layoutFile = Path.Combine(outDir, "levels", layout.Map.Split('/').Last() + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(layoutFile));
            File.WriteAllText(layoutFile, JsonConvert.SerializeObject(layout));
            Console.WriteLine($"{layoutFile}: {layout.Placements.Count} placements, {layout.Actors.Count} actors, {layout.Landscapes.Count} landscapes");
        }

        // Classes the world settings spawn at runtime.
        void QueueWorldSettingsClasses(JObject settings)
        {
            // Three JSONPath queries collect vehicle classes, large item classes and small item
            // classes from the world settings props; missing values give null and are skipped.
            foreach (string name in settings.SelectTokens("VehiclesToSpawn[*].VehicleClasses[*]")
                         .Concat(settings.SelectTokens("LargeItemSpawnData[*].ActorClass"))
                         .Concat(settings.SelectTokens("SmallItemSpawnData[*].ItemClass"))
                         .Select(t => (string)t))
            {
                if (name != null)
                    AddClass(name);
            }
        }

        void AddClass(string name)
        {
            // Names without the "_C" suffix are treated as native classes and go to AddNative.
            if (!name.EndsWith("_C"))
            {
                classes.AddNative(name);
                return;
            }
            // A blueprint class "BP_Car_C" is looked for in any package file ending in
            // "/BP_Car.uasset", ignoring case.
            string packageName = name[..^2];
            var files = provider.Files.Keys
                .Where(k => k.EndsWith("/" + packageName + ".uasset", StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (files.Count == 0)
            {
                Console.WriteLine("  no package for class " + name);
                return;
            }
            // Candidate packages are tried in order. The first one that holds an export with
            // exactly the class name is added, and a load error only moves on to the next
            // candidate.
            foreach (string file in files)
            {
                try
                {
                    var cls = provider.LoadPackage(file).GetExports().FirstOrDefault(x => x.Name == name);
                    if (cls is null)
                        continue;
                    classes.Add(cls);
                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"  class {name}: {e.Message}");
                }
            }
            Console.WriteLine($"  no class {name} in {string.Join(", ", files)}");
        }

        // kill_cameras.json: each kill's camera spline with its placement and the camera's shake frequency.
        void ExportKillCameras()
        {
            var cameras = new JObject();
            // The list is the fixed kill cameras plus one per grab kill, whose output path is
            // turned back into a "/Game/" object path; duplicates are dropped.
            foreach (string camera in Mvp.KillCameras
                         .Concat(GrabKills.All(provider).Select(g => "/Game/" + g.Path.Replace("SummerCamp/Content/", "").Replace("Game/", "")))
                         .Distinct())
            {
                // A camera entry has the form "package#component#camera", where the last two parts
                // are optional; "/Game/K/Kill_01#Spline2" is saved as "Kill_01_Spline2".
                string[] parts = camera.Split('#');
                string package = parts[0];
                string name = parts.Length <= 1
                    ? package.Split('/')[^1]
                    : package.Split('/')[^1] + "_" + parts[1];
                // Part i matches when it is absent, or when it equals the export name with or
                // without the "_GEN_VARIABLE" suffix.
                bool matches(UObject x, int i)
                    => parts.Length <= i || x.Name == parts[i] + "_GEN_VARIABLE" || x.Name == parts[i];
                try
                {
                    var exports = provider.LoadPackage(PackagePath(package)).GetExports().ToList();
                    var splineComponent = exports.FirstOrDefault(x => x.ExportType == "SCCameraSplineComponent" && matches(x, 1));
                    var splineCamera = exports.FirstOrDefault(x => x.ExportType == "SCSplineCamera" && matches(x, 2));
                    // The export is serialized to JSON and its Properties read back, so the spline
                    // curves are copied as the library serializes them.
                    var props = splineComponent is null ? null : JObject.Parse(JsonConvert.SerializeObject(splineComponent))["Properties"];
                    var spline = props?["SplineCurves"] as JObject;
                    if (spline is not null)
                    {
                        // The component's relative location and rotation and the camera's shake
                        // frequency are merged into the spline object when present.
                        if (props["RelativeLocation"] is not null)
                            spline["RelativeLocation"] = props["RelativeLocation"];
                        if (props["RelativeRotation"] is not null)
                            spline["RelativeRotation"] = props["RelativeRotation"];
                        var cameraProps = splineCamera is null ? null : JObject.Parse(JsonConvert.SerializeObject(splineCamera))["Properties"];
                        if (cameraProps?["HandicamShakeFrequency"] is not null)
                            spline["HandicamShakeFrequency"] = cameraProps["HandicamShakeFrequency"];
                    }
                    // An entry without a spline is logged and left out of kill_cameras.json.
                    if (spline is null)
                    {
                        Console.WriteLine($"kill camera {name}: no spline");
                        continue;
                    }
                    cameras[name] = spline;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"kill camera {name}: {e.Message}");
                }
            }
            File.WriteAllText(Path.Combine(outDir, "kill_cameras.json"), cameras.ToString(Formatting.Indented));
            Console.WriteLine($"kill_cameras.json: {cameras.Count} kills");
        }

        // water.json: the main map's water volumes with their brush boxes.
        void ExportWater()
        {
            var volumes = new JArray();
            // Only the main map package is scanned, not its sublevels, and any export with
            // bWaterVolume set counts.
            foreach (var export in provider.LoadPackage(PackagePath(Mvp.Map)).GetExports())
            {
                if (!export.GetOrDefault<bool>("bWaterVolume"))
                    continue;
                var body = export.GetOrDefault<FPackageIndex>("BrushComponent")?.Load<UObject>()
                    ?.GetOrDefault<FPackageIndex>("BrushBodySetup")?.Load<UObject>();
                var props = body is null ? null : JObject.Parse(JsonConvert.SerializeObject(body))["Properties"];
                var boxes = new JArray();
                // Each convex element's ElemBox becomes a Min/Max box, and elements without one
                // are skipped. FluidFriction falls back to 0.3 when the export doesn't set it.
                foreach (var elem in props?["AggGeom"]?["ConvexElems"] ?? new JArray())
                {
                    var box = elem["ElemBox"];
                    if (box is not null)
                        boxes.Add(new JObject { ["Min"] = box["Min"], ["Max"] = box["Max"] });
                }
                volumes.Add(new JObject
                {
                    ["Name"] = export.Name,
                    ["Class"] = export.ExportType,
                    ["FluidFriction"] = export.GetOrDefault("FluidFriction", 0.3f),
                    ["Boxes"] = boxes,
                });
            }
            File.WriteAllText(Path.Combine(outDir, "water.json"), volumes.ToString(Formatting.Indented));
            Console.WriteLine($"water.json: {volumes.Count} water volumes");
        }

        void WriteCollision()
        {
            string file = Path.Combine(outDir, "collision.json");
            // The table is keyed by mesh GLB path and filled by QueueExport during all earlier
            // steps, so it is written after everything that queues meshes.
            File.WriteAllText(file, JsonConvert.SerializeObject(meshCollision));
            Console.WriteLine($"{file}: {meshCollision.Count} meshes with collision; profiles used: "
                              + string.Join(", ", Collision.Used.Select(kv => $"{kv.Key} {kv.Value}")));
        }

        // special_moves.json: the interpolation settings of every special move blueprint.
        void ExportSpecialMoves()
        {
            var moves = new JObject();
            // Every special move package under the SpecialMoves blueprint folder, in sorted order.
            foreach (string key in provider.Files.Keys
                         .Where(k => k.StartsWith("SummerCamp/Content/Blueprints/SpecialMoves/") && k.EndsWith(".uasset"))
                         .Order())
            {
                string name = key.Split('/')[^1][..^".uasset".Length];
                try
                {
                    // The class object path is "<package>.<name>_C". Its class default object
                    // holds the values, and any value missing there takes the listed default.
                    var defaults = provider.LoadPackageObject<UBlueprintGeneratedClass>(key[..^".uasset".Length] + "." + name + "_C")
                        .ClassDefaultObject.Load();
                    if (defaults is null)
                        continue;
                    moves[name + "_C"] = new JObject
                    {
                        ["InterpToInteraction"] = defaults.GetOrDefault("bInterpToInteraction", true),
                        ["InterpolationTime"] = defaults.GetOrDefault("InterpolationTime", 0.15f),
                        ["MoveToward"] = defaults.GetOrDefault("bMoveToward", true),
                        ["MoveThreshold"] = defaults.GetOrDefault("MoveThreshold", 15f),
                        ["SweepTestOnLerp"] = defaults.GetOrDefault("bSweepTestOnLerp", true),
                    };
                }
                catch (Exception e)
                {
                    Console.WriteLine($"special move {name}: {e.Message}");
                }
            }
            File.WriteAllText(Path.Combine(outDir, "special_moves.json"), moves.ToString(Formatting.Indented));
            Console.WriteLine($"special_moves.json: {moves.Count} moves");
        }

        // weather.json: lightning timing and curves.
        void ExportWeather()
        {
            // The lightning blueprint's class default object supplies the timing values and the
            // curves.
            var zeus = provider.LoadPackageObject<UBlueprintGeneratedClass>("SummerCamp/Content/Blueprints/SCZeus_BP.SCZeus_BP_C")
                .ClassDefaultObject.Load();
            var curves = new JArray();
            foreach (var curve in zeus.GetOrDefault<FPackageIndex[]>("LightningCurves", []))
            {
                var keys = curve.Load()?.GetOrDefault<FStructFallback>("FloatCurve")
                    ?.GetOrDefault<FRichCurveKey[]>("Keys", []) ?? [];
                // Each curve becomes a list of keys, and interpolation modes other than linear and
                // constant are written as "cubic".
                curves.Add(new JArray(keys.Select(k => new JObject
                {
                    ["Time"] = k.Time,
                    ["Value"] = k.Value,
                    ["ArriveTangent"] = k.ArriveTangent,
                    ["LeaveTangent"] = k.LeaveTangent,
                    ["Interp"] = k.InterpMode switch
                    {
                        ERichCurveInterpMode.RCIM_Linear => "linear",
                        ERichCurveInterpMode.RCIM_Constant => "constant",
                        _ => "cubic",
                    },
                })));
            }
            // Timing values missing from the class default object fall back to the listed numbers.
            var weather = new JObject
            {
                ["InitialDelay"] = zeus.GetOrDefault("InitialDelay", 2),
                ["MinTimeBetweenLightning"] = zeus.GetOrDefault("MinTimeBetweenLightning", 8),
                ["MaxTimeBetweenLightning"] = zeus.GetOrDefault("MaxTimeBetweenLightning", 25),
                ["LightningSoundThreshold"] = zeus.GetOrDefault("LightningSoundThreshold", 3f),
                ["LightningCurves"] = curves,
            };
            File.WriteAllText(Path.Combine(outDir, "weather.json"), weather.ToString());
            Console.WriteLine($"weather.json: {curves.Count} lightning curves");
        }

        // classes.json: the game's classes, then the kill and impact classes their components name.
        void ExportClasses()
        {
            // Runs in three rounds: first the fixed and grab-kill classes, then the kill classes
            // named by components' KillInfo props, then the impact effect classes. Each round
            // reads classes.Classes as the previous Run left it and adds only "_C" names that are
            // not there yet.
            foreach (string name in Mvp.Classes.Concat(GrabKills.All(provider).Select(g => g.Class)).Distinct())
                AddClass(name);
            GrabKills.Write(provider, outDir);
            classes.Run();
            // Components whose KillInfo names a blueprint class that has not been exported yet add
            // that class.
            foreach (string name in classes.Classes.Values
                         .SelectMany(c => c["Components"] as JArray ?? new JArray())
                         .Select(c => c["Props"]?["KillInfo"]?.ToString())
                         .Where(n => n != null && n.EndsWith("_C") && !classes.Classes.ContainsKey(n))
                         .Distinct().ToList())
                AddClass(name);
            classes.Run();
            // Then the impact effect classes that any exported class names, in any of three props.
            foreach (string name in classes.Classes.Values
                         .SelectMany(c => new[] { c["Props"]?["ImpactEffectClass"], c["Props"]?["PelletImpactTemplate"], c["Props"]?["ImpactTemplate"] })
                         .Select(t => t?.ToString())
                         .Where(n => n != null && n.EndsWith("_C") && !classes.Classes.ContainsKey(n))
                         .Distinct().ToList())
                AddClass(name);
            classes.Run();
            string file = Path.Combine(outDir, "classes.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(classes.Classes));
            Console.WriteLine($"{file}: {classes.Classes.Count} classes");
        }

        // Exports the default textures of every material already written out, unless exported before.
        async Task<List<ExportResult>> ExportMaterialTextures()
        {
            // A separate session, so only the textures that are still missing run here.
            var extra = new ExportSession(null);
            string root = Path.Combine(Path.GetFullPath(outDir), "SummerCamp");
            if (!Directory.Exists(root))
                return [];

            // Each .json under the output's SummerCamp folder is taken as an exported object. Its
            // package is the relative path without ".json" and its name is the file name; objects
            // that fail to load are skipped.
            foreach (string file in Directory.EnumerateFiles(root, "*.json", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(Path.GetFullPath(outDir), file).Replace(Path.DirectorySeparatorChar, '/');
                // "SummerCamp/Content/Materials/M_Rock.json" gives package
                // "SummerCamp/Content/Materials/M_Rock" and export name "M_Rock".
                string path = rel[..^".json".Length];
                CUE4Parse.UE4.Assets.Exports.UObject export;
                try
                {
                    export = provider.LoadPackage(path).GetExports()
                        .FirstOrDefault(e => e.Name.Equals(Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase));
                }
                catch { continue; }
                if (export is CUE4Parse.UE4.Assets.Exports.Material.UMaterialInterface)
                    ParticleExporter.QueueTextures(export, t =>
                    {
                        string path = t.GetPathName().Split('.')[0].TrimStart('/');
                        if (path.StartsWith("Game/")) path = "SummerCamp/Content/" + path["Game/".Length..];
                        // A texture is added only if its path was never queued and no .png exists
                        // at its output path. Adding it to queued also blocks a later duplicate.
                        if (queued.Add(t.GetPathName()) && !File.Exists(Path.Combine(outDir, path + ".png")))
                            extra.Add(t);
                    });
            }
            Console.WriteLine($"materials' default textures: {extra.TotalQueued} to export");
            // Called after the main sessions, since it reads the files they wrote.
            return [.. await extra.RunAsync(outDir, options)];
        }

        // Writes materials.json: every exported material with its output file, blend mode,
        // two-sidedness and parameters.
        void ExportMaterials()
        {
            string root = Path.GetFullPath(outDir);
            SortedDictionary<string, MaterialInfo> materials = new(StringComparer.OrdinalIgnoreCase);
            string content = Path.Combine(root, "SummerCamp");
            if (!Directory.Exists(content)) return;
            // The same scan as ExportMaterialTextures, keeping only exports whose type contains
            // "Material".
            foreach (string file in Directory.EnumerateFiles(content, "*.json", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/');
                string path = rel[..^".json".Length];
                CUE4Parse.UE4.Assets.Exports.UObject export;
                try
                {
                    export = provider.LoadPackage(path).GetExports()
                        .FirstOrDefault(e => e.Name.Equals(Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase));
                }
                catch { continue; }
                if (export is null || !export.ExportType.Contains("Material")) continue;

                string blend = null;
                bool? twoSided = null;
                {
                    CUE4Parse.UE4.Assets.Exports.UObject o = export;
                    // Blend mode and two-sidedness come from the nearest object in the Parent
                    // chain that overrides them, or else from the base Material's own values.
                    while (o is not null && (blend is null || twoSided is null))
                    {
                        var over = o.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback>("BasePropertyOverrides");
                        if (blend is null && over is not null && over.GetOrDefault<bool>("bOverride_BlendMode"))
                            blend = over.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("BlendMode").Text;
                        // Two-sidedness is taken here only when the override flag is set;
                        // otherwise it stays null so the next parent can supply it.
                        twoSided ??= over is not null && over.GetOrDefault<bool>("bOverride_TwoSided")
                            ? over.GetOrDefault<bool>("TwoSided") : (bool?)null;
                        if (o.ExportType == "Material")
                        {
                            blend ??= o.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("BlendMode").Text;
                            twoSided ??= o.GetOrDefault<bool>("TwoSided");
                        }
                        // Moves to the parent, and a Material without a Parent ends the loop.
                        o = o.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Parent")?.Load();
                    }
                }
                // Enum names can come qualified; only the last part is kept.
                blend = string.IsNullOrEmpty(blend) || blend == "None" ? "BLEND_Opaque" : blend.Split(':')[^1];

                // A material with no two-sided value anywhere in its chain ends up one-sided.
                var info = new MaterialInfo
                {
                    File = rel,
                    Blend = blend,
                    TwoSided = twoSided ?? false,
                };
                CollectParameters(export, info);
                // Materials are keyed by object name, ignoring case, so a later file with the same
                // name replaces an earlier entry.
                materials[export.Name] = info;
            }
            string materialsFile = Path.Combine(root, "materials.json");
            // IncludeFields makes the serializer write public fields as well as properties.
            File.WriteAllText(materialsFile, System.Text.Json.JsonSerializer.Serialize(materials,
                new JsonSerializerOptions { IncludeFields = true }));
            Console.WriteLine($"{materialsFile}: {materials.Count} materials, {materials.Values.Count(m => m.Blend != "BLEND_Opaque")} not opaque");
            // Prints the 15 masters used by the most materials.
            foreach (var g in materials.Values.GroupBy(m => m.Master).OrderByDescending(g => g.Count()).Take(15))
                Console.WriteLine($"  {g.Count(),4} {g.Key}");
        }

        // Returns the value after the first occurrence of a flag, or null when the flag is absent
        // or comes last; "--out x" gives "x".
        string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        game = Arg("--game");
        outDir = Arg("--out");
        // Both --game and --out are required, while --tuning is optional.
        if (game is null || outDir is null)
        {
            Console.Error.WriteLine("usage: Exporter --game <install folder> --out <output folder> [--tuning <file>]");
            return 1;
        }
        // The game folder is checked before any provider is created, so a stock install stops here
        // with an explanation.
        if (CheckGameFolder(game) is { } problem)
        {
            Console.Error.WriteLine(problem);
            return 1;
        }
        // Collision profiles are loaded before the provider is built and before anything is queued
        // or checked against them.
        Collision.LoadProfiles(game);
        // These instanced component types are read as F13InstancedMeshComponent so that the
        // placement pass gets their instances. Registration has to happen before any package is
        // loaded.
        foreach (string type in new[] { "InstancedStaticMeshComponent", "HierarchicalInstancedStaticMeshComponent", "FoliageInstancedStaticMeshComponent" })
            ObjectTypeRegistry.RegisterClass(type, typeof(F13InstancedMeshComponent));
        // Content is read from the SummerCamp folder with the same engine version and path rules
        // as the engine provider.
        provider = new DefaultFileProvider(new DirectoryInfo(Path.Combine(game, "SummerCamp")), SearchOption.AllDirectories,
            new VersionContainer(EGame.GAME_UE4_18, ETexturePlatform.DesktopMobile), StringComparer.OrdinalIgnoreCase);
        provider.Initialize();
        provider.Mount();
        Directory.CreateDirectory(outDir);
        // Object paths and output paths compare ignoring case, matching the provider's path
        // comparer.
        queued = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        meshCollision = new SortedDictionary<string, Collision.MeshShapes>(StringComparer.OrdinalIgnoreCase);
        faces = [];
        session = new ExportSession(null);
        faceSession = new ExportSession(null);
        options = new ExportOptions();
        // The class exporter queues assets through QueueExport and names mesh files the same way
        // as placements and the face list; other objects get null.
        classes = new ClassExporter(provider, QueueExport, o => o switch
        {
            UStaticMesh m => MeshFile(m),
            USkeletalMesh m => new SkinnedAssetExporter(m).SavePath + ".glb",
            _ => null,
        });

        // Queueing order: the fixed assets first, then the main map with its weathers and layouts
        // as extra sublevels in one file, then the intro, outro and hunter levels, each in its own
        // file.
        foreach (string asset in Mvp.Assets)
            QueuePackage(asset);
        ExportLevel(Mvp.Map, [.. Mvp.Weathers, .. Mvp.Layouts]);
        foreach (string level in new[] { Mvp.IntroLevel, Mvp.OutroLevel, Mvp.HunterLevel })
            ExportLevel(level);
        SequenceExporter.Write(provider, outDir, Mvp.Sequences);
        ExportKillCameras();
        ExportWater();
        ExportSpecialMoves();
        ExportWeather();
        ExportClasses();
        Weapons.Write(provider, outDir, Mvp.Jasons, QueueExport);
        var characters = new CounselorExporter(provider, outDir, QueueExport);
        // A counselor or killer that fails is logged and skipped, and the animation lists are
        // rebuilt for each one.
        foreach (string name in Mvp.Counselors)
            try { characters.Export($"/Game/Characters/Counselors/{name}/{name}_Counselor", CounselorAnimations(), Mvp.KeepRoot); }
            catch (Exception e) { Console.WriteLine($"counselor {name}: {e.Message}"); }
        foreach (string jason in Mvp.Jasons)
            try { characters.ExportKiller(jason, KillerAnimations(), Mvp.KeepRoot); }
            catch (Exception e) { Console.WriteLine($"killer {jason}: {e.Message}"); }
        // Perks, emotes and the prop animations for tent, car, trap and placed kill props follow
        // the characters.
        characters.ExportPerks();
        characters.ExportEmotes();
        characters.ExportPropAnims(Mvp.TentMesh, Mvp.TentAnims);
        characters.ExportPropAnims(Mvp.CarMesh, Mvp.CarAnims);
        characters.ExportPropAnims(Mvp.TrapMesh, Mvp.TrapAnims);
        // Each placed kill prop exports its mesh with a single animation.
        foreach (var (mesh, anim) in Mvp.PlacedKillProps)
            characters.ExportPropAnims(mesh, [anim]);
        AnimExporter.Write(provider, outDir, Mvp.Montages);
        var sounds = new SoundExporter(provider, outDir, PackagePath);
        // Sounds combine the animation cues (whose collection also writes the anim JSON files),
        // the fixed list, class sounds and footstep tables.
        sounds.Export([.. ExportAnimSounds(), .. Mvp.Sounds, .. sounds.ClassSounds(), .. sounds.FootstepTables()]);
        sounds.WriteSoundClasses();
        sounds.WriteSoundMixes(Mvp.SoundMixes);
        var widgets = new WidgetExporter(provider, outDir, QueueExport, PackagePath);
        widgets.Fonts(game);
        Console.WriteLine($"widget trees: {widgets.Trees(Mvp.Widgets)}");
        widgets.ClassTextures();
        // Tuning gets the --tuning value, which is null when the flag is not given.
        Tuning.Write(provider, game, Arg("--tuning"));

        // The particle systems the written JSON names: ParticleSystem'Name' references and the body
        // parts' BloodEffect names.
        var particleNames = new[] { Path.Combine(outDir, "classes.json") }
            .Concat(new[] { "levels", "counselors", "killers" }.Select(d => Path.Combine(outDir, d)).Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "*.json")))
            .Where(File.Exists)
            .SelectMany(f => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(f), @"ParticleSystem'([^']+)'|""BloodEffect"":\s*""([^""]+)"""))
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        // Names are matched in classes.json and in the levels, counselors and killers JSON files.
        // ParticleSystem'/Game/FX/P_Hit.P_Hit' yields the quoted path, and "BloodEffect":
        // "P_Blood" yields P_Blood. The query is deferred, so the files are read only when Write
        // enumerates the names.
        Console.WriteLine($"particles: {ParticleExporter.Write(provider, outDir, particleNames, QueueExport)} systems");

        // Both sessions run only now, after every step has queued its assets, and the face session
        // runs after the main one.
        var written = (await session.RunAsync(outDir, options)).Concat(await faceSession.RunAsync(outDir, options)).ToList();
        // Morph seams are fixed on the face GLBs before the empty-accessor pass rewrites the same
        // files.
        foreach (string face in faces)
            FixMorphSeams(Path.Combine(outDir, face));
        // Every successful GLB from either session gets its accessors without data pointed at
        // zeros.
        foreach (var result in written.Where(r => r.Success && r.DiskFilePath.EndsWith(".glb")))
            FillEmptyAccessors(result.DiskFilePath);
        // Material textures and materials.json need the files the sessions just wrote, and
        // collision.json needs every queued mesh, so these steps come last.
        await ExportMaterialTextures();
        ExportMaterials();
        WriteCollision();
        DdsExporter.WriteAll(provider, outDir);
        Enlighten.Write(game, outDir);
        // The nav mesh covers the main map and the same weather and layout sublevels as that map's
        // level export.
        NavMeshExporter.Write(provider, [Mvp.Map, .. Mvp.Weathers, .. Mvp.Layouts], PackagePath, outDir);
        return 0;
    }

    // Everything a material instance overrides, plus the Master at the top of the Parent chain.
    static void CollectParameters(
        CUE4Parse.UE4.Assets.Exports.UObject mat, MaterialInfo info)
    {
        var o = mat;
        // Walks up from the given material. At each instance, parameters are added with TryAdd, so
        // the value closest to the starting material wins over its parents and over the graph
        // defaults.
        while (o is not null)
        {
            if (o.ExportType == "Material")
            {
                // The base Material ends the walk: its name becomes the Master, and its graph
                // supplies defaults only for parameters not set yet.
                info.Master = o.Name;
                // Default values of the parameters in this graph.
                foreach (var e in o.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex[]>(
                    "Expressions", [])!.Select(x => x.Load()).OfType<CUE4Parse.UE4.Assets.Exports.UObject>())
                {
                    string name = e.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("ParameterName").Text;
                    // A sprite texture sampler without a parameter name is recorded as
                    // "SpriteTexture", and other unnamed expressions are skipped.
                    if (string.IsNullOrEmpty(name) || name == "None")
                        if (e.ExportType == "MaterialExpressionSpriteTextureSampler")
                            name = "SpriteTexture";
                    if (string.IsNullOrEmpty(name) || name == "None") continue;
                    switch (e.ExportType)
                    {
                        case "MaterialExpressionScalarParameter":
                            info.Scalars.TryAdd(name, e.GetOrDefault<float>("DefaultValue"));
                            break;
                        case "MaterialExpressionVectorParameter":
                            {
                                var c = e.GetOrDefault<FLinearColor>("DefaultValue");
                                info.Vectors.TryAdd(name, [c.R, c.G, c.B, c.A]);
                            }
                            break;
                        case "MaterialExpressionStaticSwitchParameter":
                            info.Switches.TryAdd(name, e.GetOrDefault<bool>("DefaultValue"));
                            break;
                        case "MaterialExpressionTextureObjectParameter":
                        case "MaterialExpressionSpriteTextureSampler":
                            {
                                string t = PackageName(
                                    e.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Texture"));
                                if (t is not null) info.Textures.TryAdd(name, t);
                            }
                            break;
                        default:
                            // Every texture sample parameter variant, meaning any type starting
                            // with this prefix, records its texture's package path.
                            if (e.ExportType.StartsWith("MaterialExpressionTextureSampleParameter"))
                            {
                                string t = PackageName(
                                    e.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Texture"));
                                if (t is not null) info.Textures.TryAdd(name, t);
                            }
                            break;
                    }
                }
                info.Landscape = LandscapeGraph(o);
                // For these masters, function-call textures are slotted by texture name suffix
                // first.
                string[] suffixSlottedMasters =
                [
                    "M_JasonV3_Axe", "M_JasonV4_PigSplitter",
                    "M_JasonV5_Shears", "M_JasonV8_Axe",
                    "M_Weapon_Spear_01b_BloodMask",
                ];
                FunctionCallTextures(o, info, bySuffix: suffixSlottedMasters.Contains(o.Name));
                return;
            }

            // Instance overrides: scalars, colors as RGBA, and textures as package paths.
            var values = o.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback[]>("ScalarParameterValues", []);
            foreach (var p in values)
                info.Scalars.TryAdd(ParameterName(p), p.GetOrDefault<float>("ParameterValue"));
            var colors = o.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback[]>("VectorParameterValues", []);
            foreach (var p in colors)
            {
                var c = p.GetOrDefault<CUE4Parse.UE4.Objects.Core.Math.FLinearColor>("ParameterValue");
                info.Vectors.TryAdd(ParameterName(p), [c.R, c.G, c.B, c.A]);
            }
            var textures = o.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback[]>("TextureParameterValues", []);
            foreach (var p in textures)
            {
                string texture = PackageName(p.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("ParameterValue"));
                if (texture is not null) info.Textures.TryAdd(ParameterName(p), texture);
            }
            // Static switches count only where the instance overrides them.
            if (o is UMaterialInstance mi && mi.StaticParameters is { } set)
                foreach (var sw in set.StaticSwitchParameters.Where(s => s.bOverride))
                    info.Switches.TryAdd(sw.ParameterInfo.Name.Text, sw.Value);
            // Continues with the parent instance or Material; a chain without a Material leaves
            // Master unset.
            o = o.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Parent")?.Load();
        }
    }

    /// <summary>
    /// Gives the package path of the referenced object without its object name and leading slash:
    /// "/Game/T/Rock.Rock" gives "Game/T/Rock". Returns null when the index doesn't resolve.
    /// </summary>
    static string PackageName(CUE4Parse.UE4.Objects.UObject.FPackageIndex index)
    {
        string path = index?.ResolvedObject?.GetPathName(true);
        if (path is null) return null;
        return path.Split('.')[0].TrimStart('/');
    }

    /// <summary>
    /// Uses ParameterName, falls back to ParameterInfo.Name, and otherwise returns the empty
    /// string.
    /// </summary>
    static string ParameterName(CUE4Parse.UE4.Assets.Objects.FStructFallback s)
    {
        string name = s.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("ParameterName").Text;
        if (!string.IsNullOrEmpty(name) && name != "None") return name;
        return s.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback>("ParameterInfo")
            ?.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("Name").Text ?? "";
    }

    // Textures sampled inside the material functions that feed another function call's
    // "Base Material" input, slotted by sampler type or texture name suffix.
    static void FunctionCallTextures(CUE4Parse.UE4.Assets.Exports.UObject master, MaterialInfo info, bool bySuffix)
    {
        // The master's function calls, keyed by name, so that a call's input can find the call it
        // is wired to.
        var calls = master.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex[]>("Expressions", [])
            .Select(x => x.Load()).OfType<CUE4Parse.UE4.Assets.Exports.UObject>()
            .Where(e => e.ExportType == "MaterialExpressionMaterialFunctionCall")
            .ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var call in calls.Values)
        foreach (var input in call.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback[]>("FunctionInputs", []))
        {
            var expr = input.GetOrDefault<CUE4Parse.UE4.Objects.Engine.FExpressionInput>("Input");
            // Only inputs named "Base Material" and fed by another function call count, and the
            // textures come from that source call's function.
            if (expr?.InputName.Text != "Base Material" || !calls.TryGetValue(expr.ExpressionName.Text, out var source))
                continue;
            var function = source.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("MaterialFunction")?.Load();
            var samples = function?.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex[]>("FunctionExpressions", [])
                .Select(x => x?.Load()).OfType<CUE4Parse.UE4.Assets.Exports.UObject>() ?? [];
            foreach (var sample in samples)
            {
                // Only plain texture samples inside the function are slotted.
                if (sample.ExportType != "MaterialExpressionTextureSample") continue;
                string tex = sample.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Texture")
                    ?.ResolvedObject?.GetPathName(true).Split('.')[0].TrimStart('/');
                if (tex is null) continue;
                bool endsWith(params string[] s) => s.Any(x => tex.EndsWith(x, StringComparison.OrdinalIgnoreCase));
                string sampler = sample.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("SamplerType").Text;
                // With bySuffix, "T_Axe_N" goes to Normal and "T_Axe_D" to Diffuse, with a normal
                // sampler type as the last fallback. Without it, a normal sampler type wins first,
                // then the "_Diffuse" and "_RMA" suffixes. Textures that match nothing are
                // dropped.
                string slot = bySuffix
                    ? endsWith("_Diffuse", "_D") ? "Diffuse"
                    : endsWith("_Normal", "_N") ? "Normal"
                    : endsWith("_RMA") ? "RMA"
                    : sampler.EndsWith("Normal") ? "Normal" : null
                    : sampler.EndsWith("Normal") ? "Normal"
                    : endsWith("_Diffuse") ? "Diffuse"
                    : endsWith("_RMA") ? "RMA" : null;
                // TryAdd keeps the first texture per slot and never replaces a texture already set
                // from parameters.
                if (slot is not null) info.Textures.TryAdd(slot, tex);
            }
        }
    }

    // The terrain material's layer blends walked back to their textures, layer by layer.
    static LandscapeMaterial LandscapeGraph(CUE4Parse.UE4.Assets.Exports.UObject master)
    {
        // Expressions keyed by name, so that inputs naming an expression can be resolved.
        var exprs = master.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex[]>("Expressions", [])!
            .Select(x => x.Load()).OfType<CUE4Parse.UE4.Assets.Exports.UObject>()
            .ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
        var blends = exprs.Values.Where(e => e.ExportType == "MaterialExpressionLandscapeLayerBlend").ToList();
        // Null marks a material without landscape layer blends.
        if (blends.Count == 0) return null;

        // Whether a blend feeds BaseColor or Normal decides which slot each of its layer textures
        // fills.
        var color = ExpressionName(master.GetOrDefault<CUE4Parse.UE4.Objects.Engine.FExpressionInput>("BaseColor"));
        var normal = ExpressionName(master.GetOrDefault<CUE4Parse.UE4.Objects.Engine.FExpressionInput>("Normal"));
        // MappingScale comes from the first LayerCoords expression, or 1 if there is none.
        var root = new LandscapeMaterial
        {
            MappingScale = exprs.Values.FirstOrDefault(e => e.ExportType == "MaterialExpressionLandscapeLayerCoords")
                               ?.GetOrDefault("MappingScale", 1f) ?? 1f,
        };
        var layers = new Dictionary<string, LandscapeLayer>();
        foreach (var blend in blends)
        foreach (var layer in blend.GetOrDefault<CUE4Parse.UE4.Assets.Objects.FStructFallback[]>("Layers", [])!)
        {
            string name = layer.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FName>("LayerName").Text;
            // Layers are merged by name across blends, in order of first appearance.
            if (!layers.TryGetValue(name, out var l))
            {
                layers[name] = l = new LandscapeLayer { Name = name, };
                root.Layers.Add(l);
            }
            string expr = ExpressionName(layer.GetOrDefault<CUE4Parse.UE4.Objects.Engine.FExpressionInput>("LayerInput"));
            // Only a layer input wired straight to a texture sample yields a texture.
            string texture = LandscapeSampleTexture(expr, exprs);
            if (texture is null) continue;
            // Blends that feed neither BaseColor nor Normal fill Rma, which keeps the first
            // texture found.
            if (blend.Name == color) l.Diffuse = texture;
            else if (blend.Name == normal) l.Normal = texture;
            else l.Rma ??= texture;
        }
        return root;
    }

    /// <summary>
    /// Null for a missing input or for an expression name that is empty or "None".
    /// </summary>
    static string ExpressionName(CUE4Parse.UE4.Objects.Engine.FExpressionInput input)
    {
        string name = input?.ExpressionName.Text;
        return string.IsNullOrEmpty(name) || name == "None" ? null : name;
    }

    static string LandscapeSampleTexture(string expr, Dictionary<string, CUE4Parse.UE4.Assets.Exports.UObject> exprs)
    {
        if (expr is null || !exprs.TryGetValue(expr, out var sample) || sample.ExportType != "MaterialExpressionTextureSample") return null;
        return PackageName(sample.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("Texture"));
    }
}
