// Part of the stand-in for the game install (stubs/SampleGame): the killer blueprints (Mvp.Jasons) over a
// shared base class, the weapon classes they carry with their attack montages, the grab kills the
// kill-select menu lists, and the camera shakes.
static partial class Game
{
    const string WeaponDir = "/Game/Blueprints/Items/Weapons/Killer/";

    /// <summary>Weapon, hands, default grab kill, damage.</summary>
    static readonly (string Name, int Hands, string Kill, float Damage)[] KillerWeapons =
    [
        ("PickAxe", 2, "Pickaxe_ThroatHack_GrabKill", 30), ("Machete", 1, "Machete_Eviscerate_GrabKill", 22), ("Axe", 2, "Axe_CrotchChop_GrabKill", 28),
        ("FireAxe", 2, "Fireaxe_Doubletap_GrabKill", 32), ("Battleaxe", 2, "Axe_CrotchChop_GrabKill", 34), ("Spear", 2, "Spear_KnockDown_GrabKill", 26),
        ("PigSplitter", 2, "PigSplitter_TheJarvis_GrabKill", 30), ("Shears", 1, "Shears_LastBreath_GrabKill", 24),
    ];

    /// <summary>Grab kill, the index of its counselor montage among Mvp.PairedKills (the killer's is 27 further), weapon.</summary>
    static (string Kill, int Pair, string Weapon)[] GrabKillList =>
    [
        ("Pickaxe_ThroatHack_GrabKill", 0, "PickAxe"), ("Pickaxe_Canopener_GrabKill", 1, "PickAxe"), ("PickAxe_CurbStomp_GrabKill", 2, "PickAxe"),
        ("PickAxe_SweepTheLeg_GrabKill", 3, "PickAxe"), ("PickAxe_TopPopper_GrabKill", 4, "PickAxe"), ("Axe_CrotchChop_GrabKill", 5, "Axe"),
        ("PigSplitter_TheJarvis_GrabKill", 6, "PigSplitter"), ("Shears_LastBreath_GrabKill", 7, "Shears"), ("Spear_KnockDown_GrabKill", 8, "Spear"),
        ("Machete_Eviscerate_GrabKill", 9, "Machete"), ("Fireaxe_Doubletap_GrabKill", 10, "FireAxe"),
        ("Choke_GrabKill", 26, ""), ("Underwater_GrabKill", 11, ""),
    ];

    static Exp GrabKillClass(string kill) => Bp("/Game/Blueprints/ContextKills/" + kill).Class;

    static Exp CameraShake(string name, float duration)
    {
        var (cls, cdo) = Bp("/Game/Cameras/CameraShakes/" + name);
        cdo.Set("OscillationDuration", duration).Set("OscillationBlendInTime", 0.05f).Set("OscillationBlendOutTime", duration / 4)
           .Set("RotOscillation", S(("Pitch", S(("Amplitude", duration * 2), ("Frequency", 20f + Seed(name) % 10), ("InitialOffset", "EInitialOscillatorOffset::EOO_OffsetRandom")))))
           .Set("FOVOscillation", S(("Amplitude", 1.5f), ("Frequency", 8f)));
        return cls;
    }

    /// <summary>
    /// The killer's weapon classes: name, thumbnail, mesh in the third-person item component, stats
    /// with what the weapon sticks in, default grab kill, light and heavy attacks (attack, recoil and
    /// impact montages), combat idle, hand socket.
    /// </summary>
    static void Weapons()
    {
        for (int i = 0; i < KillerWeapons.Length; i++)
        {
            var (name, hands, kill, damage) = KillerWeapons[i];
            var (cls, cdo) = Bp(WeaponDir + name);
            string dir = hands == 2 ? JasonAnim + "/Combat/Axe/" : JasonAnim + "/Combat/Machete/", stem = $"AM_combat_stand_{hands}h_attack_";
            object Attack(string kind) => S(("AttackMontage", Anim(dir + stem + kind)), ("RecoilMontage", Anim(dir + stem + kind + "_recoil")),
                ("ImpactMontage", Anim(dir + stem + kind + "_impact")));
            var item = cdo.Pkg.Add("StaticMeshComponent", "ItemMesh3P", cdo)
                .Set("StaticMesh", StMesh("/Game/Props/Weapons/Killer/SM_" + name, MatInst("/Game/Props/Weapons/Killer/MI_" + name), 40 + 10 * hands))
                .Set("RelativeLocation", V(2, 0, -5 - i)).Set("RelativeRotation", Rot(0, 90, 10 * hands));
            cdo.Set("FriendlyName", Text(name)).Set("ThumbnailImage", Tex("/Game/Characters/Killers/Jason/Shared/Icons/T_Weapon_" + name))
               .Set("ItemMesh3P", item).Set("HandAttachSocket", "RightHandWeapon").Set("DefaultGrabKill", GrabKillClass(kill))
               .Set("WeaponStats", S(("Damage", damage), ("StuckChance", 10 * hands), ("StuckSurfaceTypes", new[] { "EPhysicalSurface::SurfaceType3", $"EPhysicalSurface::SurfaceType{5 + i}" }),
                   ("MinimumSurfacePenetration", 4f + hands), ("MaximumStuckAngle", 20f), ("MaximumRecoilAngle", 30f + i)))
               .Set("NeutralAttack", i == 0 ? new[] { S(("AttackMontage", null)), Attack("light") } : new[] { Attack("light") })
               .Set("ForwardAttack", new[] { Attack("heavy") })
               .Set("CombatIdleAsset", Anim(dir + $"combat_stand_idle_{hands}h"));
        }
        Bp("/Game/Blueprints/Items/ThrowingKnife").Cdo.Set("WeaponStats", S(("Damage", 18f)));
    }

    /// <summary>The grab kills the kill-select menu lists: each names its two special moves' montages, kill info, weapon and icon.</summary>
    static void GrabKillData()
    {
        var kills = Mvp.PairedKills;
        foreach (var (kill, pair, weapon) in GrabKillList)
        {
            var cdo = Bp("/Game/Blueprints/ContextKills/" + kill).Cdo;
            Exp Special(string side, string montage)
            {
                var s = Bp($"/Game/Blueprints/ContextKills/Specials/{kill}_{side}");
                s.Cdo.Set("ContextMontage", Anim(montage));
                return s.Class;
            }
            var info = Bp($"/Game/Blueprints/ContextKills/KillInfo/{kill}_KillInfo");
            string title = kill.Split('_')[^2];
            info.Cdo.Set("KillName", title);
            cdo.Set("ContextKillComponent", cdo.Pkg.Add("SCContextKillComponent", "ContextKillComponent", cdo)
                    .Set("InteractorSpecialClass", Special("Interactor", kills[27 + pair])).Set("VictimSpecialClass", Special("Victim", kills[pair]))
                    .Set("KillInfo", info.Class))
               .Set("FriendlyName", Text(title)).Set("Description", Text($"The {title} kill."))
               .Set("ContextKillHUDIcon", Tex($"/Game/Characters/Killers/Jason/Shared/Icons/Kills/T_{kill}"));
            if (weapon != "") cdo.Set("WeaponClass", Soft($"{WeaponDir}{weapon}.{weapon}_C"));
        }
        var menu = WidgetClass("/Game/UI/Menu/Character/Killer/Kill_Select_Widget");
        menu.Pkg.Exports.First(e => e.Name == "Default__Kill_Select_Widget_C").Set("NonWeaponGrabKills", GrabKillList.Where(k => k.Weapon == "").Select(k => GrabKillClass(k.Kill)))
            .Set("WeaponGrabKills", GrabKillList.Where(k => k.Weapon != "").Select(k => GrabKillClass(k.Kill)));
    }

    static void Killers()
    {
        var physics = Physics(JasonBase + "/Jason_PhysicsAsset", HumanBones, 1.2f);
        var (baseCls, baseCdo) = Bp(JasonBase + "/Jason_Base");
        var pkg = baseCls.Pkg;
        var animBp = Bp(JasonBase + "/Jason_Base_AnimBP", "AnimBlueprintGeneratedClass");
        animBp.Cdo.Set("bCanRun", true);
        var blip = Bp("/Game/Blueprints/Killer/SoundBlip");
        blip.Cdo.Set("InitialLifeSpan", 2.5f);
        string curves = JasonBase + "/Curves/";
        var templates = new[]
        {
            pkg.Add("SkeletalMeshComponent", "CharacterMesh0", baseCdo).Set("RelativeLocation", V(0, 0, -97)).Set("RelativeRotation", Rot(0, -90, 0)).Set("AnimClass", animBp.Class),
            pkg.Add("CapsuleComponent", "CollisionCylinder", baseCdo).Set("CapsuleHalfHeight", 96f).Set("CapsuleRadius", 42f),
            pkg.Add("SkeletalMeshComponent", "JasonSkeletalMask", baseCdo).Set("AttachSocketName", "MaskSocket").Set("RelativeLocation", V(0, 2, 0)),
            pkg.Add("CharacterMovementComponent", "CharMoveComp", baseCdo).Set("MaxWalkSpeed", 110f).Set("MaxRunSpeed", 290f).Set("MaxCombatSpeed", 100f)
                .Set("MaxAcceleration", 1800f).Set("RotationRate", Rot(0, 300, 0)),
        };
        baseCdo.Set("AttackDelay", 0.9f).Set("MaxGrabDistance", 180f).Set("MinGrabAngle", 40f).Set("CombatDismemberChance", 25)
            .Set("MaxHealth", 120f).Set("MaskPopOffThreshold", 40f).Set("UnderwaterSpeed", 420f).Set("SenseDuration", 12f).Set("RageUnlockTime", 840f)
            .Set("ShiftSpeed", 2400f).Set("ShiftTime", 4f).Set("StalkActiveTime", 25f).Set("TeleportScreenTime", 1.2f)
            .Set("NumKnives", 3).Set("InitialTrapCount", 4).Set("TrapPlacementDistance", 80f).Set("ThrowingKnifeCooldown", 3f).Set("ThrowStrength", 1100f)
            .Set("ThrowingKnifeClass", Bp("/Game/Blueprints/Items/ThrowingKnife").Class).Set("NearCounselorMusicDistance", 3800f)
            .Set("NearCounselorMusic", Cue("/Game/Music/JasonsMusic", "Music", 1)).Set("SoundBlipClass", blip.Class).Set("GrabModifier", 1.1f)
            .Set("SenseFearRadiusCurve", Curve(curves + "SenseFearRadiusCurve", 0, 500, 1, 2500))
            .Set("RageSenseDistanceCurve", Curve(curves + "RageSenseDistanceCurve", 0, 1000, 0.5f, 3000, 1, 6000))
            .Set("TeleportJitterCurve", Curve(curves + "TeleportJitterCurve", 0, 0, 1, 1));
        for (int i = 0; i < 4; i++)
            baseCdo.Set(i == 0 ? "AbilityUnlockTime" : $"AbilityUnlockTime[{i}]", 60f * (i + 1)).Set(i == 0 ? "AbilityRechargeTime" : $"AbilityRechargeTime[{i}]", 20f + 5 * i);
        var scs = pkg.Add("SimpleConstructionScript", "SimpleConstructionScript", baseCls);
        scs.Set("RootNodes", new[] { SCSNode(scs, "DefaultSceneRoot", pkg.Add("SceneComponent", "DefaultSceneRoot_GEN_VARIABLE", baseCls), SCSNode(scs, "KillerCamera", Camera(pkg, baseCls, "KillerCamera", 300))) });
        baseCls.Set("SimpleConstructionScript", scs);
        foreach (var (shake, duration) in new[] { ("ED_Shake", 0.4f), ("CineCamShakeMedium", 0.6f), ("CineCamShakeHard", 0.8f), ("ImpactShake", 0.25f), ("ED_Shake2", 0.5f) })
            CameraShake(shake, duration);

        string[] weapons = ["PickAxe", "Axe", "PigSplitter", "Shears", "Spear", "Machete", "FireAxe"];
        for (int k = 0; k < Mvp.Jasons.Length; k++)
        {
            string path = Mvp.Jasons[k], folder = path[..path.LastIndexOf('/')], name = path.Split('/')[^1], jn = folder.Split('/')[^1];
            var (cls, cdo) = Bp(path, super: baseCls);
            Exp Comp(string type, string comp, int t) => cdo.Pkg.Add(type, comp, cdo).Template(templates[t]);
            var maskMat = MatInst($"{folder}/Materials/MI_{jn}_Mask");
            var mesh = Comp("SkeletalMeshComponent", "CharacterMesh0", 0).Set("SkeletalMesh",
                SkMesh($"{folder}/Mesh/Skeletal/{name}", jasonSkeleton, [MatInst($"{folder}/Materials/MI_{jn}_Body")], physics, 22 + k % 3));
            if (name == "Jason_Zombie")
            {
                var slow = Bp(folder + "/Jason_Zombie_AnimBP", "AnimBlueprintGeneratedClass", animBp.Class);
                slow.Cdo.Set("bCanRun", false);
                mesh.Set("AnimClass", slow.Class);
            }
            var capsule = Comp("CapsuleComponent", "CollisionCylinder", 1);
            if (k % 3 == 1) capsule.Set("CapsuleRadius", 44f + k);
            var move = Comp("CharacterMovementComponent", "CharMoveComp", 3);
            if (k % 2 == 0) move.Set("MaxWalkSpeed", 105f + 2 * k).Set("MaxSprintSpeed", 460f);
            string w = weapons[k];
            cdo.Set("Mesh", mesh).Set("CapsuleComponent", capsule).Set("CharacterMovement", move)
               .Set("JasonSkeletalMask", Comp("SkeletalMeshComponent", "JasonSkeletalMask", 2)
                   .Set("SkeletalMesh", SkMesh($"{folder}/Mesh/Skeletal/{jn}_Mask", jasonSkeleton, [maskMat], null, 6))
                   .Set("OverrideMaterials", new[] { MatInst($"{folder}/Materials/MI_{jn}_Mask_Bloody") }))
               .Set("WeaponClass", Soft($"{WeaponDir}{w}.{w}_C"))
               .Set("AllowedWeaponClasses", new[] { w, "Machete", k == 0 ? "Battleaxe" : "None" }.Distinct().Select(a => a == "None" ? S(("AssetPathName", "None"), ("SubPathString", "")) : Soft($"{WeaponDir}{a}.{a}_C")))
               .Set("CharacterName", Text("Killer " + jn)).Set("CharacterTropeName", Text(name.Split('_')[1]))
               .Set("KillerStrengths", new[] { "EKillerAbility::Shift", k % 2 == 0 ? "EKillerAbility::Stalk" : "EKillerAbility::Sense" })
               .Set("KillerWeaknesses", new[] { k % 2 == 0 ? "EKillerAbility::Morph" : "EKillerAbility::Run" })
               .Set("KillerMaskPickupClass", Bp($"/Game/Blueprints/Pickups/Masks/{jn}_MaskPickup").Class)
               .Set("MaxHealth", 100f + 10 * k).Set("ShiftSpeed", 2200f + 100 * k).Set("AbilityRechargeTime[2]", 30f + k);
            var grabs = GrabKillList.Where(g => g.Weapon == w).Select(g => g.Kill).Prepend("Choke_GrabKill").Take(4).ToList();
            for (int g = 0; g < grabs.Count; g++) cdo.Set(g == 0 ? "GrabKillClasses" : $"GrabKillClasses[{g}]", GrabKillClass(grabs[g]));
            if (k == 3) cdo.Set("NumKnives", 5).Set("ThrowingKnifeCooldown", 2.5f);
            if (name != "Jason_Zombie")
                cls.Pkg.Add("SkeletalMeshComponent", "Jason_Hair_GEN_VARIABLE", cls).Set("AttachSocketName", "head").Set("RelativeLocation", V(0, 0, 8))
                    .Set("SkeletalMesh", SkMesh($"{folder}/Mesh/Skeletal/{jn.ToLower()}_Hair", jasonSkeleton, [MatInst($"{folder}/Materials/MI_{jn}_Hair")], null, 5));
        }
    }
}
