// Part of the stand-in for the game install (stubs/SampleGame): the map with its weather, layout and terrain
// sublevels, the intro, outro and hunter levels, the level assets they place, kill cameras, special moves,
// weather and the level sequences.
using Newtonsoft.Json.Linq;

static partial class Game
{
    const string MapDir = "/Game/Maps/CrystalLake_Small/";
    const string Terrain = MapDir + "CrystalLake_Small_Terrain";

    /// <summary>A level package being filled: its world, persistent level and actor list.</summary>
    sealed class Lvl
    {
        public Pkg Pkg;
        public Exp World, Level;
        public readonly List<Exp> Actors = [];
    }

    static void Levels(string root)
    {
        var sky = Sky();
        var rock = LevelMesh("/Game/Environment/Props/SM_Rock_01", "/Game/Environment/Materials/M_Rock", 120, 90, 70);
        var log = LevelMesh("/Game/Environment/Props/SM_Log_01", "/Game/Environment/Materials/M_Wood", 160, 30, 30);
        var lantern = LevelMesh("/Game/Environment/Props/SM_Lantern_01", "/Game/Environment/Materials/M_Metal", 20, 20, 40);
        // The lantern's glass: a second slot with a default texture, each slot over its own section of the box.
        var glass = P("/Game/Environment/Materials/M_Glass").Main("Material").Set("BlendMode", "EBlendMode::BLEND_Translucent");
        glass.Set("Expressions", new[] { glass.Pkg.Add("MaterialExpressionTextureSampleParameter2D", "MaterialExpressionTextureSampleParameter2D_0", glass)
            .Set("ParameterName", "Base").Set("Texture", Texture("/Game/Environment/Materials/T_Glass", 200, 220, 255)) });
        ((JArray)lantern.Props["StaticMaterials"]).Add(S(("MaterialInterface", glass), ("MaterialSlotName", glass.Name)));
        lantern.Key("Sections", new[] { S(("MaterialIndex", 0), ("FirstIndex", 0), ("NumTriangles", 8)), S(("MaterialIndex", 1), ("FirstIndex", 24), ("NumTriangles", 4)) });
        var fence = LevelMesh("/Game/Environment/Props/SM_Fence_Segment", "/Game/Environment/Materials/M_Wood", 200, 10, 100);
        var pine = LevelMesh("/Game/Environment/Foliage/SM_Pine_01", "/Game/Environment/Materials/M_Pine", 300, 300, 1200);
        var bush = LevelMesh("/Game/Environment/Foliage/SM_Bush_01", "/Game/Environment/Materials/M_Pine", 80, 80, 60);
        var wall = LevelMesh("/Game/Environment/Buildings/SM_Cabin_Wall", "/Game/Environment/Materials/M_Wood", 400, 20, 300);
        var moss = P("/Game/Environment/Materials/MI_Rock_Moss").Main("MaterialInstanceConstant")
            .Set("Parent", P("/Game/Environment/Materials/M_Rock").Main("Material"))
            .Set("ScalarParameterValues", new[] { S(("ParameterName", "MossAmount"), ("ParameterValue", 0.6f)) });
        var cube = Cubemap("/Game/Environment/Lighting/T_AmbientCube_Night", 0.2f);
        var rainCube = Cubemap("/Game/Environment/Lighting/T_AmbientCube_Rain", 0.05f);
        var lut = Texture("/Game/Effects/ColorGrades/CG_CrystalLake_Night", 40, 60, 90);
        var campfire = Campfire();

        // The persistent map: world settings, props, volumes, lights, sky, splines and foliage.
        var map = NewLevel(Mvp.Map, [Terrain, .. Mvp.Weathers, .. Mvp.Layouts]);
        var settings = Actor(map, "SCWorldSettings", "SCWorldSettings", null).Actor;
        settings.Set("KillZ", -20000f)
            .Set("VehiclesToSpawn", new[]
            {
                S(("VehicleClasses", new[] { ItemClass("/Game/Blueprints/Vehicles/Car4Seat"), ItemClass("/Game/Blueprints/Vehicles/Car2Seat") }), ("NumToSpawn", 1)),
                S(("VehicleClasses", new[] { ItemClass("/Game/Blueprints/Vehicles/Boat") }), ("NumToSpawn", 1)),
            })
            .Set("LargeItemSpawnData", new[]
            {
                S(("ActorClass", ItemClass("/Game/Blueprints/Items/Large/Battery")), ("MinCount", 1), ("MaxCount", 2)),
                S(("ActorClass", ItemClass("/Game/Blueprints/Items/Large/GasCan")), ("MinCount", 1), ("MaxCount", 1)),
            })
            .Set("SmallItemSpawnData", new[]
            {
                S(("ItemClass", ItemClass("/Game/Blueprints/Items/Small/Flashlight")), ("MinCount", 3), ("MaxCount", 5)),
                S(("ItemClass", new JObject { ["ObjectName"] = "Class'SCPocketKnife'", ["ObjectPath"] = "/Script/SummerCamp.SCPocketKnife" }), ("MinCount", 2), ("MaxCount", 2)),
            });
        map.Actors.Add(null);   // a deleted actor's slot

        // Rocks: one plain, one with an override material and draw distances, one hidden, one invisible.
        for (int i = 0; i < 4; i++)
        {
            var c = MeshActor(map, $"Rock_{i + 1}", rock, V(500 * i - 700, 300, 10 * i), Rot(0, 45 * i, 0), V(1 + 0.25f * i, 1, 1));
            if (i == 1)
                c.Set("OverrideMaterials", new[] { moss }).Set("LDMaxDrawDistance", 15000f).Set("CachedMaxDrawDistance", 20000f).Set("CastShadow", false);
            if (i == 2) c.Set("bHiddenInGame", true);
            if (i == 3) c.Set("bVisible", false).Set("BodyInstance", S(("CollisionProfileName", "NoCollision")));
        }

        // A campfire blueprint instance; its seat hangs off an interaction component, its light off a template.
        var (fire, fireRoot) = Actor(map, "BP_Campfire_C", "BP_Campfire_2", "SceneComponent", "DefaultSceneRoot", V(1200, -800, 40), Rot(0, 90, 0));
        fire.Class(campfire.Class).Template(campfire.Cdo).Set("FireIntensity", 2.5f);
        var interact = Comp(fire, "SCInteractComponent", "Interact", fireRoot, V(100, 0, 0), Rot(0, 30, 0)).Set("InteractionRadius", 150f);
        Comp(fire, "StaticMeshComponent", "Seat", interact, V(50, 0, 0)).Set("StaticMesh", log);
        Comp(fire, "PointLightComponent", "FireLight", fireRoot).Template(campfire.Light).Set("Intensity", 8000f);
        Comp(fire, "SphereComponent", "HeatZone", fireRoot).Set("SphereRadius", 200f)
            .Set("BodyInstance", S(("CollisionProfileName", "Custom"), ("CollisionEnabled", "ECollisionEnabled::QueryOnly"),
                ("CollisionResponses", S(("ResponseArray", new[] { S(("Channel", "Pawn"), ("Response", "ECollisionResponse::ECR_Block")), S(("Channel", "WorldDynamic"), ("Response", "ECollisionResponse::ECR_Overlap")) })))));
        // A lantern attached to the campfire at a socket.
        var lanternComp = MeshActor(map, "Lantern_1", lantern, V(30, 0, 120));
        lanternComp.Set("AttachParent", fireRoot).Set("AttachSocketName", "LanternHook");

        // A fence along a spline: two spline mesh segments under one actor.
        var (fenceActor, fenceRoot) = Actor(map, "Actor", "FenceSpline_1", "SceneComponent", "DefaultSceneRoot", V(-1500, 600, 0));
        Comp(fenceActor, "SplineComponent", "Spline", fenceRoot).Set("SplineCurves", S(("Position", S(("Points", new[]
        {
            S(("InVal", 0f), ("OutVal", V(0, 0, 0)), ("ArriveTangent", V(200, 0, 0)), ("LeaveTangent", V(200, 0, 0)), ("InterpMode", "EInterpCurveMode::CIM_CurveUser")),
            S(("InVal", 1f), ("OutVal", V(400, 100, 0)), ("ArriveTangent", V(200, 50, 0)), ("LeaveTangent", V(200, 50, 0)), ("InterpMode", "EInterpCurveMode::CIM_CurveUser")),
        })))));
        for (int i = 0; i < 2; i++)
        {
            var seg = Comp(fenceActor, "SplineMeshComponent", $"SplineMesh{i}", fenceRoot, V(200 * i, 50 * i, 0)).Set("StaticMesh", fence)
                .Set("SplineParams", S(("StartPos", V(0, 0, 0)), ("StartTangent", V(200, 10 * i, 0)), ("StartScale", V2(1, 1)), ("StartRoll", 0f), ("StartOffset", V2(0, 0)),
                    ("EndPos", V(200, 50, 5 * i)), ("EndTangent", V(200, 40, 0)), ("EndScale", V2(1 + 0.1f * i, 1)), ("EndRoll", 0.1f * i), ("EndOffset", V2(0, 2 * i))))
                .Set("BodyInstance", S(("CollisionProfileName", "Custom"), ("CollisionEnabled", "ECollisionEnabled::QueryAndPhysics"),
                    ("CollisionResponses", S(("ResponseArray", new[] { S(("Channel", "Camera"), ("Response", "ECollisionResponse::ECR_Ignore")), S(("Channel", "Vehicle"), ("Response", "ECollisionResponse::ECR_Overlap")) })))));
            if (i == 1)
                seg.Set("ForwardAxis", "ESplineMeshAxis::Y").Set("SplineUpDir", V(0, 0.2f, 1)).Set("SplineBoundaryMin", -100f).Set("SplineBoundaryMax", 100f).Set("bSmoothInterpRollScale", true);
        }

        // Foliage and an instanced bush patch: per-instance transforms in the package's native data.
        var (foliage, _) = Actor(map, "InstancedFoliageActor", "InstancedFoliageActor_0", "SceneComponent", "DefaultSceneRoot");
        var pines = Comp(foliage, "FoliageInstancedStaticMeshComponent", "FoliageInstancedStaticMeshComponent_0", null)
            .Set("StaticMesh", pine).Set("InstanceEndCullDistance", 30000);
        pines.Native = InstanceData((2000, 2000, 0, 0, 1), (2600, 1800, 20, 45, 1.2f), (2300, 2500, -10, 200, 0.8f));
        var (bushes, bushRoot) = Actor(map, "Actor", "BushPatch_1", "InstancedStaticMeshComponent", "InstancedStaticMesh", V(-400, -1200, 0), Rot(0, 30, 0));
        bushRoot.Set("StaticMesh", bush).Set("InstanceEndCullDistance", 8000).Set("LDMaxDrawDistance", 12000f);
        bushRoot.Native = InstanceData((0, 0, 0, 0, 1), (150, 40, 0, 90, 1.5f));

        // Volumes: blocking (one blocks pawns, one only vehicles), audio, navigation bounds, mini map, water.
        Volume(map, "BlockingVolume", "BlockingVolume_1", V(3000, 0, 0), V(100, 1000, 500), S(("CollisionProfileName", "BlockAll")));
        Volume(map, "BlockingVolume", "BlockingVolume_2", V(-3000, 0, 0), V(200, 200, 200), S(("CollisionProfileName", "Custom"),
            ("CollisionResponses", S(("ResponseArray", new[] { "Pawn", "Camera", "WorldDynamic" }.Select(c => S(("Channel", c), ("Response", "ECollisionResponse::ECR_Ignore"))))))));
        Volume(map, "AudioVolume", "AudioVolume_Lake", V(0, 3000, 0), V(1500, 1500, 400), null).Actor.Set("Priority", 2f)
            .Set("Settings", S(("bApplyReverb", true), ("Volume", 0.8f)));
        Volume(map, "NavMeshBoundsVolume", "NavMeshBoundsVolume_1", V(0, 0, 0), V(5000, 5000, 1000), null);
        Volume(map, "SCMiniMapVolume", "SCMiniMapVolume_1", V(100, -200, 0), V(4000, 4500, 2000), null);
        Volume(map, "PhysicsVolume", "Lake_WaterVolume", V(0, 3000, -300), V(1500, 1500, 300), null).Actor.Set("bWaterVolume", true).Set("FluidFriction", 0.5f);
        Volume(map, "PhysicsVolume", "Pond_WaterVolume", V(-2500, -2500, -100), V(300, 200, 100), null).Actor.Set("bWaterVolume", true);

        // Post process: the night cubemap and colour grade.
        PostProcess(map, "PostProcessVolume_Global", cube, lut);

        // Lights.
        Actor(map, "DirectionalLight", "DirectionalLight_Moon", "DirectionalLightComponent", "LightComponent0", V(0, 0, 2000), Rot(-40, 135, 0))
            .Root.Set("Intensity", 0.4f).Set("LightColor", FColor(150, 170, 255)).Set("bCastDynamicShadows", true);
        for (int i = 0; i < 2; i++)
            Actor(map, "PointLight", $"PointLight_Porch{i + 1}", "PointLightComponent", "LightComponent0", V(1800 + 300 * i, 900, 250))
                .Root.Set("Intensity", 3000f + 1000 * i).Set("AttenuationRadius", 600f).Set("LightColor", FColor(255, 200, 140));

        // The sky sphere: its mesh is the engine's, its material an instance with parameters.
        var (skyActor, skyRoot) = Actor(map, "BP_Sky_Sphere_C", "BP_Sky_Sphere_1", "SceneComponent", "Base", null, null, V(400, 400, 400));
        skyActor.Set("Sun Brightness", 0.2f).Set("Cloud speed", 1.5f);
        Comp(skyActor, "StaticMeshComponent", "SkySphereMesh", skyRoot)
            .Set("StaticMesh", sky.Mesh).Set("OverrideMaterials", new[] { sky.Material }).Set("CastShadow", false)
            .Set("BodyInstance", S(("CollisionProfileName", "NoCollision")));
        map.Level.Key("Actors", map.Actors);

        // The terrain sublevel: a landscape of 2x2 components over three weightmap layers.
        var terrain = NewLevel(Terrain);
        Landscape(terrain);
        terrain.Level.Key("Actors", terrain.Actors);

        // Weather sublevels: fog and sky light; the rain one adds a rain emitter and a wetter post process.
        for (int w = 0; w < Mvp.Weathers.Length; w++)
        {
            var l = NewLevel(Mvp.Weathers[w]);
            Actor(l, "ExponentialHeightFog", "ExponentialHeightFog_1", "ExponentialHeightFogComponent", "HeightFogComponent0", V(0, 0, -200))
                .Root.Set("FogDensity", 0.02f + 0.05f * w).Set("FogInscatteringColor", Color(0.3f, 0.35f, 0.45f + 0.1f * w));
            Actor(l, "SkyLight", "SkyLight_1", "SkyLightComponent", "SkyLightComponent0", V(0, 0, 500))
                .Root.Set("Intensity", 0.5f - 0.2f * w).Set("Cubemap", w == 0 ? cube : rainCube);
            if (w == 1)
            {
                Actor(l, "Emitter", "Rain_Emitter", "ParticleSystemComponent", "ParticleSystemComponent0", V(0, 0, 1500)).Root.Set("bAutoActivate", true)
                    .Set("Template", Particle("/Game/Effects/Particles/Weather/P_Rain_01", true));
                PostProcess(l, "PostProcessVolume_Rain", rainCube, null);
            }
            l.Level.Key("Actors", l.Actors);
        }

        // The cabin's four layouts: each places the wall and a light differently.
        for (int i = 0; i < Mvp.Layouts.Length; i++)
        {
            var l = NewLevel(Mvp.Layouts[i]);
            MeshActor(l, $"CabinWall_SL{i + 1}", wall, V(1500 + 100 * i, 1000, 0), Rot(0, 90 * i, 0));
            Actor(l, "PointLight", $"PointLight_Cabin_SL{i + 1}", "PointLightComponent", "LightComponent0", V(1500 + 100 * i, 1100, 200))
                .Root.Set("Intensity", 1000f * (i + 1));
            l.Level.Key("Actors", l.Actors);
        }

        KillCameras();

        // The cinematic levels: the actors the sequences bind to.
        string[] cinematic = [Mvp.IntroLevel, Mvp.OutroLevel, Mvp.HunterLevel];
        for (int i = 0; i < cinematic.Length; i++)
        {
            var l = NewLevel(cinematic[i]);
            var (cam, camRoot) = Actor(l, "CineCameraActor", "CineCameraActor_1", "SceneComponent", "SceneComponent", V(-300 + 50 * i, 200, 170), Rot(-5, -30 + 20 * i, 0));
            Comp(cam, "CineCameraComponent", "CameraComponent", camRoot).Set("CurrentFocalLength", 35f + 15 * i).Set("CurrentAperture", 2.8f);
            Actor(l, "SkeletalMeshActor", "Counselor_Cine_1", "SkeletalMeshComponent", "SkeletalMeshComponent0", V(0, 0, 90), Rot(0, 180, 0));
            MeshActor(l, "CineRock_1", rock, V(150, -100, 0), Rot(0, 20 * i, 0));
            if (i == 0)
                PostProcess(l, "PostProcessVolume_Intro", cube, lut);
            if (i == 2)
            {
                // A camera rig whose mesh hangs off a spline camera (not a *Component type), whose
                // offset comes from the killer's death camera template.
                var (rig, rigRoot) = Actor(l, "Actor", "HunterCameraRig_1", "SceneComponent", "DefaultSceneRoot", V(500, 0, 100), Rot(0, 90, 0));
                var spline = Comp(rig, "SCCameraSplineComponent", "CameraSpline", rigRoot, V(0, 0, 50));
                var camera = Comp(rig, "SCSplineCamera", "SplineCamera", spline)
                    .Template(P("/Game/Blueprints/ContextKills/JasonDeath").Exports.First(e => e.Name == "Axe_SCSplineCamera_GEN_VARIABLE"));
                Comp(rig, "StaticMeshComponent", "RigMesh", camera, V(10, 0, 0)).Set("StaticMesh", lantern);
                Actor(l, "SpotLight", "SpotLight_Hunter", "SpotLightComponent", "LightComponent0", V(0, 0, 400), Rot(-90, 0, 0))
                    .Root.Set("Intensity", 20000f).Set("OuterConeAngle", 30f);
            }
            l.Level.Key("Actors", l.Actors);
        }

        SpecialMoves();
        Weather();
        Sequences();
    }

    /// <summary>A level package: its World (named like the package), PersistentLevel and streaming levels.</summary>
    static Lvl NewLevel(string path, params string[] streamed)
    {
        var l = new Lvl { Pkg = P(path) };
        l.Pkg.Ext = ".umap";
        l.Pkg.Real = true;
        l.World = l.Pkg.Main("World");
        l.Level = l.Pkg.Add("Level", "PersistentLevel", l.World);
        l.World.Set("PersistentLevel", l.Level);
        if (streamed.Length > 0)
            l.World.Set("StreamingLevels", streamed.Select((s, i) => l.Pkg.Add(s == Terrain ? "LevelStreamingAlwaysLoaded" : "LevelStreamingKismet",
                    $"LevelStreaming_{i}", l.World).Set("WorldAsset", Soft(s)).Set("bShouldBeVisibleInEditor", true)).ToList());
        return l;
    }

    /// <summary>An actor of the level with its root component (none when rootType is null).</summary>
    static (Exp Actor, Exp Root) Actor(Lvl l, string type, string name, string rootType, string rootName = "Root",
        JObject loc = null, JObject rot = null, JObject scale = null)
    {
        var actor = l.Pkg.Add(type, name, l.Level);
        l.Actors.Add(actor);
        if (rootType is null)
            return (actor, null);
        var root = Comp(actor, rootType, rootName, null, loc, rot, scale);
        actor.Set("RootComponent", root);
        return (actor, root);
    }

    /// <summary>A component of an actor, attached to parent when given, with its relative transform.</summary>
    static Exp Comp(Exp actor, string type, string name, Exp parent, JObject loc = null, JObject rot = null, JObject scale = null)
    {
        var c = actor.Pkg.Add(type, name, actor);
        if (parent != null) c.Set("AttachParent", parent);
        if (loc != null) c.Set("RelativeLocation", loc);
        if (rot != null) c.Set("RelativeRotation", rot);
        if (scale != null) c.Set("RelativeScale3D", scale);
        return c;
    }

    /// <summary>A StaticMeshActor; returns its StaticMeshComponent.</summary>
    static Exp MeshActor(Lvl l, string name, Exp mesh, JObject loc, JObject rot = null, JObject scale = null)
        => Actor(l, "StaticMeshActor", name, "StaticMeshComponent", "StaticMeshComponent0", loc, rot, scale).Root
            .Set("StaticMesh", mesh).Set("BodyInstance", S(("CollisionProfileName", "BlockAll")));

    /// <summary>A brush volume: its BrushComponent root with a body setup of one box hull (size = full edges).</summary>
    static (Exp Actor, Exp Brush) Volume(Lvl l, string type, string name, JObject loc, JObject size, JObject body)
    {
        var (actor, brush) = Actor(l, type, name, "BrushComponent", "BrushComponent0", loc);
        float x = (float)size["X"] / 2, y = (float)size["Y"] / 2, z = (float)size["Z"] / 2;
        var verts = Enumerable.Range(0, 8).Select(i => V((i & 1) != 0 ? x : -x, (i & 2) != 0 ? y : -y, (i & 4) != 0 ? z : -z)).ToList();
        var setup = l.Pkg.Add("BodySetup", "BodySetup_" + name, brush).Set("AggGeom", S(("ConvexElems", new[]
        {
            S(("VertexData", verts), ("ElemBox", S(("Min", V(-x, -y, -z)), ("Max", V(x, y, z)), ("IsValid", 1))),
              ("Transform", S(("Rotation", Quat(0, 0, 0, 1)), ("Translation", V(0, 0, 0)), ("Scale3D", V(1, 1, 1))))),
        })));
        brush.Set("BrushBodySetup", setup);
        if (body != null) brush.Set("BodyInstance", body);
        actor.Set("BrushComponent", brush);
        return (actor, brush);
    }

    static void PostProcess(Lvl l, string name, Exp cube, Exp lut)
    {
        var (actor, _) = Volume(l, "PostProcessVolume", name, V(0, 0, 0), V(200, 200, 200), S(("CollisionProfileName", "NoCollision")));
        var settings = S(("bOverride_AmbientCubemapIntensity", true), ("AmbientCubemapIntensity", 1.5f), ("AmbientCubemap", cube));
        if (lut != null)
        {
            settings["bOverride_ColorGradingLUT"] = true;
            settings["ColorGradingLUT"] = lut.Ref;
        }
        actor.Set("bUnbound", true).Set("Priority", 1f).Set("Settings", settings);
    }

    /// <summary>A box mesh (width, depth, height) with one material and a box collision body.</summary>
    static Exp LevelMesh(string path, string material, float w, float d, float h)
    {
        var pkg = P(path);
        var mesh = pkg.Main("StaticMesh");
        var mat = P(material).Main("Material").Set("BlendMode", "EBlendMode::BLEND_Opaque");
        var body = pkg.Add("BodySetup", "BodySetup_0", mesh).Set("AggGeom", S(("BoxElems", new[]
        {
            S(("Center", V(0, 0, h / 2)), ("Rotation", Rot(0, 0, 0)), ("X", w), ("Y", d), ("Z", h)),
        })));
        var verts = Enumerable.Range(0, 8).SelectMany(i => new[] { (i & 1) != 0 ? w / 2 : -w / 2, (i & 2) != 0 ? d / 2 : -d / 2, (i & 4) != 0 ? h : 0 }).ToArray();
        int[] faces = [0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5];
        mesh.Set("StaticMaterials", new[] { S(("MaterialInterface", mat), ("MaterialSlotName", mat.Name)) })
            .Set("BodySetup", body).Key("Vertices", verts).Key("Indices", faces);
        return mesh;
    }

    /// <summary>A 2x2 8-bit texture of one colour.</summary>
    static Exp Texture(string path, byte r, byte g, byte b)
    {
        var tex = P(path).Main("Texture2D").Set("SRGB", true);
        var data = Enumerable.Range(0, 4).SelectMany(_ => new[] { b, g, r, (byte)255 }).ToArray();
        return tex.Key("PlatformData", S(("PixelFormat", "PF_B8G8R8A8"), ("Mips", new[] { S(("SizeX", 2), ("SizeY", 2), ("Data", Convert.ToBase64String(data))) })));
    }

    /// <summary>A half-float cubemap (2x2 and 1x1 mips), each face a shade of its own above a base brightness.</summary>
    static Exp Cubemap(string path, float brightness)
    {
        var tex = P(path).Main("TextureCube");
        var mips = new List<JObject>();
        for (int size = 2; size >= 1; size /= 2)
        {
            var data = new List<byte>();
            for (int face = 0; face < 6; face++)
                for (int t = 0; t < size * size; t++)
                    foreach (float c in new[] { brightness + 0.1f * face, brightness * 1.5f, brightness * 2 + 0.05f * t, 1f })
                        data.AddRange(BitConverter.GetBytes((Half)c));
            mips.Add(S(("SizeX", size), ("SizeY", size), ("Data", Convert.ToBase64String(data.ToArray()))));
        }
        return tex.Key("PlatformData", S(("PixelFormat", "PF_FloatRGBA"), ("Mips", mips)));
    }

    /// <summary>The engine's sky sphere mesh (outside the game content) and the sky material instance.</summary>
    static (Exp Mesh, Exp Material) Sky()
    {
        // The sky sphere here is five vertices and six triangles (a top point, three points around
        // the middle and a bottom point), unlike the engine's SM_SkySphere, which is a finely
        // divided sphere mesh.
        var mesh = P("Engine/Content/EngineSky/SM_SkySphere").Main("StaticMesh")
            .Key("Vertices", new float[] { 0, 0, 100, 100, 0, 0, -50, 87, 0, -50, -87, 0, 0, 0, -100 })
            .Key("Indices", new[] { 0, 1, 2, 0, 2, 3, 0, 3, 1, 4, 2, 1, 4, 3, 2, 4, 1, 3 });
        var parentPkg = P("/Game/Environment/Sky/M_Sky");
        var parent = parentPkg.Main("Material");
        var samples = new[] { "T_Sky_Stars", "T_Sky_Clouds" }.Select((t, i) => parentPkg.Add("MaterialExpressionTextureSample", $"MaterialExpressionTextureSample_{i}", parent)
            .Set("Texture", Texture("/Game/Environment/Sky/" + t, (byte)(20 + 100 * i), (byte)(30 + 100 * i), 80))).ToList();
        parent.Set("Expressions", samples).Set("BlendMode", "EBlendMode::BLEND_Opaque");
        var mi = P("/Game/Environment/Sky/MI_Sky_Night").Main("MaterialInstanceConstant").Set("Parent", parent)
            .Set("ScalarParameterValues", new[] { S(("ParameterName", "Cloud speed"), ("ParameterValue", 1.5f)), S(("ParameterName", "Stars brightness"), ("ParameterValue", 0.8f)) })
            .Set("VectorParameterValues", new[] { S(("ParameterName", "Zenith color"), ("ParameterValue", Color(0.02f, 0.03f, 0.08f))), S(("ParameterName", "Horizon color"), ("ParameterValue", Color(0.1f, 0.12f, 0.2f))) });
        return (mesh, mi);
    }

    /// <summary>The campfire blueprint: class, default object and its light's template.</summary>
    static (Exp Class, Exp Cdo, Exp Light) Campfire()
    {
        var pkg = P("/Game/Blueprints/Environment/BP_Campfire");
        var (cls, cdo) = pkg.Blueprint();
        cdo.Set("FireIntensity", 1f);
        var light = pkg.Add("PointLightComponent", "FireLight_GEN_VARIABLE", cls).Set("RelativeLocation", V(0, 0, 50)).Set("Intensity", 5000f)
            .Set("LightColor", FColor(255, 140, 60));
        return (cls, cdo, light);
    }

    /// <summary>A spawnable class the world settings name: a minimal blueprint.</summary>
    static Exp ItemClass(string path)
    {
        var pkg = P(path);
        var (cls, cdo) = pkg.Blueprint();
        cdo.Set("bReplicates", true);
        return cls;
    }

    /// <summary>Per-instance data as F13's instanced component writes it: element size, count, then each
    /// element's 4x4 transform (rows: scaled X, Y, Z axes and translation) and its light/shadow map UV biases.</summary>
    static byte[] InstanceData(params (float X, float Y, float Z, float Yaw, float Scale)[] instances)
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(80);
        w.Write(instances.Length);
        foreach (var (x, y, z, yaw, s) in instances)
        {
            float c = MathF.Cos(yaw * MathF.PI / 180) * s, n = MathF.Sin(yaw * MathF.PI / 180) * s;
            foreach (float f in new[] { c, n, 0, 0, -n, c, 0, 0, 0, 0, s, 0, x, y, z, 1, 0, 0, 0, 0 })
                w.Write(f);
        }
        return ms.ToArray();
    }

    /// <summary>The landscape: 2x2 components of 3x3 vertices, each with weightmap layer allocations.</summary>
    static void Landscape(Lvl l)
    {
        var layerDir = "/Game/Environment/Landscape/";
        Exp Layer(string name, string physMat, int surface)
        {
            var info = P(layerDir + name + "_LayerInfo").Main("LandscapeLayerInfoObject").Set("LayerName", name);
            if (physMat != null)
                info.Set("PhysMaterial", P(layerDir + physMat).Main("PhysicalMaterial").Set("SurfaceType", $"EPhysicalSurface::SurfaceType{surface}").Set("Friction", 0.8f));
            return info;
        }
        var grass = Layer("Grass", "PM_Grass", 3);
        var dirt = Layer("Dirt", "PM_Dirt", 1);
        var rock = Layer("Rock", null, 0);
        var material = LandscapeMaterial(layerDir + "M_Terrain", ["Grass", "Dirt", "Rock"]);

        var (land, root) = Actor(l, "Landscape", "Landscape_1", "SceneComponent", "RootComponent0", V(-12600, -12600, 0), null, V(100, 100, 100));
        land.Set("LandscapeMaterial", material).Set("ComponentSizeQuads", 2).Set("SubsectionSizeQuads", 2).Set("NumSubsections", 1);
        var components = new List<Exp>();
        for (int cy = 0; cy < 2; cy++)
            for (int cx = 0; cx < 2; cx++)
            {
                int n = components.Count;
                var c = Comp(land, "LandscapeComponent", $"LandscapeComponent_{n}", root, V(2 * cx, 2 * cy, 0))
                    .Set("SectionBaseX", 2 * cx).Set("SectionBaseY", 2 * cy).Set("ComponentSizeQuads", 2)
                    .Set("WeightmapLayerAllocations", new[] { grass, n % 2 == 0 ? dirt : rock }.Select((layer, ch) =>
                        S(("LayerInfo", layer), ("WeightmapTextureIndex", 0), ("WeightmapTextureChannel", ch))).ToList());
                // Vertices in component space (scaled by the actor): a 3x3 grid with a little height.
                var verts = Enumerable.Range(0, 9).SelectMany(v => new float[] { v % 3, v / 3, 0.5f * ((v + n) % 2) }).ToArray();
                var tris = Enumerable.Range(0, 4).SelectMany(q => { int a = q / 2 * 3 + q % 2; return new[] { a, a + 3, a + 1, a + 1, a + 3, a + 4 }; }).ToArray();
                components.Add(c.Key("Vertices", verts).Key("Indices", tris));
            }
        land.Set("LandscapeComponents", components);
    }

    /// <summary>A terrain material: layer coordinates, two layer blends (colour and normal) over per-layer samples.</summary>
    static Exp LandscapeMaterial(string path, string[] layers)
    {
        var pkg = P(path);
        var mat = pkg.Main("Material");
        var exprs = new List<Exp> { pkg.Add("MaterialExpressionLandscapeLayerCoords", "MaterialExpressionLandscapeLayerCoords_0", mat).Set("MappingScale", 4f) };
        foreach (var (slot, blendName) in new[] { ("D", "LayerBlend_Color"), ("N", "LayerBlend_Normal") })
        {
            var inputs = new List<JObject>();
            foreach (var layer in layers)
            {
                var sample = pkg.Add("MaterialExpressionTextureSample", $"Sample_{layer}_{slot}", mat)
                    .Set("Texture", Texture($"/Game/Environment/Landscape/Textures/T_{layer}_{slot}", (byte)(layer.Length * 20), 90, (byte)(slot == "N" ? 255 : 40)));
                exprs.Add(sample);
                inputs.Add(S(("LayerName", layer), ("BlendType", "ELandscapeLayerBlendType::LB_WeightBlend"), ("LayerInput", S(("ExpressionName", sample.Name), ("InputName", "")))));
            }
            exprs.Add(pkg.Add("MaterialExpressionLandscapeLayerBlend", blendName, mat).Set("Layers", inputs));
        }
        return mat.Set("Expressions", exprs)
            .Set("BaseColor", S(("ExpressionName", "LayerBlend_Color")))
            .Set("Normal", S(("ExpressionName", "LayerBlend_Normal")));
    }

    static JObject Spline(params (float T, float X, float Y, float Z, float Yaw)[] points) => S(
        ("Position", S(("Points", points.Select(p => S(("InVal", p.T), ("OutVal", V(p.X, p.Y, p.Z)), ("ArriveTangent", V(0, 0, 0)), ("LeaveTangent", V(0, 0, 0)), ("InterpMode", "EInterpCurveMode::CIM_CurveAuto")))), ("bIsLooped", false))),
        ("Rotation", S(("Points", points.Select(p => S(("InVal", p.T), ("OutVal", Quat(0, 0, MathF.Sin(p.Yaw * MathF.PI / 360), MathF.Cos(p.Yaw * MathF.PI / 360))), ("InterpMode", "EInterpCurveMode::CIM_CurveAuto")))), ("bIsLooped", false))),
        ("Scale", S(("Points", points.Select(p => S(("InVal", p.T), ("OutVal", V(1, 1, 1)), ("InterpMode", "EInterpCurveMode::CIM_CurveAuto")))), ("bIsLooped", false))));

    /// <summary>Each kill camera entry's package: its spline component (and spline camera), as the blueprints' templates.</summary>
    static void KillCameras()
    {
        int k = 0;
        foreach (string entry in Mvp.KillCameras)
        {
            string[] parts = entry.Split('#');
            var pkg = P(parts[0]);
            string spline = parts.Length > 1 ? parts[1] : "CameraSpline";
            string camera = parts.Length > 2 ? parts[2] : "SCSplineCamera";
            k++;
            pkg.Add("SCCameraSplineComponent", spline + "_GEN_VARIABLE")
                .Set("SplineCurves", Spline((0, 0, 0, 0, 0), (1, 150 + 10 * k, 50, 20, 30), (2, 300, 100 + 5 * k, 60, 90)))
                .Set("RelativeLocation", V(-100 - k, 0, 160))
                .Set("RelativeRotation", Rot(-10, 5 * k % 360, 0));
            pkg.Add("SCSplineCamera", camera + "_GEN_VARIABLE").Set("HandicamShakeFrequency", 0.5f + 0.1f * k).Set("FieldOfView", 70f)
                .Set("RelativeLocation", V(40, 0, 0));
        }
    }

    /// <summary>Special move blueprints: their defaults set the interpolation toward the interaction.</summary>
    static void SpecialMoves()
    {
        var (_, hide) = P("/Game/Blueprints/SpecialMoves/SM_Hide_Closet").Blueprint();
        hide.Set("bInterpToInteraction", true).Set("InterpolationTime", 0.4f).Set("bMoveToward", false).Set("MoveThreshold", 30f).Set("bSweepTestOnLerp", false);
        var (_, vault) = P("/Game/Blueprints/SpecialMoves/SM_Vault_Window").Blueprint();
        vault.Set("InterpolationTime", 0.25f).Set("MoveThreshold", 5f);
        // One that leaves every setting at its default.
        P("/Game/Blueprints/SpecialMoves/Doors/SM_Door_Open").Blueprint();
    }

    /// <summary>The weather blueprint's defaults: lightning timing and the curves of each strike.</summary>
    static void Weather()
    {
        var (_, zeus) = P("/Game/Blueprints/SCZeus_BP").Blueprint();
        string[] modes = ["RCIM_Linear", "RCIM_Constant", "RCIM_Cubic"];
        var curves = Enumerable.Range(0, 3).Select(i => P($"/Game/Blueprints/Weather/Curve_Lightning_{i + 1}").Main("CurveFloat")
            .Set("FloatCurve", S(("Keys", Enumerable.Range(0, 3).Select(k => S(
                ("InterpMode", "ERichCurveInterpMode::" + modes[(i + k) % 3]), ("TangentMode", "ERichCurveTangentMode::RCTM_Auto"),
                ("Time", 0.2f * k * (i + 1)), ("Value", k == 1 ? 1f + i : 0.1f * k), ("ArriveTangent", 0.5f * k), ("LeaveTangent", 0.5f * -k))))))).ToList();
        zeus.Set("InitialDelay", 5).Set("MinTimeBetweenLightning", 10).Set("MaxTimeBetweenLightning", 40).Set("LightningSoundThreshold", 2.5f)
            .Set("LightningCurves", curves);
    }

    /// <summary>An 8-bit colour as UE writes FColor: bytes.</summary>
    static JObject FColor(int r, int g, int b) => S(("B", b), ("G", g), ("R", r), ("A", 255));

    static string SeqGuid(int a, int b) => $"{0x5EC00000 + a:X8}-{b:X8}-{a * 31 + b:X8}-{0xC0FFEE00 + b:X8}";
    const string NoGuid = "00000000-00000000-00000000-00000000";

    /// <summary>Level sequences: the intro master with two shots, the outro sharing a shot through a sub
    /// track, and the hunter sequence with its own bindings.</summary>
    static void Sequences()
    {
        string intro = Mvp.Sequences[0], outro = Mvp.Sequences[1], hunter = Mvp.Sequences[2];
        string shots = intro[..intro.LastIndexOf('/')] + "/Shots/";
        var shot1 = Sequence(shots + "CLSM_Intro_Shot_010", 1, 0, 4, true, []);
        var shot2 = Sequence(shots + "CLSM_Intro_Shot_020", 2, 0, 3.5f, true, []);
        var outroShot = Sequence(outro[..outro.LastIndexOf('/')] + "/Shots/CLSM_Outro_Shot_010", 3, 0, 5, true, []);
        Sequence(intro, 4, 0, 7.5f, false, [("MovieSceneCinematicShotTrack", "MovieSceneCinematicShotSection", [shot1, shot2])]);
        Sequence(outro, 5, 0, 8.5f, false, [("MovieSceneSubTrack", "MovieSceneSubSection", [shot2, outroShot])]);
        Sequence(hunter, 6, 0, 6, true, []);
    }

    /// <summary>A level sequence package: LevelSequence, its MovieScene, and (with bindings) a counselor and a
    /// camera bound to actors of the cinematic level, with transform, animation and camera cut tracks; master
    /// tracks hold sections playing other sequences.</summary>
    static (Exp Seq, float Length) Sequence(string path, int id, float start, float end, bool bindings,
        (string Track, string Section, (Exp Seq, float Length)[] Subs)[] masters)
    {
        var pkg = P(path);
        var seq = pkg.Main("LevelSequence");
        var scene = pkg.Add("MovieScene", "MovieScene", seq);
        JObject Section(string type, string name, float s, float e, params (string, object)[] extra)
        {
            var sec = pkg.Add(type, name, scene).Set("StartTime", s).Set("EndTime", e).Set("RowIndex", 0)
                .Set("Easing", S(("AutoEaseInTime", 0f), ("AutoEaseOutTime", 0f))).Set("Signature", SeqGuid(id, 90 + pkg.Exports.Count));
            foreach (var (k, v) in extra) sec.Set(k, v);
            return sec.Ref;
        }
        Exp Track(string type, string name, string sectionKey, params JObject[] sections) => pkg.Add(type, name, scene)
            .Set(sectionKey, sections).Set("Signature", SeqGuid(id, 80 + pkg.Exports.Count)).Set("EvalOptions", S(("bCanEvaluateNearestSection", true)));

        var masterTracks = new List<Exp>();
        foreach (var (type, sectionType, subs) in masters)
        {
            float t = start;
            var sections = subs.Select((sub, i) =>
            {
                var r = Section(sectionType, $"{sectionType}_{i}", t, t + sub.Length, ("SubSequence", sub.Seq), ("Parameters", S(("TimeScale", 1f), ("StartOffset", 0f))),
                    ("ShotDisplayName", sub.Seq.Name));
                t += sub.Length;
                return r;
            }).ToArray();
            masterTracks.Add(Track(type, type + "_0", "Sections", sections));
        }
        masterTracks.Add(Track("MovieSceneFadeTrack", "MovieSceneFadeTrack_0", "Sections",
            Section("MovieSceneFadeSection", "MovieSceneFadeSection_0", start, start + 1, ("FloatCurve", S(("Keys", new[]
            {
                S(("InterpMode", "ERichCurveInterpMode::RCIM_Linear"), ("Time", start), ("Value", 1f)),
                S(("InterpMode", "ERichCurveInterpMode::RCIM_Linear"), ("Time", start + 1), ("Value", 0f)),
            }))))));
        scene.Set("MasterTracks", masterTracks)
            .Set("PlaybackRange", S(("LowerBound", S(("Type", "ERangeBoundTypes::Inclusive"), ("Value", start))), ("UpperBound", S(("Type", "ERangeBoundTypes::Exclusive"), ("Value", end)))));

        if (bindings)
        {
            string counselor = SeqGuid(id, 1), camera = SeqGuid(id, 2), cameraComponent = SeqGuid(id, 3);
            var transform = Track("MovieScene3DTransformTrack", "MovieScene3DTransformTrack_0", "Sections",
                Section("MovieScene3DTransformSection", "MovieScene3DTransformSection_0", start, end, ("Translation", new[]
                {
                    S(("Keys", new[] { S(("Time", start), ("Value", 0f)), S(("Time", end), ("Value", 100f * id)) })),
                })));
            var anim = Track("MovieSceneSkeletalAnimationTrack", "MovieSceneSkeletalAnimationTrack_0", "AnimationSections",
                Section("MovieSceneSkeletalAnimationSection", "MovieSceneSkeletalAnimationSection_0", start, end, ("Params", S(
                    ("Animation", new JObject { ["ObjectName"] = "AnimSequence'cinematic_hidespot_tent_idle'", ["ObjectPath"] = FilePath(Mvp.TentAnims[2]) + ".0" }),
                    ("PlayRate", 1f), ("SlotName", "DefaultSlot")))));
            var focal = Track("MovieSceneFloatTrack", "MovieSceneFloatTrack_0", "Sections",
                Section("MovieSceneFloatSection", "MovieSceneFloatSection_0", start, end, ("FloatCurve", S(("Keys", new[] { S(("Time", start), ("Value", 35f)), S(("Time", end), ("Value", 50f)) })))))
                .Set("PropertyName", "CurrentFocalLength").Set("PropertyPath", "CurrentFocalLength");
            scene.Set("CameraCutTrack", Track("MovieSceneCameraCutTrack", "MovieSceneCameraCutTrack_0", "Sections",
                Section("MovieSceneCameraCutSection", "MovieSceneCameraCutSection_0", start, end, ("CameraGuid", camera))));
            scene.Set("Possessables", new[]
            {
                S(("Guid", counselor), ("Name", "Counselor_Cine_1"), ("PossessedObjectClass", new JObject { ["ObjectName"] = "Class'SkeletalMeshActor'", ["ObjectPath"] = "/Script/Engine.SkeletalMeshActor" }), ("ParentGuid", NoGuid)),
                S(("Guid", camera), ("Name", "CineCameraActor_1"), ("PossessedObjectClass", new JObject { ["ObjectName"] = "Class'CineCameraActor'", ["ObjectPath"] = "/Script/CinematicCamera.CineCameraActor" }), ("ParentGuid", NoGuid)),
                S(("Guid", cameraComponent), ("Name", "CameraComponent"), ("PossessedObjectClass", new JObject { ["ObjectName"] = "Class'CineCameraComponent'", ["ObjectPath"] = "/Script/CinematicCamera.CineCameraComponent" }), ("ParentGuid", camera)),
            });
            scene.Set("ObjectBindings", new[]
            {
                S(("ObjectGuid", counselor), ("BindingName", "Counselor_Cine_1"), ("Tracks", new[] { transform, anim })),
                S(("ObjectGuid", camera), ("BindingName", "CineCameraActor_1"), ("Tracks", new[] { Track("MovieScene3DTransformTrack", "MovieScene3DTransformTrack_1", "Sections") })),
                S(("ObjectGuid", cameraComponent), ("BindingName", "CameraComponent"), ("Tracks", new[] { focal })),
            });
            // Possessed objects by guid (without dashes): their paths inside the cinematic level.
            seq.Set("ObjectReferences", new JObject
            {
                [counselor.Replace("-", "")] = S(("ObjectId", counselor), ("ObjectPath", "PersistentLevel.Counselor_Cine_1")),
                [camera.Replace("-", "")] = S(("ObjectId", camera), ("ObjectPath", "PersistentLevel.CineCameraActor_1")),
            });
        }
        seq.Set("MovieScene", scene);
        return (seq, end - start);
    }
}
