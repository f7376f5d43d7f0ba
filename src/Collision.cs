using System.Numerics;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.PhysicsEngine;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Blocking decisions from the project's collision profiles (DefaultEngine.ini). A query
/// only stops where something blocks its channel, so every trace asks here.
/// </summary>
internal static class Collision
{
    static readonly Dictionary<string, (bool Queries, string Pawn, string Camera, string WorldDynamic, string Visibility, string Vehicle)> profiles =
        new(StringComparer.OrdinalIgnoreCase);
    static readonly HashSet<string> unknown = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Components whose Visibility answer differs from their WorldDynamic one,
    /// counted per profile, export type and path.</summary>
    public static readonly SortedDictionary<string, int> VisibilityDiffers = [];

    /// <summary>The SurfaceType index a physical material names, 0 when there is none.</summary>
    public static int SurfaceOf(UObject? physMat)
    {
        if (physMat is null) return 0;
        // The property reads like "EPhysicalSurface::SurfaceType3", which gives 3. A value with no
        // digits after SurfaceType gives 0.
        var surface = JObject.Parse(JsonConvert.SerializeObject(physMat))["Properties"]?["SurfaceType"]?.ToString();
        var m = surface is null ? null : System.Text.RegularExpressions.Regex.Match(surface, "SurfaceType(\\d+)");
        return m is { Success: true } ? int.Parse(m.Groups[1].Value) : 0;
    }

    /// <summary>The physical material a material or one of its parents sets, at most 8 materials deep.</summary>
    public static UObject? MaterialPhysMat(UObject? material)
    {
        // The depth cap bounds the walk up Parent links, even if they loop.
        for (var depth = 0; material is not null && depth < 8; depth++)
        {
            if (material.GetOrDefault<FPackageIndex?>("PhysMaterial")?.Load<UObject>() is { } physMat) return physMat;
            material = material.GetOrDefault<FPackageIndex?>("Parent")?.Load<UObject>();
        }
        return null;
    }

    /// <summary>Profiles the project ships (+Profiles= entries in DefaultEngine.ini). A channel
    /// without a row on a profile answers with ECR_Block.</summary>
    public static void LoadProfiles(string game)
    {
        var project = Path.Combine(game, "SummerCamp", "Config", "DefaultEngine.ini");
        if (!File.Exists(project))
        {
            // With no profiles loaded, every named profile goes down the unknown path and blocks.
            Console.WriteLine($"no {project}: every collision profile is treated as blocking");
            return;
        }
        foreach (var line in File.ReadLines(project))
        {
            if (!line.StartsWith("+Profiles=")) continue;
            var name = Field(line, "Name");
            if (name is null) continue;
            string Response(string channel)
                { var m = System.Text.RegularExpressions.Regex.Match(line, $"\\(Channel=\"{channel}\",Response=(ECR_\\w+)\\)");
                  return m.Success ? m.Groups[1].Value : "ECR_Block"; }
            var enabled = Field(line, "CollisionEnabled") ?? "QueryAndPhysics";
            // QueryOnly and QueryAndPhysics take queries. NoCollision and PhysicsOnly don't. A
            // later entry with the same name replaces an earlier one.
            profiles[name] = (enabled.StartsWith("Query"), Response("Pawn"), Response("Camera"),
                             Response("WorldDynamic"), Response("Visibility"), Response("Vehicle"));
        }
    }
    static string? Field(string line, string key)
    {
        var m = System.Text.RegularExpressions.Regex.Match(line, $"{key}=\"?([A-Za-z_]+)\"?");
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>Whether a component's own BodyInstance blocks the pawn channel: the profile's
    /// default response, or the per-channel overrides when the profile is Custom.</summary>
    public static bool BlocksPawn(UObject component, string defaultProfile = "BlockAll") =>
        Blocks(component, "Pawn", defaultProfile, true);

    /// <summary>ECC_Camera.</summary>
    public static bool BlocksCamera(UObject component, string defaultProfile = "BlockAll") =>
        Blocks(component, "Camera", defaultProfile, false);

    /// <summary>ECC_WorldDynamic. Components whose Visibility answer differs are counted in
    /// VisibilityDiffers.</summary>
    public static bool BlocksWorldDynamic(UObject component, string defaultProfile = "BlockAll")
    {
        var worldDynamic = Blocks(component, "WorldDynamic", defaultProfile, false);
        // This second lookup passes count false, so it doesn't touch Used. The key includes the
        // path, so repeat calls on one component add to its count.
        if (worldDynamic != Blocks(component, "Visibility", defaultProfile, false))
        {
            var profile = component.GetOrDefault<FStructFallback?>("BodyInstance")?.GetOrDefault<FName?>("CollisionProfileName")?.Text;
            if (string.IsNullOrEmpty(profile) || profile == "None") profile = defaultProfile;
            var key = $"{profile} ({component.ExportType}, WorldDynamic {(worldDynamic ? "blocks" : "doesn't")}) {component.GetPathName()}";
            VisibilityDiffers[key] = VisibilityDiffers.GetValueOrDefault(key) + 1;
        }
        return worldDynamic;
    }

    /// <summary>ECC_Vehicle.</summary>
    public static bool BlocksVehicle(UObject component, string defaultProfile = "BlockAll") =>
        Blocks(component, "Vehicle", defaultProfile, false);

    /// <summary>
    /// ECC_Visibility.
    /// </summary>
    public static bool BlocksVisibility(UObject component, string defaultProfile = "BlockAll") =>
        Blocks(component, "Visibility", defaultProfile, false);

    /// <summary>Whether a WorldDynamic query sees this component at all: anything but
    /// ECR_Ignore, on a profile that takes queries.</summary>
    public static bool QueriedByWorldDynamic(UObject component, string defaultProfile = "BlockAll")
    {
        // Null means the profile or Custom body takes no queries.
        var response = Response(component, "WorldDynamic", defaultProfile, false);
        return response is not null && response != "ECR_Ignore";
    }

    static bool Blocks(UObject component, string channel, string defaultProfile, bool count) =>
        Response(component, channel, defaultProfile, count) == "ECR_Block";
    static string? Response(UObject component, string channel, string defaultProfile, bool count)
    {
        var body = component.GetOrDefault<FStructFallback?>("BodyInstance");
        var profile = body?.GetOrDefault<FName?>("CollisionProfileName")?.Text;
        if (string.IsNullOrEmpty(profile) || profile == "None") profile = defaultProfile;
        // Only pawn queries count, so Used never includes camera, world or visibility lookups.
        if (count) Used[profile] = Used.GetValueOrDefault(profile) + 1;
        if (profile == "Custom")
        {
            // The component's own responses replace the profile wholesale, no defaults folded in.
            if (!(body?.GetOrDefault("CollisionEnabled", "ECollisionEnabled::QueryAndPhysics").Contains("Query") ?? true))
                return null;
            foreach (var r in body?.GetOrDefault<FStructFallback?>("CollisionResponses")?.GetOrDefault("ResponseArray", Array.Empty<FStructFallback>()) ?? [])
                if (r.GetOrDefault<FName?>("Channel")?.Text == channel)
                    return r.GetOrDefault<string?>("Response")?.Split("::")[^1];   // "ECollisionResponse::ECR_Block" -> "ECR_Block"
            return "ECR_Block";
        }
        if (profiles.TryGetValue(profile, out var p))
        {
            if (!p.Queries) return null;
            return channel switch
            {
                "Pawn" => p.Pawn, "Camera" => p.Camera, "Visibility" => p.Visibility, "Vehicle" => p.Vehicle,
                _ => p.WorldDynamic,
            };
        }
        // HashSet.Add is false for a repeat, so each unknown profile is reported once.
        if (unknown.Add(profile)) Console.WriteLine($"  collision profile {profile} not in DefaultEngine.ini: treated as blocking");
        return "ECR_Block";
    }

    /// <summary>Used = how many pawn-channel queries asked, per named profile.</summary>
    public static readonly SortedDictionary<string, int> Used = [];

    public class MeshShapes
    {
        // The body uses its complex mesh as the collider (CollisionTraceFlag UseComplexAsSimple).
        public bool ComplexAsSimple;

        // SurfaceType index of the body's or the material's physical material; 0 when none.
        public int Surface;
        /// <summary>
        /// One flat array per hull, with x, y, z interleaved.
        /// </summary>
        public List<float[]> Hulls = [];
    }

    /// <summary>Each static mesh's simple collision as flat convex point lists. Boxes come out
    /// as 8-point hulls, spheres and capsules as sampled rings.</summary>
    public static MeshShapes? Shapes(UStaticMesh mesh)
    {
        if (mesh.BodySetup?.Load() is not UBodySetup body) return null;
        var shapes = new MeshShapes
        {
            ComplexAsSimple = body.GetOrDefault<string?>("CollisionTraceFlag")
                                  ?.EndsWith("UseComplexAsSimple") ?? false,
            // The body's own physical material, else the one the first material sets.
            Surface = SurfaceOf(body.GetOrDefault<FPackageIndex?>("PhysMaterial")?.Load()
                      ?? MaterialPhysMat(mesh.StaticMaterials?.FirstOrDefault()?.MaterialInterface?.Load())),
        };
        if (body.AggGeom is { } agg)
        {
            foreach (var c in agg.ConvexElems ?? [])
                if (c.VertexData is { Length: >= 4 })
                    shapes.Hulls.Add(Flat(c.VertexData.Select(p => c.Transform.TransformPosition(p))));
            foreach (var b in agg.BoxElems ?? [])
            {
                var r = b.Rotation.Quaternion();
                List<FVector> hull = [];
                // Bits 0, 1 and 2 of i choose the sign on X, Y and Z, giving all 8 corners once.
                // Element X/Y/Z are full edge lengths, hence the halving.
                for (var i = 0; i < 8; i++)
                    hull.Add(b.Center + r.RotateVector(new FVector((i & 1) != 0 ? b.X / 2 : -b.X / 2,
                                                                   (i & 2) != 0 ? b.Y / 2 : -b.Y / 2,
                                                                   (i & 4) != 0 ? b.Z / 2 : -b.Z / 2)));
                shapes.Hulls.Add(Flat(hull));
            }
            foreach (var s in agg.SphereElems ?? [])
                shapes.Hulls.Add(Flat(Sphere(s.Radius, 0).Select(p => s.Center + p)));
            foreach (var s in agg.SphylElems ?? [])
            {
                var r = s.Rotation.Quaternion();
                shapes.Hulls.Add(Flat(Sphere(s.Radius, s.Length / 2).Select(p => s.Center + r.RotateVector(p))));
            }
        }
        // A mesh with no simple shapes is still returned when it collides with its complex mesh.
        return shapes.Hulls.Count > 0 || shapes.ComplexAsSimple ? shapes : null;
    }

    /// <summary>Box/Sphere/Capsule components as flat hulls, scaled.</summary>
    public static float[]? ShapeComponent(UObject c, FVector scale)
    {
        var type = c.ExportType;
        IEnumerable<FVector>? points = null;
        if (type.Contains("BoxComponent"))
        {
            // BoxExtent is already a half-size, unlike the full X/Y/Z of a body-setup box.
            var e = c.GetOrDefault("BoxExtent", new FVector(32, 32, 32));
            points = Enumerable.Range(0, 8).Select(i => new FVector(
                (i & 1) != 0 ? e.X : -e.X,
                (i & 2) != 0 ? e.Y : -e.Y,
                (i & 4) != 0 ? e.Z : -e.Z));
        }
        else if (type.Contains("SphereComponent"))
            points = Sphere(c.GetOrDefault("SphereRadius", 32f), 0);
        else if (type.Contains("CapsuleComponent"))
        {
            var r = c.GetOrDefault("CapsuleRadius", 22f);
            // CapsuleHalfHeight includes the hemispheres, so the straight part is half-height
            // minus radius. The defaults 44 and 22 give 22, with the pole at 44. It is clamped at
            // 0 when the radius is larger.
            points = Sphere(r, Math.Max(c.GetOrDefault("CapsuleHalfHeight", 44f) - r, 0));
        }
        return points is null ? null : Flat(points.Select(p => p * scale));
    }

    static IEnumerable<FVector> Sphere(float radius, float halfLength)
    {
        yield return new FVector(0, 0, radius + halfLength);
        yield return new FVector(0, 0, -radius - halfLength);
        for (var ring = 1; ring < 8; ring++)
        {
            // Ring angles step by π/8 from the north pole, so ring 4 sits on the equator with z
            // near 0. Its sign picks which end the ring is pushed to.
            var a = Math.PI * ring / 8;
            var z = (float)(radius * Math.Cos(a));
            var rr = (float)(radius * Math.Sin(a));
            var offset = z >= 0 ? halfLength : -halfLength;
            for (var k = 0; k < 16; k++)
            {
                var th = 2 * Math.PI * k / 16;
                yield return new FVector((float)(rr * Math.Cos(th)), (float)(rr * Math.Sin(th)), z + offset);
                // Only the equator ring is copied to the other end, so a capsule hull has both
                // cylinder rims: 2 poles + 7×16 ring points + 16 copies = 130 points, or 114 for a
                // sphere.
                if (ring == 4 && halfLength > 0)
                    yield return new FVector((float)(rr * Math.Cos(th)), (float)(rr * Math.Sin(th)), -offset);
            }
        }
    }

    /// <summary>
    /// Output length is always 3 times the point count.
    /// </summary>
    static float[] Flat(IEnumerable<FVector> points) =>
        points.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
}
