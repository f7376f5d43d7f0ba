// Part of the CUE4Parse stand-in (stubs/CUE4Parse): components and their transforms.
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Exports.Component;

public class UActorComponent : UObject { }

public class USceneComponent : UActorComponent
{
    /// <summary>
    /// RelativeScale3D, RelativeRotation and RelativeLocation (from the nearest template that sets
    /// them when this component doesn't), composed child * parent up the AttachParent chain.
    /// </summary>
    public FTransform GetAbsoluteTransform() => AbsoluteTransform(0);

    FTransform AbsoluteTransform(int depth)
    {
        var relative = new FTransform(Inherited("RelativeRotation", FRotator.ZeroRotator).Quaternion(),
            Inherited("RelativeLocation", FVector.ZeroVector), Inherited("RelativeScale3D", FVector.OneVector));
        return depth < 32 && GetOrDefault<FPackageIndex>("AttachParent")?.Load() is USceneComponent parent && parent != this
            ? relative * parent.AbsoluteTransform(depth + 1) : relative;
    }

    T Inherited<T>(string name, T fallback)
    {
        int n = 0;
        for (UObject o = this; o is not null && n++ < 32; o = o.Template?.Load())
            if (o.TryGetValue(out T value, name)) return value;
        return fallback;
    }
}
