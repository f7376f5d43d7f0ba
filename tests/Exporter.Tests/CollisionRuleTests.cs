/*
 * Checks Collision's per-channel answers and its conversion of a BodySetup into hulls against a
 * tiny game. ProfilesGame loads the ini's collision profiles in its constructor, and the
 * collection fixture shares that one instance with every test in the "profiles" collection.
 * Component tests load a BoxComponent by name and ask five questions with a fallback profile.
 * Shape tests read a static mesh's BodySetup and compare the flat point arrays it yields.
 */
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;

/// <summary>A tiny game whose DefaultEngine.ini Collision.LoadProfiles reads once. The profiles
/// are process-wide, so their names are the tests' own and the collection runs alone.</summary>
public sealed class ProfilesGame : IDisposable
{
    public readonly TinyGame Game = new(
        ("SummerCamp/Config/DefaultEngine.ini", """
            [/Script/Engine.CollisionProfile]
            +Profiles=(Name="TinyWall",CollisionEnabled=QueryOnly,ObjectTypeName="WorldStatic",CustomResponses=((Channel="Pawn",Response=ECR_Block),(Channel="Camera",Response=ECR_Ignore),(Channel="Visibility",Response=ECR_Overlap)))
            +Profiles=(Name="TinyGhost",CollisionEnabled=PhysicsOnly,CustomResponses=((Channel="Pawn",Response=ECR_Block)))
            +Profiles=(Name="TinyTrigger",CollisionEnabled=QueryAndPhysics,CustomResponses=((Channel="Pawn",Response=ECR_Overlap)))
            +Profiles=(Name="TinyTrigger",CollisionEnabled=NoCollision)
            -Profiles=(Name="TinyGone",CollisionEnabled=NoCollision)
            """),
        ("SummerCamp/Content/C/Comps.json", """
            [{"Type":"BoxComponent","Name":"Wall","Properties":{"BodyInstance":{"CollisionProfileName":"TinyWall"}}},
             {"Type":"BoxComponent","Name":"Ghost","Properties":{"BodyInstance":{"CollisionProfileName":"TinyGhost"}}},
             {"Type":"BoxComponent","Name":"Trigger","Properties":{"BodyInstance":{"CollisionProfileName":"TinyTrigger"}}},
             {"Type":"BoxComponent","Name":"Gone","Properties":{"BodyInstance":{"CollisionProfileName":"TinyGone"}}},
             {"Type":"BoxComponent","Name":"Plain","Properties":{}},
             {"Type":"BoxComponent","Name":"Custom","Properties":{"BodyInstance":{"CollisionProfileName":"Custom",
              "CollisionEnabled":"ECollisionEnabled::QueryAndPhysics","CollisionResponses":{"ResponseArray":[
              {"Channel":"Pawn","Response":"ECollisionResponse::ECR_Block"},{"Channel":"Camera","Response":"ECollisionResponse::ECR_Overlap"},
              {"Channel":"WorldDynamic","Response":"ECollisionResponse::ECR_Ignore"}]}}}},
             {"Type":"BoxComponent","Name":"CustomPhysics","Properties":{"BodyInstance":{"CollisionProfileName":"Custom",
              "CollisionEnabled":"ECollisionEnabled::PhysicsOnly"}}}]
            """),
        ("SummerCamp/Content/C/SM_Shapes.json", """
            [{"Type":"StaticMesh","Name":"SM_Shapes","Properties":{"BodySetup":"@C/SM_Shapes.1 Body"}},
             {"Type":"BodySetup","Name":"Body","Properties":{"CollisionTraceFlag":"ECollisionTraceFlag::CTF_UseComplexAsSimple",
              "PhysMaterial":"@C/PM_Mud","AggGeom":{
              "ConvexElems":[{"VertexData":[{"X":0,"Y":0,"Z":0},{"X":1,"Y":0,"Z":0},{"X":0,"Y":1,"Z":0},{"X":0,"Y":0,"Z":1}],
                              "Transform":{"Translation":{"X":10,"Y":0,"Z":0}}},
                             {"VertexData":[{"X":0,"Y":0,"Z":0},{"X":1,"Y":0,"Z":0},{"X":0,"Y":1,"Z":0}]}],
              "BoxElems":[{"Center":{"X":0,"Y":0,"Z":5},"Rotation":{"Pitch":0,"Yaw":90,"Roll":0},"X":2,"Y":4,"Z":6}],
              "SphereElems":[{"Center":{"X":0,"Y":3,"Z":0},"Radius":2}],
              "SphylElems":[{"Center":{"X":0,"Y":0,"Z":0},"Rotation":{"Pitch":90,"Yaw":0,"Roll":0},"Radius":1,"Length":4}]}}},
             {"Type":"StaticMesh","Name":"SM_None","Properties":{"BodySetup":"@C/SM_Shapes.3 Empty"}},
             {"Type":"BodySetup","Name":"Empty","Properties":{}}]
            """),
        ("SummerCamp/Content/C/PM_Mud.json", """[{"Type":"PhysicalMaterial","Name":"PM_Mud","Properties":{"SurfaceType":"EPhysicalSurface::SurfaceType3"}}]"""));

    /// <summary>
    /// Loading in the fixture's constructor means the profiles are in place before any test of the
    /// collection asks about a channel.
    /// </summary>
    public ProfilesGame() => Collision.LoadProfiles(Game.Dir);
    public void Dispose() => Game.Dispose();
}

/// <summary>
/// DisableParallelization keeps this collection from running alongside other collections, since the
/// loaded profiles are shared by the whole process.
/// </summary>
[CollectionDefinition("profiles", DisableParallelization = true)]
public class ProfilesCollection : ICollectionFixture<ProfilesGame>;

[Collection("profiles")]
public class CollisionRuleTests(ProfilesGame profiles)
{
    /// <summary>
    /// Object paths read SummerCamp/Content as /Game and name the export after the dot, so "Wall"
    /// loads the Wall row of Comps.json.
    /// </summary>
    UObject Comp(string name) => profiles.Game.Provider.LoadPackageObject("/Game/C/Comps." + name);

    [Theory]
    // profile rows; a channel without a row blocks
    [InlineData("Wall", "BlockAll", true, false, true, false, true)]
    // a profile that takes no queries answers nothing
    [InlineData("Ghost", "BlockAll", false, false, false, false, false)]
    // a later entry of a name replaces the earlier one
    [InlineData("Trigger", "BlockAll", false, false, false, false, false)]
    // only +Profiles lines count: an unknown profile blocks
    [InlineData("Gone", "BlockAll", true, true, true, true, true)]
    // no BodyInstance: the caller's default profile
    [InlineData("Plain", "TinyGhost", false, false, false, false, false)]
    // Custom: the component's own responses (enum values with their type), unlisted channels block
    [InlineData("Custom", "BlockAll", true, false, false, true, false)]
    [InlineData("CustomPhysics", "BlockAll", false, false, false, false, false)]
    public void ProfilesAnswerPerChannel(string comp, string fallback, bool pawn, bool camera, bool worldDynamic, bool visibility, bool queried)
    {
        // Trace for Wall: Pawn Block gives true, while Camera Ignore and Visibility Overlap give
        // false. WorldDynamic has no row, so it blocks, and queried is true. Custom ignores
        // WorldDynamic, so both that answer and queried are false, while its unlisted Visibility
        // blocks.
        var c = Comp(comp);
        Assert.Equal([pawn, camera, worldDynamic, visibility, queried],
            [Collision.BlocksPawn(c, fallback), Collision.BlocksCamera(c, fallback), Collision.BlocksWorldDynamic(c, fallback),
             Collision.BlocksVisibility(c, fallback), Collision.QueriedByWorldDynamic(c, fallback)]);
    }

    /// <summary>
    /// Groups a flat x, y, z array into points; the integer division would drop a trailing one or
    /// two floats.
    /// </summary>
    static (float X, float Y, float Z)[] Points(float[] hull) =>
        Enumerable.Range(0, hull.Length / 3).Select(i => (hull[3 * i], hull[3 * i + 1], hull[3 * i + 2])).ToArray();

    [Fact]
    public void BodySetupShapesBecomeHulls()
    {
        var shapes = Collision.Shapes(profiles.Game.Provider.LoadPackageObject<UStaticMesh>("/Game/C/SM_Shapes.SM_Shapes"))!;
        // Set by the BodySetup's CTF_UseComplexAsSimple trace flag.
        Assert.True(shapes.ComplexAsSimple);
        // The number of PM_Mud's SurfaceType3, reached through the BodySetup's PhysMaterial.
        Assert.Equal(3, shapes.Surface);
        // the convex of 3 points is no hull; convex, box, sphere, sphyl in that order
        Assert.Equal([12, 24, 114 * 3, 130 * 3], shapes.Hulls.Select(h => h.Length));
        // The tetrahedron's first vertex (0, 0, 0) is moved by its element's Translation (10, 0,
        // 0).
        Assert.Equal((10f, 0f, 0f), Points(shapes.Hulls[0])[0]);
        // box: X, Y, Z are full lengths, turned 90° about Z (X and Y swap) around the center
        var box = Points(shapes.Hulls[1]);
        // Half extents are 1, 2 and 3. Yaw 90 swaps X and Y, giving X ±2 and Y ±1, and Z spans 5 ±
        // 3, that is 2 to 8. Tol absorbs the rounding from the turn.
        Assert.Equal([-2f, 2f, -1f, 1f, 2f, 8f], [box.Min(p => p.X), box.Max(p => p.X), box.Min(p => p.Y), box.Max(p => p.Y), box.Min(p => p.Z), box.Max(p => p.Z)], new Tol());
        // sphere: every point at the radius from the center
        Assert.All(Points(shapes.Hulls[2]), p => Assert.Equal(2, MathF.Sqrt(p.X * p.X + (p.Y - 3) * (p.Y - 3) + p.Z * p.Z), 3));
        // sphyl: Length is the straight part; pitch 90 lays its axis along X
        var sphyl = Points(shapes.Hulls[3]);
        // Half the straight part (2) plus the radius (1) gives X from −3 to 3. The radius also
        // bounds Z at 1.
        Assert.Equal([-3f, 3f, 1f], [sphyl.Min(p => p.X), sphyl.Max(p => p.X), sphyl.Max(p => p.Z)], new Tol());

        // The Empty BodySetup has no shapes, and Shapes gives null for it.
        Assert.Null(Collision.Shapes(profiles.Game.Provider.LoadPackageObject<UStaticMesh>("/Game/C/SM_Shapes.SM_None")));
    }

    /// <summary>
    /// GetHashCode returns 0, so every float hashes alike and any comparison falls to Equals with
    /// its 1e-4 tolerance. A per-value hash could put two values within tolerance into different
    /// buckets.
    /// </summary>
    class Tol : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-4;
        public int GetHashCode(float f) => 0;
    }
}
