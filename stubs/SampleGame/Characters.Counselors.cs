// Part of the stand-in for the game install (stubs/SampleGame): the counselor blueprints (Mvp.Counselors)
// over a shared base class, with their meshes, outfits, skin masks, values, stats, curves, music,
// voice-overs, cameras, body parts and ragdoll; and the perks and emotes.
using Newtonsoft.Json.Linq;

static partial class Game
{
    static readonly string[] MaleCounselors = ["Biker", "Hero", "Hunter", "Jock", "Nerd", "Prep", "Stoner"];
    static readonly string[] SwatchColors = ["Red", "Blue", "Green"];
    static Exp baseCounselor, baseCounselorCdo;

    static string CounselorPath(string name) => $"/Game/Characters/Counselors/{name}/{name}_Counselor";

    static void Counselors()
    {
        CounselorBaseClass();
        var swatches = SwatchColors.Select(c =>
        {
            var (cls, cdo) = Bp("/Game/Blueprints/ClothingData/Swatches/Swatch_" + c);
            cdo.Set("MaterialInstance", Soft(MatInst("/Game/Characters/Counselors/Shared/Materials/MI_Cloth_" + c).ObjectPath))
               .Set("SwatchIcon", Soft(Tex("/Game/Characters/Counselors/Shared/Icons/T_Swatch_" + c).ObjectPath));
            return cls;
        }).ToArray();
        var poses = new[] { "AM_F_menu_pose_idle", "AM_F_menu_pose_confident" }.Select(n => Anim(CounselorBase + "/Female/Animation/Menu/" + n)).ToArray();
        var physics = Physics(CounselorBase + "/Counselor_PhysicsAsset", HumanBones, 1);

        for (int i = 0; i < Mvp.Counselors.Length; i++)
        {
            string n = Mvp.Counselors[i], dir = $"/Game/Characters/Counselors/{n}";
            var skin = MatInst($"{dir}/Materials/MI_{n}_Skin");
            var body = SkMesh($"{dir}/Meshes/Body/{n}_Body", counselorSkeleton, [skin], physics, 19 + i % 3, ("FlashlightSocket", "spine_01", 6, 12, 4 + i % 2));
            var face = SkMesh($"{dir}/Meshes/Body/{n}_Face", faceSkeleton, [skin], null, 16);
            var hair = SkMesh($"{dir}/Meshes/Body/{n}_Hair_SM", faceSkeleton, [MatInst($"{dir}/Materials/MI_{n}_Hair")], null, 10);

            var (cls, cdo) = Bp(CounselorPath(n), super: baseCounselor);
            var outfits = new[] { "Default", "Summer" }.Select((o, k) => Outfit(n, o, k, swatches, poses[k])).ToArray();
            var mask = MatInst($"{dir}/Materials/MI_{n}_SkinMask");
            mask.Set("TextureParameterValues", new[] { S(("ParameterName", "FaceMask"), ("ParameterValue", Tex($"{dir}/Textures/T_{n}_FaceMask"))) });

            Exp Comp(string type, string name) => cdo.Pkg.Add(type, name, cdo);
            Exp Inherit(Exp c, string name) => c.Template(baseCounselor.Pkg.Exports.First(e => e.Name == name && e.Outer == baseCounselorCdo));
            var vo = Bp($"/Game/Blueprints/VoiceOver/{n}_VoiceOver");
            vo.Cdo.Set("VoiceOverData", new[] { "Scream", "Hurt", "Relief" }.Select(v =>
                S(("VoiceOverName", v), ("VoiceOverFile", Soft(Cue($"/Game/Sounds/VO/Counselors/{n}/VO_{n}_{v}").ObjectPath)))));
            cdo.Set("CharacterName", Text(n)).Set("CharacterTropeName", Text("The " + n))
               .Set("Mesh", Comp("SkeletalMeshComponent", "CharacterMesh0").Set("SkeletalMesh", body)
                   .Set("RelativeLocation", V(0, 0, -88 - i % 3)).Set("RelativeRotation", Rot(0, -90, 0)))
               .Set("CapsuleComponent", Comp("CapsuleComponent", "CollisionCylinder").Set("CapsuleHalfHeight", 86f + i % 4).Set("CapsuleRadius", 34f))
               .Set("FaceLimb", Inherit(Comp("SkeletalMeshComponent", "FaceLimb").Set("SkeletalMesh", face), "FaceLimb"))
               .Set("Hair", Inherit(Comp("SkeletalMeshComponent", "Hair").Set("SkeletalMesh", hair)
                   .Set("RelativeLocation", V(0, 1, 2 + i % 3)).Set("RelativeRotation", Rot(0, 0, 5 * (i % 2))), "Hair"))
               .Set("Flashlight", Comp("SpotLightComponent", "Flashlight").Set("Intensity", 4000f + 100 * i)
                   .Set("LightColor", S(("R", 255), ("G", 240 - i), ("B", 220 - 2 * i), ("A", 255))).Set("bUseTemperature", i % 2 == 0).Set("Temperature", 5000f + 100 * i)
                   .Set("InnerConeAngle", 12f).Set("OuterConeAngle", 38f + i).Set("AttenuationRadius", 1500f).Set("LightFalloffExponent", 6f)
                   .Set("bUseInverseSquaredFalloff", i % 3 != 0))
               .Set("DefaultCounselorOutfit", outfits[0])
               .Set("AlphaMaskApplicationMaterial", Soft(mask.ObjectPath))
               .Set("VoiceOverObjectClass", vo.Class)
               .Set("bIsFemale", !MaleCounselors.Contains(n))
               .Set("RunningNoiseMod", 3f + 0.1f * i)
               .Set("BreathHoldModifier", S(("BaseValue", 8f + i % 5), ("StatModifiers[2]", 0.5f), ("StatModifiers[6]", 1.5f)));
            if (i % 4 == 1) cdo.Set("MaxSmallItems", 4).Set("MaxBreath", 110f);
        }
        AthleteOverrides();
    }

    /// <summary>An outfit of a counselor: its mesh (with a sweater for the default one), slots with material options, skin mask, icon and menu pose.</summary>
    static Exp Outfit(string n, string o, int k, Exp[] swatches, Exp pose)
    {
        string dir = $"/Game/Characters/Counselors/{n}";
        var top = MatInst($"{dir}/Materials/MI_{n}_{o}_Top");
        var mesh = SkMesh($"{dir}/Meshes/Outfits/SK_{n}_{o}_Outfit", counselorSkeleton, [top, MatInst($"{dir}/Materials/MI_{n}_{o}_Bottom")], null, 18);
        var (cls, cdo) = Bp($"/Game/Blueprints/ClothingData/{n}/{n}_{o}_Outfit");
        var slots = new List<JObject>
        {
            S(("SlotIndex", 0), ("SlotName", Text("Top")), ("SlotMaterialName", "Top"), ("SlotIcon", Soft(Tex($"/Game/Characters/Counselors/Shared/Icons/T_Slot_Top").ObjectPath)),
                ("MaterialOptions", new[] { swatches[0], swatches[1] })),
            S(("SlotIndex", 1), ("SlotName", Text("Bottom")), ("SlotMaterialName", "Bottom"), ("MaterialOptions", new[] { swatches[2] })),
        };
        if (k == 1) slots.Add(S(("SlotIndex", 4), ("SlotName", Text("Shoes")), ("MaterialOptions", new[] { swatches[1] })));
        cdo.Set("Counselor", Soft(CounselorPath(n) + "." + n + "_Counselor_C"))
           .Set("ClothingMesh", Soft(mesh.ObjectPath))
           .Set("ClothingSlots", slots)
           .Set("SkinAlphaMask", Soft(Tex($"{dir}/Textures/T_{n}_{o}_SkinMask").ObjectPath))
           .Set("OutfitName", Text($"{n} {o}")).Set("OutfitDescription", Text($"The {o.ToLower()} clothes of the {n.ToLower()}."))
           .Set("MenuAnimation", pose)
           .Set("OutfitIcon", Soft(Tex($"{dir}/Textures/T_{n}_{o}_Icon").ObjectPath))
           .Set("SortIndex", k == 0 ? 2 : 1);
        if (k == 0)
            cdo.Set("SweaterOutfitMesh", Soft(SkMesh($"{dir}/Meshes/Outfits/SK_{n}_Sweater", counselorSkeleton,
                [MatInst($"{dir}/Materials/MI_{n}_Sweater_Bottom"), MatInst($"{dir}/Materials/MI_{n}_Sweater_Top")], null, 18).ObjectPath));
        return cls;
    }

    /// <summary>
    /// The base class every counselor derives from: shared values and stats, music, fear curve, the
    /// face and hair templates, the body parts, and the construction script's dynamic cameras.
    /// </summary>
    static void CounselorBaseClass()
    {
        var (cls, cdo) = Bp(CounselorBase + "/Base_Counselor");
        (baseCounselor, baseCounselorCdo) = (cls, cdo);
        var pkg = cls.Pkg;
        FaceAnims();
        var hairAnim = Bp(CounselorBase + "/Hair/Hair_AnimBP", "AnimBlueprintGeneratedClass");
        hairAnim.Cdo.Set("AnimGraphNode_AnimDynamics_6C4B1E0A4F2D8B7E9A3C5D1F2E4B6A80", S(("BoundBone", S(("BoneName", "head"))),
                ("BoxExtents", V(4, 4, 10)), ("LocalJointOffset", V(0, 0, 5)), ("AngularSpringConstant", 800f), ("bUseGravityOverride", true)))
            .Set("TargetFramerate", 30).Set("MaxAlpha", 0.85f);
        pkg.Add("SkeletalMeshComponent", "FaceLimb", cdo).Set("AnimClass", faceAnimClass).Set("bUseAttachParentBound", true);
        pkg.Add("SkeletalMeshComponent", "Hair", cdo).Set("AnimClass", hairAnim.Class);

        var music = Bp("/Game/Blueprints/Music/CounselorMusic");
        music.Cdo.Set("ChaseMusic", Cue("/Game/Music/Counselor_Chase_Music", "Music", 2)).Set("FearMusicVolume", 0.65f)
            .Set("ScarySoundCooldownCurve", Curve("/Game/Blueprints/Music/Curves/ScarySoundCooldownCurve", 0, 30, 0.5f, 15, 1, 5));
        cdo.Set("CrouchingNoiseMod", 0.8f).Set("WalkingNoiseMod", 1.5f).Set("SprintingNoiseMod", 4.5f).Set("SwimmingNoiseMod", 8f)
           .Set("MaxVisibilityDistance", 5500f).Set("MinLightStrength", 0.25f).Set("FlashlightLerpSpeed", 12f)
           .Set("StartChaseKillerAngle", 40f).Set("EndChaseDistance", 2800f).Set("ChaseTimeout", 2.5f).Set("ChasingKillerMustBeMoving", true)
           .Set("CameraRotateScale", V2(0.6f, 0.4f)).Set("MaxBreath", 120f).Set("MinHoldBreathThreshold", 40f).Set("MaxSmallItems", 3).Set("DropItemHoldTime", 1.2f)
           .Set("NoiseStatMod", S(("BaseValue", 1.2f), ("StatModifiers", 0.1f), ("StatModifiers[3]", 0.3f)))
           .Set("BreathRechargeModifier", S(("BaseValue", 12f), ("StatModifiers[5]", 2f)))
           .Set("MusicObjectClass", music.Class)
           .Set("HUDOpacityFearCurve", Curve(CounselorBase + "/Curves/HUDOpacityFearCurve", 0, 0.2f, 0.5f, 0.6f, 1, 1))
           .Set("bIsFemale", true);

        // The gore masks' default textures, at the exporter's fixed paths.
        foreach (var t in new[] { "DismembermentMasks/UV2_Gore_normal", "DismembermentMasks/UV2_Gore_Colormask", "Textures/gore_burn_RGB_mask_01",
                     "GoreCAps/gorecap_meat_D", "GoreCAps/gorecap_meat_AO", "GoreCAps/gorecap_meat_normal" })
            Tex("/Game/Characters/Counselors/Gore/" + t);
        foreach (var (limb, bone, cap, weapons) in new[] { ("Head", "head", "Neck", new[] { "Axe", "Machete" }), ("LeftArm", "hand_l", "Shoulder", new[] { "Machete" }) })
            BodyPart(pkg, cls, limb, bone, cap, weapons);

        // The construction script: a scene root with the follow and hiding cameras below it.
        var scs = pkg.Add("SimpleConstructionScript", "SimpleConstructionScript", cls);
        var root = SCSNode(scs, "DefaultSceneRoot", pkg.Add("SceneComponent", "DefaultSceneRoot_GEN_VARIABLE", cls),
            SCSNode(scs, "CounselorCamera", Camera(pkg, cls, "CounselorCamera", 250)),
            SCSNode(scs, "HidingCamera", Camera(pkg, cls, "HidingCamera", 90)));
        scs.Set("RootNodes", new[] { root });
        cls.Set("SimpleConstructionScript", scs);
    }

    static int scsNodes;
    static Exp SCSNode(Exp scs, string variable, Exp template, params Exp[] children) =>
        scs.Pkg.Add("SCS_Node", "SCS_Node_" + scsNodes++, scs).Set("InternalVariableName", variable).Set("ComponentTemplate", template).Set("ChildNodes", children);

    /// <summary>A dynamic camera template with its movement-based settings, spring arm and camera.</summary>
    static Exp Camera(Pkg pkg, Exp outer, string name, float arm)
    {
        var boom = pkg.Add("SpringArmComponent", name + "Boom_GEN_VARIABLE", outer).Set("TargetArmLength", arm).Set("SocketOffset", V(0, 40, 60)).Set("bEnableCameraLag", true);
        var cam = pkg.Add("CameraComponent", name + "View_GEN_VARIABLE", outer).Set("FieldOfView", 80f + arm / 50);
        return pkg.Add("ILLDynamicCameraComponent", name + "_GEN_VARIABLE", outer)
            .Set("MovementBasedSettings", new[] { S(("Speed", 0f), ("ArmLength", arm), ("FieldOfView", 80f)), S(("Speed", 400f), ("ArmLength", arm * 1.2f), ("FieldOfView", 90f)) })
            .Set("bUse2DVelocity", arm > 100).Set("SpringArm", boom).Set("Camera", cam);
    }

    /// <summary>A dismemberable body part: its mask, gore per weapon, gore caps, limb mesh with ragdoll and socket, and mesh swaps.</summary>
    static Exp BodyPart(Pkg pkg, Exp outer, string limb, string bone, string cap, string[] weapons)
    {
        const string gore = "/Game/Characters/Counselors/Gore";
        var limbMesh = SkMesh($"{CounselorBase}/Limbs/SK_Limb_{limb}", counselorSkeleton, [MatInst($"{gore}/Materials/MI_Gore_Limb")],
            Physics($"{CounselorBase}/Limbs/PA_Limb_{limb}", HumanBones[..4], 0.5f), 8, ("GoreCap", bone, 0, 0, 3));
        var part = pkg.Add("SCCharacterBodyPartComponent", limb + "_GEN_VARIABLE", outer)
            .Set("TextureParameterName", limb + "Mask")
            .Set("LimbUVTexture", Soft(Tex($"{gore}/DismembermentMasks/T_Limb_{limb}_UV").ObjectPath))
            .Set("CombatDamageGoreInfo", weapons.Select(w => GoreInfo(w, limb)))
            .Set("ParentMaterialElementIndices", limb == "Head" ? new[] { 0, 1 } : new[] { 0 })
            .Set("BoneToHide", bone)
            .Set("ParentLimbGoreCap", Soft(SkMesh($"{gore}/GoreCAps/SK_GoreCap_{cap}", counselorSkeleton, [MatInst($"{gore}/Materials/MI_GoreCap")], null, 4).ObjectPath))
            .Set("ParentLimbGoreCapSocket", bone)
            .Set("ParentLimbBloodEffect", Soft(limb == "Head" ? "/Game/Effects/Particles/Gore/P_Blood_HeadSpurt" : "/Game/Effects/Particles/Gore/P_Blood_LimbSpurt"))
            .Set("ParentLimbEmitterSocket", bone)
            .Set("SkeletalMesh", limbMesh)
            .Set("LimbGoreCap", Soft(StMesh($"{gore}/GoreCAps/SM_GoreCap_{limb}", MatInst($"{gore}/Materials/MI_GoreCap"), 5).ObjectPath))
            .Set("LimbGoreCapSocket", "GoreCap");
        if (limb == "Head") part.Set("MeshSwaps", new[] { S(("SwapName", "Crushed"), ("SwapMesh", Soft(headSwap.ObjectPath))) });
        return part;
    }

    static JObject GoreInfo(string weapon, string limb) =>
        S(("WeaponType", Bp(WeaponDir + weapon).Class), ("BloodMask", Soft(Tex($"/Game/Characters/Counselors/Gore/Textures/T_Blood_{limb}_{weapon}").ObjectPath)));

    /// <summary>The first counselor overrides a body part's gore and the hiding camera through its inheritable component handler.</summary>
    static void AthleteOverrides()
    {
        var (cls, _) = Bp(CounselorPath(Mvp.Counselors[0]));
        cls.Pkg.Add("SCCharacterBodyPartComponent", "Head_GEN_VARIABLE", cls).Set("CombatDamageGoreInfo", new[] { GoreInfo("Spear", "Head") }).Set("BoneToHide", "spine_01");
        var handler = cls.Pkg.Add("InheritableComponentHandler", "InheritableComponentHandler", cls);
        handler.Set("Records", new[] { S(("ComponentKey", S(("OwnerClass", baseCounselor), ("SCSVariableName", "HidingCamera"))),
            ("ComponentTemplate", Camera(cls.Pkg, handler, "HidingCamera", 120))) });
        cls.Set("InheritableComponentHandler", handler);
    }

    static void PerksAndEmotes()
    {
        foreach (var (name, mods, item, weapon) in new[] { ("Medic_Perk", new[] { 0.15f, 0, 0.05f }, "FirstAidSpray", ""), ("Marathon_Perk", new[] { 0, 0.2f, 0 }, "", "Machete"), ("ThickSkin_Perk", new[] { 0.1f, 0.1f, -0.05f }, "PocketKnife", "") })
        {
            var cdo = Bp("/Game/Blueprints/Perks/" + name).Cdo;
            string title = name[..^5];
            cdo.Set("PerkName", Text(title)).Set("Description", Text($"The {title.ToLower()} perk.")).Set("PositiveDescription", Text($"+{mods.Max() * 100:0}%"))
               .Set("NegativeDescription", Text($"{mods.Min() * 100:0}%")).Set("LegendaryDescription", Text($"Legendary {title.ToLower()}."))
               .Set("LoadoutIcon", Tex($"/Game/Characters/Counselors/Shared/Icons/Perks/T_{title}_Icon")).Set("PerkCost", 3 + mods.Length).Set("RarityChance", 0.25f);
            for (int i = 0; i < mods.Length; i++) if (mods[i] != 0) cdo.Set(i == 0 ? "StatModifiers" : $"StatModifiers[{i}]", mods[i]);
            if (item != "") cdo.Set("StartingItems", new[] { Bp($"/Game/Blueprints/Items/Perks/{item}").Class });
            if (weapon != "") cdo.Set("RequiredWeapon", Soft($"/Game/Blueprints/Items/Weapons/Counselor/{weapon}.{weapon}_C"));
            if (name == "ThickSkin_Perk") cdo.Set("RequiredCharacterClassToHit", Soft(JasonBase + "/Jason_Base.Jason_Base_C"));
        }

        var defaults = new List<Exp>();
        foreach (var (name, looping) in new[] { ("Wave", false), ("Cheer", false), ("Dance", true), ("Shrug", false) })
        {
            var (cls, cdo) = Bp("/Game/Blueprints/Emotes/Emote_" + name);
            cdo.Set("EmoteName", Text(name)).Set("bLooping", looping).Set("EmoteIcon", Tex($"/Game/Characters/Counselors/Shared/Icons/Emotes/T_Emote_{name}"));
            // The last emote has no female take, so the exporters leave it out.
            if (name != "Shrug") cdo.Set("FemaleMontage", Anim($"{CounselorBase}/Shared/Emotes/AM_Emote_{name}"));
            if (name is "Wave" or "Dance") defaults.Add(cls);
        }
        baseCounselorCdo.Set("DefaultEmotes", defaults);
    }
}
