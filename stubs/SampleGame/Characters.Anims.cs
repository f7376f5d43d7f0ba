// Part of the stand-in for the game install (stubs/SampleGame): the counselor and killer animations
// (Mvp.CounselorAnims, Mvp.KillerAnims, their male counterparts, the face poses) and the notifies the
// exporters read from them: windows, curves, sounds, voice, music, prop spawns, blendables and gore.
using Newtonsoft.Json.Linq;

static partial class Game
{
    static Exp killCamShake;

    /// <summary>Adds a notify event (a notify object, a notify state, or a plain named one) to an animation.</summary>
    static Exp Notify(Exp anim, float time, string type = null, float duration = 0, string name = "None", bool state = false)
    {
        var list = anim.Props["Notifies"] as JArray ?? (JArray)(anim.Props["Notifies"] = new JArray());
        var obj = type == null ? null : anim.Pkg.Add(type, $"{type}_{list.Count}", anim);
        list.Add(S(("NotifyName", name), ("LinkValue", time), ("Duration", duration),
            ("Notify", state ? null : obj), ("NotifyStateClass", state ? obj : null)));
        return obj;
    }

    static Exp PlaySound(Exp anim, float time, string cue) =>
        Notify(anim, time, "AnimNotify_PlaySound").Set("Sound", Cue(cue, "SFX", Seed(cue) % 3));

    static void CharacterAnims()
    {
        foreach (var path in Mvp.CounselorAnims.Concat(Mvp.KillerAnims)) Anim(path);

        // Male takes beside some female ones, found by the exporter's prefix and folder rules.
        foreach (var female in new[] { "F_normal_stand_idle_01", "Locomotion/F_normal_stand_walk_forward", "Locomotion/F_normal_stand_sprint_forward",
                     "Locomotion/Crouch/f_normal_crouch_idle_01", "Death-Hit-Stun/Deaths/f_normal_stand_death_01", "Combat/Swings/AM_F_combat_stand_1h_attack_light" })
        {
            int slash = female.LastIndexOf('/') + 1;
            string file = female[slash..], male = file.StartsWith("AM_F_") ? "AM_M_" + file[5..] : (file[0] == 'F' ? "M_" : "m_") + file[2..];
            Anim($"{CounselorBase}/Male/Animation/{female[..slash]}{male}");
        }

        // Windows, curves, sounds, voice, music and gore on the paired kills.
        string[] kills = Mvp.PairedKills;
        for (int i = 0; i < kills.Length; i++)
        {
            var m = Anim(kills[i]);
            bool killer = kills[i].Contains("/Killers/");
            Notify(m, 0.8f, "SCAnimNotifyState_SloMo", 0.5f, state: true).Set("SloMoSpeed", 0.25f + 0.05f * (i % 5));
            Notify(m, 1.0f, name: "KillHit");
            PlaySound(m, 1.0f, killer ? "/Game/Sounds/Kills/Jason_Swing_Cue" : "/Game/Sounds/Kills/Kill_Impact_Cue");
            PlaySound(m, 2.4f, "/Game/Sounds/Kills/Kill_Gore_Cue");
            if (killer)
            {
                Notify(m, 1.0f, "ILLCameraShakeAnimNotify").Set("CameraShake", killCamShake).Set("Scale", 1.5f).Set("ShakeRange", 0f);
                Notify(m, 0f, "SCAnimNotify_PlayCinematicMusic").Set("MusicTrackToPlay", Cue("/Game/Music/Kill_Stinger", "Music"));
                continue;
            }
            Notify(m, 0.3f, "SCAnimNotify_PlayCounselorVO").Set("VoiceOverEvent", "DeathScream");
            if (kills[i].EndsWith("hand_choke"))
                Notify(m, 1.5f, "SCAnimNotify_PlayCounselorVOBySoundCue").Set("VoiceOverSoundCue", Cue("/Game/Sounds/VO/Shared/VO_Choke_Gasp"));
            m.Set("RawCurveData", S(("FloatCurves", new[]
            {
                S(("Name", S(("DisplayName", "Fear"))), ("FloatCurve", Keys(0, 0, 1, 1, 2, 0.5f))),
                S(("Name", S(("DisplayName", "Eyes_Closed"))), ("FloatCurve", Keys(0, 0, 2.5f, 1))),
            })));
            Notify(m, 1.0f, "SCApplyBloodMaskAnimNotify").Set("Limb", "Head").Set("BloodMask", Tex("/Game/Characters/Counselors/Gore/Textures/T_Blood_Head"))
                .Set("TextureParameter", "HeadBloodMask").Set("MaterialElementIndices", new[] { 0, 2 });
            if (i < 11)
                Notify(m, 2.5f, "SCDetachLimbAnimNotify").Set("LimbToDetach", "LeftArm").Set("Impulse", V(0, 150, 300 + 10 * i))
                    .Set("BloodMaskOverride", Soft(Tex("/Game/Characters/Counselors/Gore/Textures/T_Blood_LeftArm").ObjectPath)).Set("bShowLimbAfterDetach", i % 2 == 0);
            else
                Notify(m, 2.2f, "SCLimbMeshSwapAnimNotify").Set("LimbToSwap", "Head").Set("LimbSwapName", "Crushed").Set("MeshToSwap", Soft(headSwap.ObjectPath));
        }

        // Sounds and gore on sequences played on their own.
        foreach (var run in new[] { "/Locomotion/F_normal_stand_run_forward", "/Locomotion/F_normal_stand_walk_forward" })
        {
            var seq = Anim(CounselorBase + "/Female/Animation" + run);
            PlaySound(seq, 0.25f, "/Game/Sounds/Foley/Footstep_Dirt_Cue");
            PlaySound(seq, 0.75f, "/Game/Sounds/Foley/Footstep_Dirt_Cue");
            seq.Set("AuthoredSyncMarkers", new[] { S(("MarkerName", "R"), ("Time", 0.75f)), S(("MarkerName", "L"), ("Time", 0.25f)) });
        }
        PlaySound(Anim(JasonAnim + "/Locomotion/normal_stand_walk_forward"), 0.5f, "/Game/Sounds/Foley/Jason_Footstep_Cue");
        var death = Anim(CounselorBase + "/Female/Animation/Death-Hit-Stun/Deaths/f_normal_stand_death_01");
        Notify(death, 0.6f, "SCApplyBloodMaskAnimNotify").Set("Limb", "Torso").Set("BloodMask", Tex("/Game/Characters/Counselors/Gore/Textures/T_Blood_Torso"))
            .Set("TextureParameter", "TorsoBloodMask").Set("MaterialElementIndices", new[] { 1 });

        // The shared montages: sounds in the looped second segment of the wall smash, swings, dodges.
        var smash = Anim(Mvp.Montages[5]);
        PlaySound(smash, 1.2f, "/Game/Sounds/Kills/Jason_Swing_Cue");
        PlaySound(smash, 1.7f, "/Game/Sounds/GamePlay/Wall_Break_Cue");
        for (int i = 0; i < 3; i++) PlaySound(Anim(Mvp.Montages[i]), 0.1f, "/Game/Sounds/Foley/Dodge_Whoosh_Cue");
        for (int i = 7; i < Mvp.Montages.Length; i++)
            PlaySound(Anim(Mvp.Montages[i]), 0.2f + 0.05f * (i % 4), Mvp.Montages[i].Contains("Recoil") ? "/Game/Sounds/Combat/Weapon_Recoil_Cue" : "/Game/Sounds/Combat/Weapon_Swing_Cue");

        // Prop spawns: the bear trap in hand while placing it.
        foreach (var place in new[] { CounselorBase + "/Shared/Interaction/Trap/AM_normal_stand_trap_place", JasonAnim + "/Interaction/AM_normal_stand_trap_set" })
        {
            var m = Anim(place);
            Notify(m, 0.1f, "SCPropSpawnerNotifyState", 0.7f, state: true).Set("SkeletalPropMesh", PropMesh(Mvp.TrapMesh))
                .Set("SocketName", place.Contains("/Killers/") ? "RightHandWeapon" : "RightHandItem").Set("bHideEquippedItem", place.Contains("/Killers/"));
        }

        // Blendables: the stun and flare post-process, with its parameter defaults and overrides.
        var pp = P("/Game/Effects/Materials/PostProcess/PP_Stun");
        var ppMat = pp.Main("Material");
        pp.Add("MaterialExpressionScalarParameter", "MaterialExpressionScalarParameter_0", ppMat).Set("ParameterName", "Intensity").Set("DefaultValue", 0.8f);
        pp.Add("MaterialExpressionScalarParameter", "MaterialExpressionScalarParameter_1", ppMat).Set("ParameterName", "Distortion").Set("DefaultValue", 0.15f);
        pp.Add("MaterialExpressionTextureSampleParameter2D", "MaterialExpressionTextureSampleParameter2D_0", ppMat).Set("ParameterName", "StunTexture")
            .Set("Texture", Tex("/Game/Effects/Textures/PostProcess/Stun4"));
        pp.Add("MaterialExpressionTextureSampleParameter2D", "MaterialExpressionTextureSampleParameter2D_1", ppMat).Set("ParameterName", "Vignette")
            .Set("Texture", Tex("/Game/Effects/Textures/PostProcess/T_Vignette_Simple_01"));
        foreach (var (path, start) in new[] { ($"{JasonAnim}/Deaths_HitReacts_Stuns/Stun/AM_combat_stand_stunned_firecracker", 0.2f),
                     ($"{JasonAnim}/Deaths_HitReacts_Stuns/Stun/AM_combat_police_stun", 0.9f), (CounselorBase + "/Shared/Interaction/Items/AM_normal_stand_use_flare", 0.4f) })
            Notify(Anim(path), start, "SCPostProcessBlendableNotify", 1.6f, state: true).Set("MaterialInstance", ppMat)
                .Set("OverrideTextures", new[] { S(("ParameterName", "StunTexture"), ("Texture", Tex("/Game/Effects/Textures/PostProcess/Stun2"))) })
                .Set("IntensityHooks", new[] { S(("ParameterName", "Intensity"), ("UseBlendIn", true), ("UseBlendOut", false)), S(("ParameterName", "Distortion"), ("UseBlendIn", false), ("UseBlendOut", true)) })
                .Set("BlendInTime", 0.1f).Set("BlendOutTime", start).Set("MinIntensity", 0.2f).Set("MaxIntensity", 0.9f).Set("PlayForAllClients", path.Contains("police"));
    }

    static Exp headSwap, faceAnimClass;

    /// <summary>The face's anim blueprint: sequence players for the base pose and four additive poses, eye and blink settings, and an emotion curve.</summary>
    static void FaceAnims()
    {
        string dir = CounselorBase + "/Face/Animation/";
        var basePose = Seq(dir + "Face_BasePose", faceSkeleton, 2);
        var (cls, cdo) = Bp(CounselorBase + "/Face/Face_AnimBP", "AnimBlueprintGeneratedClass");
        faceAnimClass = cls;
        foreach (var (pose, hash) in new[] { ("BasePose", "DAB881C7491C1A63B21EA08DC6E2AAA0"), ("JawOpen", "193861A44C8C06B7C5E2618DD8DDE978"),
                     ("BrowAnger", "25F5C88D470B8DF810F502ADCFEDFF55"), ("BrowFear", "85EFBECC4D27F33B1310F88833FC2BE0"), ("BrowShock", "8C985B424A836C5749CC248E221B5B6B") })
        {
            var seq = pose == "BasePose" ? basePose : Seq(dir + "Face_" + pose, faceSkeleton, 2, false)
                .Set("AdditiveAnimType", "EAdditiveAnimationType::AAT_LocalSpaceBase")
                .Set("RefPoseType", pose == "JawOpen" ? "EAdditiveBasePoseType::ABPT_RefPose" : "EAdditiveBasePoseType::ABPT_AnimFrame");
            if (pose is "BrowAnger" or "BrowFear" or "BrowShock") seq.Set("RefPoseSeq", basePose);
            cdo.Set("AnimGraphNode_SequencePlayer_" + hash, S(("Sequence", seq), ("PlayRate", 1f)));
        }
        var emotion = P(CounselorBase + "/Face/Curves/EmotionCurve").Main("CurveVector")
            .Set("FloatCurves", Keys(0, 0, 0.5f, 1)).Set("FloatCurves[1]", Keys(0, 0.2f, 1, 0.6f)).Set("FloatCurves[2]", Keys(0, 1, 1, 0));
        cdo.Set("FearFaceMin", 0.6f).Set("ShockFaceMin", 0.3f).Set("LookDistance", 1800f).Set("MaxEyeLookYawOffset", 28f).Set("EyeMovementSpeed", 1.5f)
            .Set("MaxBlinkUpdateFrequency", 8f).Set("EyelidMorphTarget", "Blink_L").Set("FearMorphTargetName", "Fear").Set("LeftEyeBoneName", "L_Eye")
            .Set("EmotionCurve", emotion);
    }
}
