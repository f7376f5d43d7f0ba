// Part of the CUE4Parse stand-in (stubs/CUE4Parse): collision bodies (AggGeom from the properties).
using CUE4Parse.UE4.Objects.Core.Math;

namespace CUE4Parse.UE4.Objects.PhysicsEngine;

public class UBodySetup : Assets.Exports.UObject
{
    FKAggregateGeom _aggGeom;
    public FKAggregateGeom AggGeom => _aggGeom ??= GetOrDefault<FKAggregateGeom>("AggGeom");
}

public class FKAggregateGeom
{
    public FKSphereElem[] SphereElems;
    public FKBoxElem[] BoxElems;
    public FKSphylElem[] SphylElems;
    public FKConvexElem[] ConvexElems;
}

public class FKSphereElem
{
    public FVector Center;
    public float Radius = 1;
}

/// <summary>X, Y, Z are full edge lengths.</summary>
public class FKBoxElem
{
    public FVector Center;
    public FRotator Rotation;
    public float X = 1, Y = 1, Z = 1;
}

public class FKSphylElem
{
    public FVector Center;
    public FRotator Rotation;
    public float Radius = 1, Length = 1;
}

public class FKConvexElem
{
    public FVector[] VertexData = [];
    public FTransform Transform = FTransform.Identity;
}
