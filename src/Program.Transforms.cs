/*
 * Computes component transforms and spline-mesh settings for placements. WorldTransform uses the
 * library's absolute transform when every link of the AttachParent chain is a scene component.
 * Otherwise it composes relative transforms itself from FromComponent, which falls back through
 * each export's templates. ToXform and SplineMeshParams turn the results into values that
 * serialize directly.
 */
using System.Collections.Generic;
using System.Linq;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Component;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

partial class Program
{
    // A component attached through anything but scene components composes its
    // relative transforms along the AttachParent chain itself.
    static FTransform WorldTransform(USceneComponent c)
    {
        var parent = c.GetOrDefault<FPackageIndex>("AttachParent")?.Load();
        // A chain made only of scene components can use the library's own absolute transform.
        if (parent is null || parent is USceneComponent && Chain(parent).All(p => p is USceneComponent))
            return c.GetAbsoluteTransform();

        // Each relative transform is applied before its parent's, from the component up through at
        // most 32 ancestors.
        var t = FromComponent(c);
        foreach (var p in Chain(parent))
            t *= FromComponent(p);
        return t;
    }

    static IEnumerable<CUE4Parse.UE4.Assets.Exports.UObject> Chain(CUE4Parse.UE4.Assets.Exports.UObject p)
    {
        // Stops after 32 links, so a cyclic AttachParent chain cannot loop forever.
        for (int n = 0; p is not null && n < 32; n++)
        {
            yield return p;
            p = p.GetOrDefault<CUE4Parse.UE4.Objects.UObject.FPackageIndex>("AttachParent")?.Load();
        }
    }

    // Template values only apply through properties the export leaves unset.
    static FTransform FromComponent(CUE4Parse.UE4.Assets.Exports.UObject c)
    {
        // Looks the property up on the export, then on its Template, then on that Template's
        // Template and so on. The first object that sets it wins; if none does, the fallback is
        // returned.
        T get<T>(string name, T fallback)
        {
            for (var o = c; o is not null; o = o.Template?.Load())
                if (o.TryGetValue(out T value, name))
                    return value;
            return fallback;
        }

        return new FTransform(
            get("RelativeRotation", FRotator.ZeroRotator).Quaternion(),
            get("RelativeLocation", FVector.ZeroVector),
            get("RelativeScale3D", FVector.OneVector));
    }

    /// <summary>
    /// The rotation is written as the quaternion's X, Y, Z, W components, in that order.
    /// </summary>
    static Xform ToXform(FTransform t) => new()
    {
        T = [t.Translation.X, t.Translation.Y, t.Translation.Z],
        R = [t.Rotation.X, t.Rotation.Y, t.Rotation.Z, t.Rotation.W],
        S = [t.Scale3D.X, t.Scale3D.Y, t.Scale3D.Z],
    };

    // A spline mesh's SplineParams and deformation settings, defaults filled in.
    static JObject SplineMeshParams(CUE4Parse.UE4.Assets.Exports.UObject c)
    {
        var spline = c.GetOrDefault<FStructFallback>("SplineParams");
        var unit = new FVector2D(1f, 1f);
        var json = new JObject();
        // Missing SplineParams or fields take defaults: zero positions, tangents, roll and
        // offsets, and a scale of (1, 1).
        foreach (string end in new[] { "Start", "End" })
        {
            json[end + "Pos"] = Vector(spline?.GetOrDefault(end + "Pos", FVector.ZeroVector) ?? FVector.ZeroVector);
            json[end + "Tangent"] = Vector(spline?.GetOrDefault(end + "Tangent", FVector.ZeroVector) ?? FVector.ZeroVector);
            json[end + "Scale"] = Vector2D(spline?.GetOrDefault(end + "Scale", unit) ?? unit);
            json[end + "Roll"] = spline?.GetOrDefault(end + "Roll", 0f) ?? 0f;
            json[end + "Offset"] = Vector2D(spline?.GetOrDefault(end + "Offset", FVector2D.ZeroVector) ?? FVector2D.ZeroVector);
        }
        json["SplineUpDir"] = Vector(c.GetOrDefault("SplineUpDir", new FVector(0f, 0f, 1f)));
        string axis = c.GetOrDefault<FName>("ForwardAxis").Text;
        // ForwardAxis is encoded by the last letter of the enum name: Y gives 1, Z gives 2, and
        // anything else, X included, gives 0.
        json["ForwardAxis"] = axis.EndsWith("Y") ? 1 : axis.EndsWith("Z") ? 2 : 0;
        json["SplineBoundaryMin"] = c.GetOrDefault<float>("SplineBoundaryMin");
        json["SplineBoundaryMax"] = c.GetOrDefault<float>("SplineBoundaryMax");
        json["bSmoothInterpRollScale"] = c.GetOrDefault<bool>("bSmoothInterpRollScale");
        return json;
    }

    static JArray Vector(FVector v) => new(v.X, v.Y, v.Z);
    static JArray Vector2D(FVector2D v) => new(v.X, v.Y);
}
