// Part of the stand-in for the game install (stubs/SampleGame): what the tuning sheet reads at fixed paths:
// the killer's, counselors' and their anim graph's default objects, fear and score events, curves,
// montages, the minigame widget, the car and first aid defaults, DefaultGame.ini, and the game's
// executable (a small PE image where some constants sit at their addresses and the rest fall back).
using Newtonsoft.Json.Linq;

static partial class Game
{
    static void Tuning(string root)
    {
        // a blueprint's default object, the package's own when another part made it first
        Exp Cdo(string path, string type = "BlueprintGeneratedClass")
        {
            var p = P(path);
            return p.Blueprint(type).Cdo;
        }
        // a fixed-size array property: Name, Name[1], Name[2]...
        void Fixed(Exp e, string name, params float[] values)
        {
            for (int i = 0; i < values.Length; i++) e.Set(i == 0 ? name : $"{name}[{i}]", values[i]);
        }
        // a StatsModifier: BaseValue when given, and the set slots of StatModifiers
        JObject Stat(float? @base, params (int Slot, float Value)[] mods)
        {
            var o = @base is { } b ? S(("BaseValue", b)) : new JObject();
            foreach (var (slot, value) in mods) o[slot == 0 ? "StatModifiers" : $"StatModifiers[{slot}]"] = value;
            return o;
        }
        Exp Curve(string path, params float[] tv) => P(path).Main("CurveFloat").Set("FloatCurve", S(("Keys", Enumerable.Range(0, tv.Length / 2).Select(i => S(
            ("InterpMode", new[] { "RCIM_Linear", "RCIM_Cubic", "RCIM_Constant" }[i % 3]),
            ("Time", tv[2 * i]), ("Value", tv[2 * i + 1]), ("ArriveTangent", 0.5f * i), ("LeaveTangent", -0.5f * i))))));
        Exp Montage(string path, float length, float rate = 1)
        {
            var m = P(path).Main("AnimMontage");
            return m.Props.ContainsKey("SequenceLength") ? m : m.Set("SequenceLength", length).Set("RateScale", rate);
        }

        // the killer: four ability slots each
        var jason = Cdo("/Game/Characters/Killers/Jason/Base/Jason_Base");
        Fixed(jason, "AbilityUnlockTime", 0, 60, 120, 180);
        Fixed(jason, "AbilityRechargeTime", 30, 45, 20, 60);
        jason.Set("RagedRechargeTimeModifier", 0.5f);

        // fear events (two share a distance curve, one has none); the curves sit in a subfolder
        const string fearDir = "/Game/Blueprints/FearEvents/";
        var near = Curve(fearDir + "Curves/FC_Distance_Near", 0, 1, 500, 0.5f, 1500, 0);
        foreach (var (name, i) in new[] { "FE_DeadBody", "FE_JasonSeen", "FE_Darkness" }.Select((n, i) => (n, i)))
        {
            var ev = Cdo(fearDir + name).Set("IncreaseFearValue", 5f * (i + 1)).Set("DecreaseFearValue", 2f + i)
                .Set("IncreaseDelay", 0.5f * i).Set("MaxFearCap", 100f - 10 * i).Set("bDecreaseWhenActive", i == 1);
            if (i < 2) ev.Set("FearDistanceCurve", near).Set("AutoDeactivateTimer", 10f * (i + 1));
            else ev.Set("DecreaseDelay", 3f);
        }

        // the counselors' base class: its defaults, movement component and fear component
        const string shared = "/Game/Characters/Counselors/Base/Shared/";
        var curves = new[] { "StaminaFear", "StumbleFearFrequency", "StumbleStaminaFrequency", "StumbleFearChance" }
            .Select((n, i) => Curve($"/Game/Characters/Counselors/Base/Curves/C_{n}", 0, 0.1f * i, 50, 0.5f + 0.1f * i, 100, 1)).ToArray();
        var d = Cdo("/Game/Characters/Counselors/Base/Base_Counselor");
        d.Set("StumblingSpeedMod", 0.8f).Set("SpeedStatMod", Stat(1, (1, 0.1f))).Set("StaminaMinThreshold", 10f).Set("StaminaDepleteRate", 4f)
            .Set("StaminaRefillRate", Stat(3, (3, 0.5f), (5, 0.25f))).Set("StaminaWalkingModifier", 0.5f).Set("StaminaRunningModifier", 1.2f)
            .Set("StaminaSwimmingModifier", 1.8f).Set("StaminaStatMod", Stat(null, (3, 0.05f)))
            .Set("StaminaFearRefillModifier", curves[0]).Set("StumbleFearFrequecy", curves[1]).Set("StumbleStaminaFrequency", curves[2]).Set("StumbleFearChance", curves[3])
            .Set("WoundedThreshold", 40f).Set("JasonNearMinRange", 800f).Set("JasonNearMaxRange", 2400f)
            .Set("BlockingDamageMod", Stat(null, (0, -0.1f))).Set("StrengthAttackMod", Stat(1, (0, 0.2f))).Set("StunChanceMod", Stat(0.1f, (6, 0.05f)))
            .Set("HitKillerStaminaBoost", Stat(25)).Set("HeavyAttackModifier", 2.5f).Set("RageGrabStunMod", 0.4f)
            .Set("StumbleStatMod", Stat(null, (4, -0.2f))).Set("StumbleCooldown", 12f).Set("MinigameSpeedMod", Stat(null, (2, 0.3f))).Set("DodgeStaminaCost", Stat(15, (3, -1)))
            .Set("SprintStumbleAnim", Montage(shared + "Stumble/AM_normal_stand_sprint_stumble_01", 2.4f, 1.2f))
            .Set("RunStumbleAnim", Montage(shared + "Stumble/AM_normal_stand_run_stumble_01", 1.8f))
            .Set("OutOfStaminaStumbleAnim", Montage(shared + "Stumble/AM_normal_stand_stamina_stumble_01", 3f, 0.75f));
        (d.Pkg.Exports.FirstOrDefault(e => e.Name == "CharMoveComp") ?? d.Pkg.Add("CharacterMovementComponent", "CharMoveComp", d))
            .Set("MaxSwimSpeed", 150f).Set("MaxAcceleration", 1024f);
        (d.Pkg.Exports.FirstOrDefault(e => e.Name == "FearComponent") ?? d.Pkg.Add("SCFearComponent", "FearComponent", d)).Set("FearModifier", Stat(null, (5, -0.2f), (6, 0.1f)));
        var anim = Cdo("/Game/Characters/Counselors/Base/Base_Counselor_AnimBP", "AnimBlueprintGeneratedClass");
        foreach (var (side, i) in new[] { "Left", "Right", "Back" }.Select((s, i) => (s, i)))
            anim.Set($"Dodge{side}Montage", Montage($"{shared}Combat/Dodge/AM_combat_stand_dodge_{side.ToLower()}_01", 0.9f + 0.1f * i, 1.25f));

        // every counselor's seven stats
        foreach (var (name, i) in Mvp.Counselors.Select((n, i) => (n, i)))
            Fixed(Cdo($"/Game/Characters/Counselors/{name}/{name}_Counselor"), "Stats", [.. Enumerable.Range(0, 7).Select(s => (float)((i * 3 + s * 2) % 10 + 1))]);

        // the repair minigame (the widget sets some pip values, the exe gives the others), the car, first aid
        Cdo("/Game/UI/Interact/SCInteractMinigame_Widget", "WidgetBlueprintGeneratedClass").Set("MinPipCount", 6).Set("MinPipWidth", 12f)
            .Set("MaxPipCountMod", Stat(null, (2, 1))).Set("MinPipWidthMod", Stat(2, (2, -0.5f)));
        Cdo("/Game/Blueprints/Vehicles/DriveableVehicles/Cars/Chevette/Chevette_2Seat_Bp").Set("MinRestartTime", 3f).Set("RestartTimeMod", Stat(1.2f, (2, -0.1f)));
        Cdo("/Game/Blueprints/Items/Small/BP_FirstAid").Set("HealthRestoredPerUse", 50f)
            .Set("UseMontages", new[] { Montage(shared + "Interaction/Items/AM_normal_stand_use_firstaid", 4.5f, 1.5f) });

        // score events, in a folder of their own, with badges
        var badges = new[] { "Badge_Escaped", "Badge_Killer" }.Select(b => P("/Game/Blueprints/Badges/" + b).Blueprint().Class).ToArray();
        foreach (var (name, xp, category, i) in new[] { ("SE_Escaped", 500, "Counselor", 0), ("SE_Kill", 250, "Killer", 1), ("SE_RepairedCar", 100, "Counselor", 2) })
        {
            var ev = Cdo("/Game/Blueprints/ScoreEvents/" + name).Set("Experience", xp).Set("EventCategory", $"EScoreEventCategory::{category}")
                .Set("EventDescription", Text(name[3..] + " event"));
            if (i == 0) ev.Set("bOnlyScoreOnce", true).Set("CounselorBadge", badges[0]);
            if (i == 1) ev.Set("bAllCounselors", true).Set("JasonBadge", badges[1]);
        }

        WriteFile(root, "SummerCamp/Config/DefaultGame.ini", System.Text.Encoding.UTF8.GetBytes(
            "[/Script/EngineSettings.GeneralProjectSettings]\nProjectName=SummerCamp\n\n"
            + "[/Script/SummerCamp.SCGameMode_Hunt]\nRoundTime=1200\n\n[/Script/SummerCamp.SCGameMode_OfflineBots]\nRoundTime=600\n\n"
            + "[/Script/SummerCamp.SCGameState]\nPoliceResponseTime=180\n"));

        // the executable: PE32+ headers and three sections. Their raw data covers only the start of
        // the first two, so the constants past it (and max_health, whose bytes there don't match)
        // fall back; the ones below are found after their instruction bytes.
        const ulong imageBase = 0x140000000;
        var sections = new (string Name, uint Va, uint VSize, uint Raw)[] { (".text", 0x2DC000, 0xC4000, 0x600), (".text2", 0x3A0000, 0x7A000, 0x2C00), (".text3", 0x41A000, 0x1000, 0xA00) };
        var exe = new byte[0x400 + sections.Sum(s => (int)s.Raw)];
        void Put(int at, params object[] values)
        {
            foreach (var v in values)
            {
                byte[] b = v switch { ushort u => BitConverter.GetBytes(u), uint u => BitConverter.GetBytes(u), ulong u => BitConverter.GetBytes(u),
                    float f => BitConverter.GetBytes(f), int n => BitConverter.GetBytes(n), bool f => [(byte)(f ? 1 : 0)], string s => System.Text.Encoding.ASCII.GetBytes(s), _ => (byte[])v };
                b.CopyTo(exe, at);
                at += b.Length;
            }
        }
        const int pe = 0x80, opt = pe + 24;
        Put(0, "MZ");
        Put(0x3C, pe);
        Put(pe, "PE\0\0", (ushort)0x8664, (ushort)sections.Length, 0u, 0u, 0u, (ushort)0xF0, (ushort)0x22);
        Put(opt, (ushort)0x20B);
        Put(opt + 24, imageBase, 0x1000u, 0x200u);
        Put(opt + 56, 0x41B000u, 0x400u, 0u, (ushort)3);
        Put(opt + 108, 16u);
        uint raw = 0x400;
        foreach (var (s, i) in sections.Select((s, i) => (s, i)))
        {
            Put(opt + 0xF0 + 40 * i, s.Name.PadRight(8, '\0'), s.VSize, s.Va, s.Raw, raw);
            Put(opt + 0xF0 + 40 * i + 36, 0x60000020u);
            raw += s.Raw;
        }
        foreach (var (va, code, value) in new (ulong, string, object)[]
                 {
                     (0x1402DC507, "c786000e0000", 0.25f),      // min_interact_hold_time
                     (0x1403A2A45, "c78320070000", 500f),       // max_sprint_speed
                     (0x1403A2A7C, "c78324070000", 300f),       // max_run_speed
                     (0x1403A2A9A, "c783d4010000", 110f),       // max_walk_speed
                     (0x1403A095A, "c787dc120000", 120f),       // stamina_max
                     (0x1403A098E, "48c78724130000", 1.25f),    // stamina_hiding_modifier
                     (0x1403A0A83, "c78788140000", 1.75f),      // dodging_speed_mod
                     (0x1403A0D23, "c687d0190000", false),      // force_stumble_on_stamina_depletion
                     (0x14041A8A4, "c78338040000", 12),         // max_pip_count
                     (0x14041A8AE, "c7833c040000", 4),          // min_pip_count
                     (0x14041A8B8, "c78340040000", 32f),        // max_pip_width
                 })
        {
            uint rva = (uint)(va - imageBase), file = 0x400;
            foreach (var s in sections.TakeWhile(s => rva >= s.Va + s.VSize)) file += s.Raw;
            var section = sections.First(s => rva < s.Va + s.VSize);
            Put((int)(file + rva - section.Va), Convert.FromHexString(code), value);
        }
        WriteFile(root, "SummerCamp/Binaries/Win64/SummerCamp.exe", exe);
    }
}
