// Part of the stand-in for the game install (stubs/SampleGame): the gameplay classes of Mvp.Classes and
// the classes they name (construction scripts, inherited-component overrides, native components), their
// meshes, and the particle systems that classes, levels and body parts name.
using Newtonsoft.Json.Linq;

static partial class Game
{
    static void Classes(string root)
    {
        // Item_Base_C: a root scene component with a mesh and an interaction sphere under it.
        var (item, itemCdo) = ClassIn("/Game/Blueprints/Items", "Item_Base", NativeClass("SCItem"));
        var itemScs = Scs(item);
        var (itemRoot, _) = ScsNode(itemScs, null, "DefaultSceneRoot", "SceneComponent");
        itemScs.Set("DefaultSceneRootNode", itemRoot);
        var (_, itemMesh) = ScsNode(itemScs, itemRoot, "Mesh", "StaticMeshComponent");
        itemMesh.Set("StaticMesh", Cube("/Game/Props/Pickups/S_Pickup_Base_01", 6, Mat("/Game/Props/Pickups/M_Pickup_Base_01",
            Tex("/Game/Props/Pickups/T_Pickup_Base_01_D", 120, 110, 90)))).Set("RelativeLocation", V(0, 0, 5));
        var (_, itemSphere) = ScsNode(itemScs, itemRoot, "InteractSphere", "SphereComponent");
        itemSphere.Set("SphereRadius", 80f).Set("BodyInstance", S(("CollisionProfileName", "OverlapAllDynamic")));
        itemCdo.Set("FriendlyName", Text("Item")).Set("bIsLarge", false).Set("UseTime", 2.5f)
            .Set("PickupSound", Cue("/Game/Sounds/Gameplay/Items/Item_Pickup_Cue")).Set("LastOwner", null);

        // CarKeys_C: overrides the inherited mesh and hangs a key ring on it.
        var (keys, keysCdo) = ClassIn("/Game/Blueprints/Items", "CarKeys", item);
        Override(keys, itemMesh, "Mesh").Set("StaticMesh", Cube("/Game/Props/Pickups/S_Pickup_Vehicle_Keys_01", 3, Mat("/Game/Props/Pickups/M_Pickup_Vehicle_Keys_01")))
            .Set("RelativeLocation", V(0, 0, 2)).Set("RelativeRotation", Rot(0, 90, 0))
            .Set("OverrideMaterials", new[] { Mat("/Game/Props/Pickups/M_Pickup_Vehicle_Keys_Gold") });
        var keysScs = Scs(keys);
        var (ringNode, ring) = ScsNode(keysScs, null, "KeyRing", "StaticMeshComponent");
        ringNode.Set("ParentComponentOrVariableName", "Mesh");
        ring.Set("StaticMesh", Cube("/Game/Props/Pickups/S_Pickup_KeyRing_01", 1, Mat("/Game/Props/Pickups/M_Pickup_Vehicle_Keys_01")))
            .Set("RelativeLocation", V(4, 0, 0)).Set("RelativeScale3D", V(0.5f, 0.5f, 0.5f));
        keysCdo.Set("FriendlyName", Text("Car Keys")).Set("UseTime", 1.5f).Set("HUDIcon", Tex("/Game/UI/Textures/Icons/T_Icon_CarKeys", 230, 200, 40))
            .Set("ItemArchetype", itemCdo);

        // ThrowingKnife_C: native components on its default object, a mesh and a trail under them,
        // and the impact class it spawns.
        var (impact, impactCdo) = ClassIn("/Game/Blueprints/Effects", "KnifeImpact", NativeClass("SCImpactEffect"));
        impactCdo.Set("DefaultFX", Particle("/Game/Effects/Particles/P_Impact_Blood", true)).Set("DefaultSound", Cue("/Game/Sounds/Gameplay/Impacts/Impact_Flesh_Cue"))
            .Set("DecalSize", V(8, 8, 8)).Set("DecalLifeSpan", 12f);
        var (knife, knifeCdo) = ClassIn("/Game/Blueprints/Items", "ThrowingKnife", NativeClass("SCThrowingKnifeProjectile"));
        var collision = knife.Pkg.Add("SphereComponent", "CollisionComp", knifeCdo).Set("SphereRadius", 6f)
            .Set("BodyInstance", S(("CollisionProfileName", "Custom"), ("CollisionEnabled", "ECollisionEnabled::QueryOnly"),
                ("CollisionResponses", S(("ResponseArray", new[] { S(("Channel", "Pawn"), ("Response", "ECollisionResponse::ECR_Overlap")), S(("Channel", "WorldDynamic"), ("Response", "ECollisionResponse::ECR_Block")) })))));
        knife.Pkg.Add("ProjectileMovementComponent", "ProjectileMovement", knifeCdo).Set("InitialSpeed", 3000f).Set("ProjectileGravityScale", 0.5f);
        var knifeScs = Scs(knife);
        var (bladeNode, blade) = ScsNode(knifeScs, null, "KnifeMesh", "StaticMeshComponent");
        bladeNode.Set("ParentComponentOrVariableName", "CollisionComp");
        blade.Set("StaticMesh", Cube("/Game/Props/Weapons/ThrowingKnife/S_ThrowingKnife_01", 2, Mat("/Game/Props/Weapons/ThrowingKnife/M_ThrowingKnife_01")))
            .Set("RelativeRotation", Rot(0, 0, 90)).Set("BodyInstance", S(("CollisionProfileName", "NoCollision")));
        ScsNode(knifeScs, bladeNode, "Trail", "ParticleSystemComponent").Template.Set("Template", Particle("/Game/Effects/Particles/P_KnifeTrail", false))
            .Set("RelativeLocation", V(-10, 0, 0)).Set("bAutoActivate", true);
        knifeCdo.Set("RootComponent", collision).Set("ImpactEffectClass", impact).Set("ThrowSound", Cue("/Game/Sounds/Gameplay/Items/ThrowingKnife_Throw_Cue"))
            .Set("Damage", 35f).Set("HUDIcon", Tex("/Game/UI/Textures/Icons/T_Icon_ThrowingKnife", 180, 180, 190))
            .Set("ProjectileTint", Color(0.8f, 0.1f, 0.1f));

        // KillerTrap_C: the bear trap's skeletal mesh, its trigger and the kill its component names.
        var (trapKill, trapKillCdo) = ClassIn("/Game/Blueprints/Traps", "TrapKill_KillInfo", NativeClass("SCContextKillInfo"));
        trapKillCdo.Set("KillName", Text("Bear Trap")).Set("KillSound", Cue("/Game/Sounds/Gameplay/Traps/BearTrap_Snap_Cue")).Set("bCountsAsKill", true);
        var (trap, trapCdo) = ClassIn("/Game/Blueprints/Traps", "KillerTrap", NativeClass("SCTrap"));
        var trapScs = Scs(trap);
        var (trapMeshNode, trapMesh) = ScsNode(trapScs, null, "TrapMesh", "SkeletalMeshComponent");
        trapMesh.Set("SkeletalMesh", Skeletal(Mvp.TrapMesh, ["Root", "Jaw_L", "Jaw_R"], [V(0, 0, 0), V(0, -8, 2), V(0, 8, 2)]));
        var (_, trigger) = ScsNode(trapScs, trapMeshNode, "Trigger", "BoxComponent");
        trigger.Set("BoxExtent", V(30, 30, 10)).Set("RelativeLocation", V(0, 0, 10))
            .Set("BodyInstance", S(("CollisionProfileName", "Custom"), ("CollisionResponses", S(("ResponseArray", new[] { S(("Channel", "Pawn"), ("Response", "ECollisionResponse::ECR_Overlap")) })))));
        ScsNode(trapScs, trapMeshNode, "KillComp", "SCContextKillComponent").Template.Set("KillInfo", trapKill).Set("bUseKillCamera", false);
        trapCdo.Set("TrapSound", Cue("/Game/Sounds/Gameplay/Traps/BearTrap_Snap_Cue")).Set("DisarmTime", 3f).Set("HUDIcon", Tex("/Game/UI/Textures/Icons/T_Icon_BearTrap", 90, 90, 90));

        // Police_C: a skeletal car with sockets and a physics body, a light, an escape zone and the
        // officer class its child actor spawns.
        var (officer, _) = ClassIn("/Game/Blueprints/Vehicles", "PoliceOfficer", NativeClass("Character", "/Script/Engine"));
        var officerScs = Scs(officer);
        ScsNode(officerScs, null, "Body", "CapsuleComponent").Template.Set("CapsuleRadius", 30f).Set("CapsuleHalfHeight", 90f)
            .Set("BodyInstance", S(("CollisionProfileName", "BlockAll")));
        var policeCar = Skeletal("/Game/Props/Vehicles/Police/SK_PoliceCar", ["Root", "Body", "Door_L"], [V(0, 0, 0), V(0, 0, 40), V(-20, -80, 0)]);
        var policePa = P("/Game/Props/Vehicles/Police/SK_PoliceCar_PhysicsAsset").Main("PhysicsAsset");
        policePa.Set("SkeletalBodySetups", new[]
        {
            policePa.Pkg.Add("SkeletalBodySetup", "SkeletalBodySetup_0", policePa).Set("BoneName", "Root")
                .Set("AggGeom", S(("BoxElems", new[] { S(("Center", V(0, 0, 60)), ("Rotation", Rot(0, 0, 0)), ("X", 420f), ("Y", 170f), ("Z", 140f)) }))),
        });
        var skeleton = P("/Game/Props/Vehicles/Police/SK_PoliceCar_Skeleton").Main("Skeleton");
        skeleton.Set("Sockets", new[] { skeleton.Pkg.Add("SkeletalMeshSocket", "Siren", skeleton).Set("SocketName", "Siren").Set("BoneName", "Body").Set("RelativeLocation", V(0, 0, 70)) });
        policeCar.Set("PhysicsAsset", policePa).Set("Sockets", new[]
        {
            policeCar.Pkg.Add("SkeletalMeshSocket", "DriverSeat", policeCar).Set("SocketName", "DriverSeat").Set("BoneName", "Door_L")
                .Set("RelativeLocation", V(20, 30, 10)).Set("RelativeRotation", Rot(0, 90, 0)),
        });
        var (police, policeCdo) = ClassIn("/Game/Blueprints/Vehicles", "Police", NativeClass("SCPoliceActor"));
        var policeScs = Scs(police);
        var (carNode, car) = ScsNode(policeScs, null, "Car", "SkeletalMeshComponent");
        car.Set("SkeletalMesh", policeCar).Set("RelativeRotation", Rot(0, 180, 0));
        ScsNode(policeScs, carNode, "SirenLight", "PointLightComponent").Template.Set("Intensity", 5000f).Set("LightColor", S(("R", 40), ("G", 60), ("B", 255), ("A", 255)))
            .Set("AttachSocketName", "Siren").Set("RelativeLocation", V(0, 0, 150));
        ScsNode(policeScs, carNode, "EscapeZone", "BoxComponent").Template.Set("BoxExtent", V(300, 300, 100)).Set("RelativeLocation", V(400, 0, 0))
            .Set("BodyInstance", S(("CollisionProfileName", "OverlapAllDynamic")));
        ScsNode(policeScs, carNode, "Officer", "ChildActorComponent").Template.Set("ChildActorClass", officer).Set("RelativeLocation", V(100, -150, 0));
        policeCdo.Set("ArrivalSound", Cue("/Game/Sounds/Gameplay/Police/Police_Siren_Cue")).Set("EscapeTime", 10f)
            .Set("EscapeMusic", Soft(Cue("/Game/Music/Police_Escape_Music", "Music", 2).ObjectPath));

        // The car's wheels: class defaults only.
        foreach (var (name, steer, handbrake) in new[] { ("Chevette_FrontWheel", 50f, false), ("Chevette_BackWheel", 0f, true) })
            ClassIn("/Game/Blueprints/Vehicles", name, NativeClass("VehicleWheel", "/Script/PhysXVehicles")).Cdo.Set("ShapeRadius", 30f).Set("ShapeWidth", 15f)
                .Set("SteerAngle", steer).Set("bAffectedByHandbrake", handbrake).Set("LatStiffValue", 17f);

        // KillerWaterImage_C: a hidden plane with an overriding material instance.
        var (water, waterCdo) = ClassIn("/Game/Blueprints/Killer", "KillerWaterImage", NativeClass("Actor", "/Script/Engine"));
        var waterMat = P("/Game/Effects/Materials/MI_KillerWaterImage").Main("MaterialInstanceConstant")
            .Set("Parent", Mat("/Game/Effects/Materials/M_KillerWaterImage", Tex("/Game/Effects/Textures/T_KillerWaterImage", 20, 40, 60)))
            .Set("ScalarParameterValues", new[] { S(("ParameterName", "Opacity"), ("ParameterValue", 0.35f)) });
        ScsNode(Scs(water), null, "Reflection", "StaticMeshComponent").Template
            .Set("StaticMesh", Cube("/Game/Effects/Meshes/S_WaterImagePlane", 50, Mat("/Game/Effects/Materials/M_KillerWaterImage")))
            .Set("OverrideMaterials", new[] { waterMat }).Set("bHiddenInGame", true).Set("RelativeScale3D", V(2, 2, 0.02f));
        waterCdo.Set("FadeTime", 0.75f);

        // The mask pickups: J2 builds the tree, J3..J8 override its mask's material.
        var (mask2, mask2Cdo) = ClassIn("/Game/Blueprints/Pickups/Masks", "J2_MaskPickup", NativeClass("SCKillerMaskPickup"));
        var maskScs = Scs(mask2);
        var (maskRoot, _) = ScsNode(maskScs, null, "DefaultSceneRoot", "SceneComponent");
        var (_, maskMesh) = ScsNode(maskScs, maskRoot, "Mask", "StaticMeshComponent");
        maskMesh.Set("StaticMesh", Cube("/Game/Props/Pickups/Masks/S_Mask_Pickup", 8, Mat("/Game/Props/Pickups/Masks/M_Mask_J2",
            Tex("/Game/Props/Pickups/Masks/T_Mask_J2_D", 200, 200, 180)))).Set("RelativeLocation", V(0, 0, 12)).Set("RelativeRotation", Rot(-20, 0, 0));
        ScsNode(maskScs, maskRoot, "PickupSphere", "SphereComponent").Template.Set("SphereRadius", 60f).Set("BodyInstance", S(("CollisionProfileName", "OverlapAllDynamic")));
        mask2Cdo.Set("MaskIndex", 2).Set("FriendlyName", Text("Part 2 Mask"));
        for (int n = 3; n <= 8; n++)
        {
            var (mask, maskCdo) = ClassIn("/Game/Blueprints/Pickups/Masks", $"J{n}_MaskPickup", mask2);
            Override(mask, maskMesh, "Mask").Set("StaticMesh", maskMesh.Props["StaticMesh"]).Set("OverrideMaterials", new[] { Mat($"/Game/Props/Pickups/Masks/M_Mask_J{n}") })
                .Set("RelativeLocation", V(0, 0, 10 + n));
            maskCdo.Set("MaskIndex", n).Set("FriendlyName", Text($"Part {n} Mask"));
        }

        // The rest of Mvp.Classes belong to other parts (weapons, grab kills, weather); a class none of
        // them made gets a bare one (in the package of that name when there is one, as for kill cameras).
        foreach (string name in Mvp.Classes.Where(n => !packages.Values.Any(p => p.Exports.Any(e => e.Name == n))))
            ClassIn("/Game/Blueprints/Misc", name[..^2], NativeClass("Actor", "/Script/Engine"));

        Particles();
    }

    /// <summary>The particle systems that the levels and the body parts name (the classes' are made above).</summary>
    static void Particles()
    {
        Particle("/Game/Effects/Particles/Weather/P_Rain_01", true);
        Particle("/Game/Effects/Particles/Gore/P_Blood_LimbSpurt", true);
        Particle("/Game/Effects/Particles/Gore/P_Blood_HeadSpurt", false);
    }

    /// <summary>
    /// A particle system: a sprite emitter whose required module draws a material instance with a
    /// texture parameter, and with mesh set a second emitter whose type data module draws a mesh.
    /// </summary>
    static Exp Particle(string path, bool mesh)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("ParticleSystem");
        var ps = pkg.Main("ParticleSystem").Set("UpdateTime_FPS", 60f).Set("WarmupTime", 0f).Set("LODDistances", new[] { 0f, 2500f });
        var material = P(path.Replace("/P_", "/MI_")).Main("MaterialInstanceConstant")
            .Set("Parent", Mat("/Game/Effects/Materials/M_Particle_Base", Tex("/Game/Effects/Textures/T_Particle_Soft", 255, 255, 255)))
            .Set("TextureParameterValues", new[] { S(("ParameterName", "SubUV"), ("ParameterValue", Tex(path.Replace("/P_", "/T_") + "_SubUV", 200, 30, 20))) });
        var emitters = new List<Exp>();
        for (int i = 0; i < (mesh ? 2 : 1); i++)
        {
            var emitter = pkg.Add("ParticleSpriteEmitter", $"ParticleSpriteEmitter_{i}", ps).Set("EmitterName", i == 0 ? "Sprites" : "Chunks");
            var lod = pkg.Add("ParticleLODLevel", $"ParticleLODLevel_{i}", emitter).Set("bEnabled", true);
            var required = pkg.Add("ParticleModuleRequired", $"ParticleModuleRequired_{i}", emitter).Set("Material", material)
                .Set("EmitterDuration", 1f + i).Set("ScreenAlignment", "PSA_Square").Set("SubImages_Horizontal", 2);
            var rate = pkg.Add("DistributionFloatConstant", $"DistributionFloatConstant_{i}", emitter).Set("Constant", 20f / (i + 1));
            var spawn = pkg.Add("ParticleModuleSpawn", $"ParticleModuleSpawn_{i}", emitter).Set("Rate", S(("Distribution", rate)));
            var life = pkg.Add("DistributionFloatUniform", $"DistributionFloatUniform_{i}", emitter).Set("Min", 0.5f).Set("Max", 1.5f + i);
            var modules = new List<Exp> { spawn, pkg.Add("ParticleModuleLifetime", $"ParticleModuleLifetime_{i}", emitter).Set("Lifetime", S(("Distribution", life))) };
            lod.Set("RequiredModule", required).Set("SpawnModule", spawn).Set("Modules", modules);
            if (i == 1)
                lod.Set("TypeDataModule", pkg.Add("ParticleModuleTypeDataMesh", $"ParticleModuleTypeDataMesh_{i}", emitter)
                    .Set("Mesh", Cube(path.Replace("/P_", "/S_") + "_Chunk", 1, Mat("/Game/Effects/Materials/M_Particle_Base"))).Set("bCastShadow", false));
            emitter.Set("LODLevels", new[] { lod });
            emitters.Add(emitter);
        }
        return ps.Set("Emitters", emitters);
    }

    /// <summary>
    /// The blueprint class named name_C in the package named name: another part's when one made it,
    /// else a new one in folder, whose super is the given class (an export or a native reference).
    /// </summary>
    static (Exp Class, Exp Cdo) ClassIn(string folder, string name, object super)
    {
        var pkg = packages.Values.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? P(folder + "/" + name);
        var cls = pkg.Exports.FirstOrDefault(e => e.Name == name + "_C") ?? pkg.Add("BlueprintGeneratedClass", name + "_C");
        var cdo = pkg.Exports.FirstOrDefault(e => e.Name == "Default__" + name + "_C") ?? pkg.Add(name + "_C", "Default__" + name + "_C");
        cdo.Json["Class"] ??= cls.Ref;
        cls.Json["ClassDefaultObject"] ??= cdo.Ref;
        cls.Json["SuperStruct"] ??= Token(super);
        return (cls, cdo);
    }

    /// <summary>A reference to a native class, which no package of the game holds.</summary>
    static JObject NativeClass(string name, string module = "/Script/SummerCamp") =>
        new() { ["ObjectName"] = $"Class'{name}'", ["ObjectPath"] = $"{module}.{name}" };

    /// <summary>A class's construction script.</summary>
    static Exp Scs(Exp cls)
    {
        var scs = cls.Pkg.Add("SimpleConstructionScript", "SimpleConstructionScript_0", cls).Set("RootNodes", new JArray());
        cls.Set("SimpleConstructionScript", scs);
        return scs;
    }

    /// <summary>A construction-script node with its component template, a child of parent or else a root node.</summary>
    static (Exp Node, Exp Template) ScsNode(Exp scs, Exp parent, string name, string type)
    {
        var template = scs.Pkg.Add(type, name + "_GEN_VARIABLE", scs.Outer);
        var node = scs.Pkg.Add("SCS_Node", "SCS_Node_" + name, scs).Set("ComponentTemplate", template).Set("InternalVariableName", name).Set("ChildNodes", new JArray());
        ((JArray)(parent ?? scs).Props[parent is null ? "RootNodes" : "ChildNodes"]).Add(node.Ref);
        return (node, template);
    }

    /// <summary>A child class's override of an inherited construction-script component, archetyped on the parent's template.</summary>
    static Exp Override(Exp cls, Exp inherited, string name)
    {
        var handler = cls.Pkg.Exports.FirstOrDefault(e => e.Type == "InheritableComponentHandler");
        if (handler is null)
        {
            handler = cls.Pkg.Add("InheritableComponentHandler", "InheritableComponentHandler_0", cls).Set("Records", new JArray());
            cls.Set("InheritableComponentHandler", handler);
        }
        var template = cls.Pkg.Add(inherited.Type, name + "_GEN_VARIABLE", handler).Template(inherited);
        ((JArray)handler.Props["Records"]).Add(S(("ComponentKey", S(("OwnerClass", inherited.Outer), ("SCSVariableName", name))), ("ComponentTemplate", template)));
        return template;
    }

    /// <summary>A 2x2 texture of one colour, lighter in one texel.</summary>
    static Exp Tex(string path, byte r, byte g, byte b)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("Texture2D");
        // Only one 2x2 mip is written, while Unreal builds a Texture2D's mip chain down to 1x1
        // unless mip generation is turned off for the texture.
        byte[] texels = [b, g, r, 255, b, g, r, 255, b, g, r, 255, (byte)Math.Min(255, b + 40), (byte)Math.Min(255, g + 40), (byte)Math.Min(255, r + 40), 255];
        return pkg.Main("Texture2D").Set("SRGB", true)
            .Key("PlatformData", S(("PixelFormat", "PF_B8G8R8A8"), ("Mips", new[] { S(("SizeX", 2), ("SizeY", 2), ("Data", Convert.ToBase64String(texels))) })));
    }

    /// <summary>A material, with a texture parameter when given a texture.</summary>
    static Exp Mat(string path, Exp texture = null)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("Material");
        var m = pkg.Main("Material").Set("TwoSided", false);
        if (texture != null)
            m.Set("Expressions", new[] { pkg.Add("MaterialExpressionTextureSampleParameter2D", "MaterialExpressionTextureSampleParameter2D_0", m)
                .Set("ParameterName", "BaseTexture").Set("Texture", texture) });
        return m;
    }

    static readonly int[] CubeIndices = [0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3];

    static List<float> CubeVertices(float half) =>
        [.. Enumerable.Range(0, 8).SelectMany(i => new[] { (i & 1) != 0 ? half : -half, (i & 2) != 0 ? half : -half, (i & 4) != 0 ? half : -half })];

    /// <summary>A static mesh cube of the given half size with one material slot and a box body.</summary>
    static Exp Cube(string path, float half, Exp material)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("StaticMesh");
        var mesh = pkg.Main("StaticMesh").Key("Vertices", CubeVertices(half)).Key("Indices", CubeIndices)
            .Set("StaticMaterials", new[] { S(("MaterialInterface", material), ("MaterialSlotName", material.Name)) });
        var body = pkg.Add("BodySetup", "BodySetup_0", mesh)
            .Set("AggGeom", S(("BoxElems", new[] { S(("Center", V(0, 0, 0)), ("Rotation", Rot(0, 0, 0)), ("X", 2 * half), ("Y", 2 * half), ("Z", 2 * half)) })));
        return mesh.Set("BodySetup", body);
    }

    /// <summary>A skeletal mesh cube with a chain of bones at the given translations and its skeleton (path_Skeleton).</summary>
    static Exp Skeletal(string path, string[] bones, JObject[] translations)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("SkeletalMesh");
        var reference = S(("Bones", bones.Select((b, i) => S(("Name", b), ("ParentIndex", i - 1)))),
            ("Poses", translations.Select(t => S(("Rotation", Quat(0, 0, 0, 1)), ("Translation", t), ("Scale3D", V(1, 1, 1))))));
        var skeleton = P(path + "_Skeleton").Main("Skeleton").Key("ReferenceSkeleton", reference)
            .Set("BoneTree", bones.Select(_ => S(("TranslationRetargetingMode", "EBoneTranslationRetargetingMode::Animation"))));
        var material = Mat(path.Replace("/SK_", "/M_").Replace("/A_", "/M_") + "_Mat");
        // The skeletal mesh reuses the static cube's eight corners and index list and gives its
        // vertices no skin weights, whereas an Unreal SkeletalMesh binds each vertex to bones
        // through its LOD render data.
        return pkg.Main("SkeletalMesh").Key("ReferenceSkeleton", reference).Key("Vertices", CubeVertices(20)).Key("Indices", CubeIndices)
            .Set("Skeleton", skeleton).Set("Materials", new[] { S(("MaterialInterface", material), ("MaterialSlotName", material.Name)) });
    }
}
