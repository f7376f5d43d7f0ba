/*
 * Builds one indented JSON tuning file from a game install. Numeric constants are read from fixed
 * virtual addresses in the executable, and blueprint defaults come from cooked packages loaded
 * through a CUE4Parse file provider. Write drives everything: it reads the executable constants
 * first, then hands that dictionary to each section builder. Each builder prefers a property from
 * a package's default object and uses the matching constant when the property is absent. A caching
 * Reader parses each package once, and the fear events and the counselor section share one curves
 * object, so each curve asset is stored only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CUE4Parse.FileProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// the game's own tuning sheets as one json file for the native rebuild. blueprint defaults are
// read out of the cooked .uasset files with CUE4Parse. the handful of constants that live in
// SummerCamp.exe instead are read from the installed game. where the code there isn't what this
// expects, they fall back to the January 2025 build's values (the code is encrypted on disk for
// that build, so its exe constants have to be copied by hand).
internal static class Tuning
{
    // the exe's own copies of blueprint defaults
    private static readonly (string Key, ulong Va, string Expect)[] ExeFloats =
    {
        ("rage_unlock_time", 0x1403E0CC0, "c78750130000"),
        ("stalk_active_time", 0x1403E0CB6, "c78700170000"),
        ("update_fear_delay", 0x14032CA2C, "c78740010000"),
        ("max_sprint_speed", 0x1403A2A45, "c78320070000"),
        ("max_run_speed", 0x1403A2A7C, "c78324070000"),
        ("max_slow_run_speed", 0x1403A2A86, "c78328070000"),
        ("max_combat_speed", 0x1403A2A90, "c7832c070000"),
        ("max_walk_speed", 0x1403A2A9A, "c783d4010000"),
        ("max_walk_speed_crouched", 0x1403A2AA4, "c783d8010000"),
        ("stamina_max", 0x1403A095A, "c787dc120000"),
        ("stamina_idle_modifier", 0x1403A0984, "c78720130000"),
        ("stamina_hiding_modifier", 0x1403A098E, "48c78724130000"),
        ("stamina_sprinting_modifier", 0x1403A09A3, "c78730130000"),
        ("dodging_speed_mod", 0x1403A0A83, "c78788140000"),
        ("stumbling_speed_mod", 0x1403A0A8D, "c7878c140000"),
        ("water_speed_mod", 0x1403A0A97, "c78790140000"),
        ("grabbed_refill_base", 0x1403A13B0, "c78770130000"),
        ("grabbed_refill_strength", 0x1403A13BA, "c78774130000"),
        ("grabbed_refill_composure", 0x1403A13C4, "c78788130000"),
        ("stumble_wounded_chance", 0x1403A0D08, "c787c8190000"),
        ("stumble_cooldown", 0x1403A0D19, "c787cc190000"),
        ("stumble_stat_mod_base", 0x1403A145A, "c78798190000"),
        ("blocking_damage_mod_base", 0x1403A1446, "c78728180000"),
        ("weapon_durability_mod_base", 0x1403A143C, "c787f8170000"),
        ("dodge_stamina_cost_base", 0x1403A13EC, "c787d8160000"),
        ("hit_killer_stamina_boost_base", 0x1403A1414, "c78738170000"),
        ("break_free_stamina_boost_base", 0x1403A1428, "c78768170000"),
        ("heavy_attack_modifier", 0x1403A0C5C, "c78788180000"),
        ("wounded_stun_mod", 0x1403A0C66, "c7878c180000"),
        ("rage_grab_stun_mod", 0x1403A0C70, "c78790180000"),
        ("min_interact_hold_time", 0x1402DC507, "c786000e0000"),
        ("repair_hold_time", 0x14032E84B, "c787b8020000"),
        ("allowable_fails_before_killer_notify", 0x14032E357, "c78300040000"),
        ("min_restart_time", 0x140417688, "c78788040000"),
        ("max_restart_time", 0x140417692, "c7878c040000"),
        ("restart_time_mod_base", 0x140417F43, "c78790040000"),
        ("max_pip_width", 0x14041A8B8, "c78340040000"),
        ("min_pip_width", 0x14041A8C2, "c78344040000"),
        ("max_health", 0x1402DC545, "c786540e0000"),
        ("first_aid_health_restored", 0x14036944D, "c787b0050000"),
    };
    /// <summary>
    /// Same layout as the float table: key, virtual address and expected byte prefix. The four
    /// bytes after the prefix are read as a signed 32-bit integer and stored as long.
    /// </summary>
    private static readonly (string Key, ulong Va, string Expect)[] ExeInts =
    {
        ("max_pip_count", 0x14041A8A4, "c78338040000"),
        ("min_pip_count", 0x14041A8AE, "c7833c040000"),
        ("post_match_outro_wait_time", 0x14036BD35, "c787e4040000"),
        ("post_match_wait_time", 0x14036BD3F, "c787e8040000"),
    };
    /// <summary>
    /// Flag entries share the layout, but only the single byte right after the prefix is read, and
    /// any nonzero byte means true.
    /// </summary>
    private static readonly (string Key, ulong Va, string Expect)[] ExeFlags =
    {
        ("force_stumble_on_stamina_depletion", 0x1403A0D23, "c687d0190000"),
    };

    // the exe constants as the January 2025 build has them. a build with a different exe but
    // readable code gives its own values; where the code can't be read, these stand in.
    private static readonly Dictionary<string, object> KnownConstants = new()
    {
        ["rage_unlock_time"] = 900.0,
        ["stalk_active_time"] = 20.0,
        ["update_fear_delay"] = 0.05000000074505806,
        ["max_sprint_speed"] = 450.0,
        ["max_run_speed"] = 280.0,
        ["max_slow_run_speed"] = 200.0,
        ["max_combat_speed"] = 104.0,
        ["max_walk_speed"] = 104.0,
        ["max_walk_speed_crouched"] = 80.0,
        ["stamina_max"] = 100.0,
        ["stamina_idle_modifier"] = 1.0,
        ["stamina_hiding_modifier"] = 1.5,
        ["stamina_sprinting_modifier"] = 2.0,
        ["dodging_speed_mod"] = 2.0,
        ["stumbling_speed_mod"] = 0.75,
        ["water_speed_mod"] = 0.699999988079071,
        ["grabbed_refill_base"] = 2.5,
        ["grabbed_refill_strength"] = 15.0,
        ["grabbed_refill_composure"] = 15.0,
        ["stumble_wounded_chance"] = 3.0,
        ["stumble_cooldown"] = 15.0,
        ["stumble_stat_mod_base"] = 1.0,
        ["blocking_damage_mod_base"] = 1.0,
        ["weapon_durability_mod_base"] = 1.0,
        ["dodge_stamina_cost_base"] = 20.0,
        ["hit_killer_stamina_boost_base"] = 50.0,
        ["break_free_stamina_boost_base"] = 50.0,
        ["heavy_attack_modifier"] = 2.0,
        ["wounded_stun_mod"] = 0.75,
        ["rage_grab_stun_mod"] = 0.5,
        ["min_interact_hold_time"] = 0.20000000298023224,
        ["repair_hold_time"] = 15.0,
        ["allowable_fails_before_killer_notify"] = 3.0,
        ["min_restart_time"] = 5.0,
        ["max_restart_time"] = 5.0,
        ["restart_time_mod_base"] = 1.0,
        ["max_pip_width"] = 30.0,
        ["min_pip_width"] = 15.0,
        ["max_health"] = 100.0,
        ["first_aid_health_restored"] = 100.0,
        ["max_pip_count"] = 10L,
        ["min_pip_count"] = 5L,
        ["post_match_outro_wait_time"] = 10L,
        ["post_match_wait_time"] = 20L,
        ["force_stumble_on_stamina_depletion"] = true,
    };

    // fear event properties and the keys they are written under
    private static readonly (string Config, string Out)[] FearFields =
    {
        ("IncreaseFearValue", "increase"), ("DecreaseFearValue", "decrease"),
        ("IncreaseDelay", "increase_delay"), ("DecreaseDelay", "decrease_delay"),
        ("MaxFearCap", "max_fear_cap"), ("bDecreaseWhenActive", "decrease_when_active"),
        ("AutoDeactivateTimer", "auto_deactivate_time"),
    };

    /// <summary>
    /// Maps each table entry's virtual address to a file offset through the PE section table,
    /// checks the bytes there against the entry's expected prefix, and reads the value that
    /// follows. An entry whose bytes differ takes its value from KnownConstants and is counted for
    /// one warning at the end. The result holds floats as double, integers as long and flags as
    /// bool, which is what the casts in the section builders rely on.
    /// </summary>
    private static Dictionary<string, object> ReadExeConstants(string exe)
    {
        // The whole file is read into memory once, and every later lookup indexes this array.
        var data = File.ReadAllBytes(exe);
        // e_lfanew: the file offset of the PE signature, read from the DOS header.
        var pe = BitConverter.ToInt32(data, 0x3C);
        // PE32+ layout: e_lfanew at 0x3C points at a 4-byte signature and a 20-byte file
        // header. The optional header therefore starts at pe + 24, with its 64-bit ImageBase at
        // offset 24 within it.
        var imageBase = BitConverter.ToUInt64(data, pe + 24 + 24);
        // NumberOfSections sits two bytes into the COFF header, which follows the four-byte
        // signature.
        var nsec = BitConverter.ToUInt16(data, pe + 6);
        // Section headers start right after the optional header, whose size is stored at pe + 20,
        // so no fixed optional-header size is assumed.
        var sec0 = pe + 24 + BitConverter.ToUInt16(data, pe + 20);
        var c = new Dictionary<string, object>();
        // Counts entries that took a known value; the local functions below capture and increment
        // it, and it is read only after all three tables are done.
        var fallback = 0;
        // Turns a virtual address into a file offset: subtract ImageBase to get the RVA, find the
        // section whose range holds it, and rebase onto that section's raw data. Say ImageBase is
        // 0x140000000 and va is 0x140005010, with a section at RVA 0x5000 whose raw data starts at
        // 0x4400. The RVA is 0x5010 and the file offset is 0x4400 + 0x10 = 0x4410.
        long FileOff(ulong va)
        {
            var rva = (long)(va - imageBase);
            for (var i = 0; i < nsec; i++)
            {
                // Each section header is 40 bytes; the fields read below are VirtualSize,
                // VirtualAddress, SizeOfRawData and PointerToRawData.
                var s = sec0 + i * 40;
                var vsize = (long)BitConverter.ToUInt32(data, s + 8);
                var vaddr = (long)BitConverter.ToUInt32(data, s + 12);
                var raw = (long)BitConverter.ToUInt32(data, s + 16);
                var rawp = (long)BitConverter.ToUInt32(data, s + 20);
                // A section's extent is the larger of its virtual and raw sizes, so an address is
                // accepted if either size covers it.
                if (vaddr <= rva && rva < vaddr + Math.Max(vsize, raw))
                    return rawp + (rva - vaddr);
            }
            // An address outside every section ends the whole run with this exception;
            // KnownConstants is not consulted for it.
            throw new InvalidDataException($"{va:x}");
        }

        // Returns the offset of the value just past the expected prefix, or null when the value
        // must come from KnownConstants. A mismatch on a key with no known value throws instead.
        long? ValueOffset(string name, ulong va, string expect)
        {
            var pos = FileOff(va);
            // The expected prefix is stored as hex text and turned into bytes here for the
            // comparison.
            var expected = Convert.FromHexString(expect);
            // The bound includes four bytes past the prefix, so the float or int read that follows
            // stays inside the file; a file too short for that counts as a mismatch.
            if (pos + expected.Length + 4 <= data.Length && data.AsSpan((int)pos, expected.Length).SequenceEqual(expected))
                return pos + expected.Length;
            if (!KnownConstants.ContainsKey(name))
                throw new InvalidDataException($"{name}: unexpected instruction at {va:x}; this game build is not supported yet");
            fallback++;
            return null; // encrypted code in this build's exe, so fall back to the January 2025 value
        }

        // A float read from the file is widened to double, so 0.05f comes out as
        // 0.05000000074505806. The KnownConstants entries carry these widened values, so both
        // paths produce the same numbers.
        foreach (var (name, va, expect) in ExeFloats)
            c[name] = ValueOffset(name, va, expect) is { } p ? (double)BitConverter.ToSingle(data, (int)p) : KnownConstants[name];
        // Integers are sign-extended into long, matching the long entries in KnownConstants that
        // MinigameSection and MatchSection cast back.
        foreach (var (name, va, expect) in ExeInts)
            c[name] = ValueOffset(name, va, expect) is { } p ? (long)BitConverter.ToInt32(data, (int)p) : KnownConstants[name];
        foreach (var (name, va, expect) in ExeFlags)
            c[name] = ValueOffset(name, va, expect) is { } p ? data[p] != 0 : KnownConstants[name];
        // Prints one summary line on standard error, and only when at least one entry took a known
        // value.
        if (fallback > 0)
            Console.Error.WriteLine($"warning: {fallback} of the exe's constants aren't readable in " +
                                    "this build (its code is encrypted on disk); using the January 2025 build's values for them");
        return c;
    }

    /// <summary>
    /// Loads cooked packages through the file provider and turns their exports into JSON. It keeps
    /// each package's result, so repeated lookups of the same path reuse it.
    /// </summary>
    private class Reader
    {
        private readonly IFileProvider provider;
        /// <summary>
        /// Keyed by the path relative to the content folder, exactly as callers pass it, with no
        /// case folding.
        /// </summary>
        private readonly Dictionary<string, JArray> cache;

        public Reader(IFileProvider provider)
        {
            this.provider = provider;
            cache = new Dictionary<string, JArray>();
        }

        // every export of a cooked package, as written in the game's content folder
        public JArray Load(string rel)
        {
            // The cached JArray itself is returned, so every caller shares it and none may modify
            // it.
            if (cache.TryGetValue(rel, out var hit)) return hit;
            var exports = new JArray();
            // The content-folder prefix is prepended here, which is why every caller passes paths
            // relative to it.
            foreach (var e in provider.LoadPackage($"SummerCamp/Content/{rel}").GetExports())
            {
                // Each export goes through Newtonsoft serialization and back into a JObject so
                // properties can be read by name. An export that throws here is left out, which
                // shifts the positions of the later exports in the array.
                try { exports.Add(JObject.Parse(JsonConvert.SerializeObject(e))); }
                catch (Exception) { /* unreadable export (map data and the like); nothing here needs it */ }
            }
            return cache[rel] = exports;
        }

        /// <summary>
        /// Returns the first export whose Name passes the test; a missing Name is tested as an
        /// empty string, and First throws when nothing matches.
        /// </summary>
        public static JObject Export(JArray exports, Func<string, bool> nameMatches) =>
            (JObject)exports.First(e => nameMatches(((string?)e["Name"]) ?? ""));

        /// <summary>
        /// The class default object is the export whose name starts with Default__, and its
        /// Properties hold the blueprint's default values.
        /// </summary>
        public JObject Cdo(string rel) =>
            Props(Export(Load(rel), n => n.StartsWith("Default__")));

        /// <summary>
        /// An export without a Properties object yields an empty one, so lookups on it return null
        /// and F returns its fallback.
        /// </summary>
        public static JObject Props(JObject export) =>
            export["Properties"] as JObject ?? new JObject();
    }

    /// <summary>
    /// Element 0 of a fixed array is stored under the bare property name and later elements as
    /// name[i], so index 0 and an unindexed lookup read the same key.
    /// </summary>
    private static JToken P(JObject props, string name, int index = 0)
    {
        return props[index == 0 ? name : $"{name}[{index}]"];
    }

    /// <summary>
    /// A string such as "1.5e+02" has its plus signs removed and becomes "1.5e02". That parses to
    /// 150 in the invariant culture, whatever the machine's locale.
    /// </summary>
    private static double Num(JToken v)
    {
        // json numbers as they are; anything else is parsed from its text
        return v.Type is JTokenType.Float or JTokenType.Integer
            ? v.Value<double>()
            : double.Parse(v.ToString().Replace("+", ""), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A missing property gives the fallback; a present one is converted with Num.
    /// </summary>
    private static double F(JObject props, string name, double fallback)
    {
        var v = P(props, name);
        return v is null ? fallback : Num(v);
    }

    // a game StatsModifier: the designers' BaseValue plus its seven StatModifiers slots
    private static JObject StatValue(JToken node, double @base = 0)
    {
        // One slot per entry of StatNames, in its order. Slots the node doesn't mention stay 0,
        // and a null or non-object node keeps the given base with every modifier at zero.
        var mods = new double[StatNames.Length];
        // As with P, slot 0 appears as plain StatModifiers and the others as StatModifiers[i]; for
        // example, StatModifiers[5] fills slot 5, which StatNames lists as Composure.
        if (node is JObject o)
            foreach (var (k, v) in o)
                if (k == "BaseValue") @base = Num(v);
                else if (k == "StatModifiers") mods[0] = Num(v);
                else if (k.StartsWith("StatModifiers["))
                    mods[int.Parse(k["StatModifiers[".Length..^1])] = Num(v);
        // Written as base plus a seven-number modifiers array; the fear section adds stat_order
        // alongside, so readers of the JSON can map slots to stat names.
        return new JObject { ["base"] = @base, ["modifiers"] = new JArray(mods) };
    }

    // an asset reference's package path, relative to the content folder
    private static string? RefPath(JToken? r)
    {
        // ObjectPath holds a package path followed by a dot and the object name; a missing or
        // empty path means no reference.
        var s = (string?)r?["ObjectPath"];
        if (string.IsNullOrEmpty(s)) return null;
        // Everything from the last dot on is dropped, so "A/B/Curve.Curve" becomes "A/B/Curve".
        s = s[..s.LastIndexOf('.')];
        const string contentPrefix = "SummerCamp/Content/";
        // Paths outside the content prefix are returned unchanged.
        return s.StartsWith(contentPrefix) ? s[contentPrefix.Length..] : s;
    }

    private static string? RefName(JToken? r)
    {
        var s = (string?)r?["ObjectName"];
        if (string.IsNullOrEmpty(s)) return null;
        // "BlueprintGeneratedClass'SCSound_BusyStreets_C'" -> "SCSound_BusyStreets_C"
        var q = s.IndexOf('\'');
        // Keeps the text after the first quote and strips trailing quotes; a name with no quote is
        // returned as it is.
        return q < 0 ? s : s[(q + 1)..].TrimEnd('\'');
    }

    // a game float-curve asset as its keys
    private static JArray CurveKeys(Reader rd, string rel)
    {
        // The curve is taken as the first export of its package that survived serialization.
        var curve = (JObject)rd.Load(rel)[0];
        var keys = new JArray();
        // A package with no FloatCurve or no Keys gives an empty key list.
        foreach (var k in Reader.Props(curve)["FloatCurve"]?["Keys"] ?? new JArray())
        {
            // Only linear and constant are mapped by name; every other interpolation mode,
            // including a missing one, is written as cubic.
            var interp = (string?)k["InterpMode"] switch
            {
                "RCIM_Linear" => "linear",
                "RCIM_Constant" => "constant",
                _ => "cubic",
            };
            // Time and Value are read as present, while the tangents default to 0 when absent.
            keys.Add(new JObject
            {
                ["time"] = Num(k["Time"]!),
                ["value"] = Num(k["Value"]!),
                ["interp"] = interp,
                ["arrive_tangent"] = Num(k["ArriveTangent"] ?? 0.0),
                ["leave_tangent"] = Num(k["LeaveTangent"] ?? 0.0),
            });
        }
        return keys;
    }

    // an animation montage's length in seconds (montage rows throughout the counselor section)
    private static double MontageLength(Reader rd, string rel)
    {
        // The montage is the first export that is not the class default object.
        var m = Reader.Props(Reader.Export(rd.Load(rel), n => !n.StartsWith("Default__")));
        // Playback length is the sequence length divided by the rate scale, which defaults to 1: a
        // 2.4 s sequence at RateScale 1.2 gives 2.0 s.
        return Num(m["SequenceLength"]!) / F(m, "RateScale", 1);
    }

    /// <summary>
    /// Builds the shared counselor defaults from the base counselor's default object, its movement
    /// component and its animation blueprint, and returns each counselor's stat array through
    /// characters. The curves object arrives already holding the fear curves, so a curve referenced
    /// in both places is loaded and stored once.
    /// </summary>
    private static JObject CounselorSection(Reader rd, Dictionary<string, object> c,
                                            out JObject characters, JObject curves)
    {
        var d = rd.Cdo("Characters/Counselors/Base/Base_Counselor");
        // Movement values come from the export named CharMoveComp rather than the default object;
        // both reads hit the same cached package.
        var moveDef = Reader.Props(Reader.Export(rd.Load("Characters/Counselors/Base/Base_Counselor"),
                                                 n => n == "CharMoveComp"));
        var animDef = rd.Cdo("Characters/Counselors/Base/Base_Counselor_AnimBP");
        // The cast assumes the constant was stored as a double, as ReadExeConstants does for the
        // float table.
        double Const(string k) => (double)c[k];
        // Ch reads through this variable, so it only gives values after the character loop has
        // assigned ch.
        JObject? ch = null; // positional accessors over the current default object
        double Ch(string n, int i = 0) => Num(P(ch!, n, i));
        // StatOf passes the given base through to StatValue, so a BaseValue in the blueprint
        // overrides it and its absence keeps it.
        JObject StatOf(string name, double @base = 0) => StatValue(P(d, name)!, @base);
        double PropOrConst(string name, string constKey) => F(d, name, Const(constKey));
        // Adds the curve's keys to the shared curves object under the asset's file name the first
        // time that name is seen, and returns only the name. A missing reference becomes JSON
        // null.
        JToken CurveRef(string name)
        {
            var rel = RefPath(P(d, name));
            if (rel is null) return JValue.CreateNull();
            var asset = rel[(rel.LastIndexOf('/') + 1)..];
            if (curves[asset] is null) curves[asset] = CurveKeys(rd, rel);
            return asset;
        }
        // Reads the montage reference from the given properties, or from the counselor default
        // object when none are given. With no reference, the name is null and the length 0.
        JObject AnimRef(string name, JObject? props = null)
        {
            var rel = RefPath(P(props ?? d, name));
            return rel is null
                ? new JObject { ["name"] = null, ["length"] = 0.0 }
                : new JObject { ["name"] = rel[(rel.LastIndexOf('/') + 1)..], ["length"] = MontageLength(rd, rel) };
        }

        // Laid out in StatNames order: slot 0 is Strength and slot 5 is Composure, the only two
        // set from executable constants, while the other five stay 0.
        var modifiers = new double[StatNames.Length];
        modifiers[0] = Const("grabbed_refill_strength");
        modifiers[5] = Const("grabbed_refill_composure");
        // Speeds and the stamina maximum come straight from executable constants, and PropOrConst
        // entries prefer the blueprint value. F entries with 0 default to 0 when the blueprint
        // omits them.
        var defaults = new JObject
        {
            ["max_walk_speed"] = Const("max_walk_speed"),
            ["max_walk_speed_crouched"] = Const("max_walk_speed_crouched"),
            ["max_slow_run_speed"] = Const("max_slow_run_speed"),
            ["max_run_speed"] = Const("max_run_speed"),
            ["max_sprint_speed"] = Const("max_sprint_speed"),
            ["max_combat_speed"] = Const("max_combat_speed"),
            ["max_swim_speed"] = Num(moveDef["MaxSwimSpeed"]!),
            ["max_acceleration"] = Num(moveDef["MaxAcceleration"]!),
            ["dodging_speed_mod"] = PropOrConst("DodgingSpeedMod", "dodging_speed_mod"),
            ["stumbling_speed_mod"] = PropOrConst("StumblingSpeedMod", "stumbling_speed_mod"),
            ["water_speed_mod"] = PropOrConst("WaterSpeedMod", "water_speed_mod"),
            ["speed_stat_mod"] = StatOf("SpeedStatMod"),
            ["stamina_max"] = Const("stamina_max"),
            ["stamina_min_threshold"] = F(d, "StaminaMinThreshold", 0),
            ["stamina_deplete_rate"] = F(d, "StaminaDepleteRate", 0),
            ["stamina_refill_rate"] = StatOf("StaminaRefillRate"),
            ["stamina_idle_modifier"] = PropOrConst("StaminaIdleModifier", "stamina_idle_modifier"),
            ["stamina_hiding_modifier"] = PropOrConst("StaminaHidingModifier", "stamina_hiding_modifier"),
            ["stamina_walking_modifier"] = F(d, "StaminaWalkingModifier", 0),
            ["stamina_running_modifier"] = F(d, "StaminaRunningModifier", 0),
            ["stamina_sprinting_modifier"] = PropOrConst("StaminaSprintingModifier", "stamina_sprinting_modifier"),
            ["stamina_swimming_modifier"] = F(d, "StaminaSwimmingModifier", 0),
            ["stamina_crouching_modifier"] = F(d, "StaminaCrouchingModifier", 0),
            ["stamina_stat_mod"] = StatOf("StaminaStatMod"),
            ["grabbed_stamina_refill"] = new JObject
            {
                ["base"] = Const("grabbed_refill_base"),
                ["modifiers"] = new JArray(modifiers),
            },
            ["stamina_fear_curve"] = CurveRef("StaminaFearRefillModifier"),
            ["force_stumble_on_stamina_depletion"] = (bool)c["force_stumble_on_stamina_depletion"],
            ["wounded_threshold"] = F(d, "WoundedThreshold", 0),
            ["jason_near_min_range"] = F(d, "JasonNearMinRange", 0),
            ["jason_near_max_range"] = F(d, "JasonNearMaxRange", 0),
            ["health"] = new JObject
            {
                ["max_health"] = Const("max_health"),
                ["blocking_damage_mod"] = StatOf("BlockingDamageMod", Const("blocking_damage_mod_base")),
            },
            ["combat"] = new JObject
            {
                ["strength_attack_mod"] = StatOf("StrengthAttackMod"),
                ["stun_chance_mod"] = StatOf("StunChanceMod"),
                ["hit_killer_stamina_boost"] = StatOf("HitKillerStaminaBoost", Const("hit_killer_stamina_boost_base")),
                ["break_free_stamina_boost"] = StatOf("BreakFreeStaminaBoost", Const("break_free_stamina_boost_base")),
                ["heavy_attack_modifier"] = PropOrConst("HeavyAttackModifier", "heavy_attack_modifier"),
                ["wounded_stun_mod"] = PropOrConst("WoundedStunMod", "wounded_stun_mod"),
                ["rage_grab_stun_mod"] = PropOrConst("RageGrabStunMod", "rage_grab_stun_mod"),
                ["weapon_durability_mod"] = StatOf("WeaponDurabilityMod", Const("weapon_durability_mod_base")),
            },
            ["stumble"] = new JObject
            {
                ["fear_frequency_curve"] = CurveRef("StumbleFearFrequecy"),
                ["stamina_frequency_curve"] = CurveRef("StumbleStaminaFrequency"),
                ["fear_chance_curve"] = CurveRef("StumbleFearChance"),
                ["stamina_chance_curve"] = CurveRef("StumbleStaminaChance"),
                ["stat_mod"] = StatOf("StumbleStatMod", Const("stumble_stat_mod_base")),
                ["wounded_chance"] = PropOrConst("StumbleWoundedChance", "stumble_wounded_chance"),
                ["cooldown"] = PropOrConst("StumbleCooldown", "stumble_cooldown"),
                ["sprint"] = AnimRef("SprintStumbleAnim"),
                ["run"] = AnimRef("RunStumbleAnim"),
                ["walk"] = AnimRef("WalkStumbleAnim"),
                ["out_of_stamina"] = AnimRef("OutOfStaminaStumbleAnim"),
            },
            ["minigame"] = MinigameSection(rd, c, StatOf("MinigameSpeedMod", 1.0)),
            ["dodge"] = new JObject
            {
                ["stamina_cost"] = StatOf("DodgeStaminaCost", Const("dodge_stamina_cost_base")),
                ["left"] = AnimRef("DodgeLeftMontage", animDef),
                ["right"] = AnimRef("DodgeRightMontage", animDef),
                ["back"] = AnimRef("DodgeBackMontage", animDef),
            },
        };

        // One entry per counselor key, each holding that default object's Stats array in StatNames
        // order.
        characters = new JObject();
        // Vanessa lives under the Athlete folder
        foreach (var (name, path) in new[] { ("Vanessa", "Characters/Counselors/Athlete/Athlete_Counselor") }
                                     .Concat(new[] { "Athlete", "Biker", "Bookworm", "Catty", "Flirt",
                                                     "Hero", "Rocker", "Head", "Hunter", "Jock", "Nerd",
                                                     "Prep", "Shelly", "Stoner", "Tough" }
                                        .Select(n => (n, $"Characters/Counselors/{n}/{n}_Counselor"))))
        {
            // Cdo goes through the cache, so a path repeated in the list is parsed only once and
            // both keys get the same stats.
            ch = rd.Cdo(path);
            // Each of the seven stat elements is truncated to a whole number; P must find every
            // one, since Num is given whatever it returns.
            characters[name] = new JObject
            {
                ["stats"] = new JArray(Enumerable.Range(0, StatNames.Length).Select(i => (long)Ch("Stats", i))),
            };
        }
        return defaults;
    }

    /// <summary>
    /// Builds the minigame settings from the interact widget's default object. Pip counts and
    /// widths prefer the widget and otherwise use executable constants, while hold times and
    /// allowed failures come from the constants alone. The speed modifier is built by the caller
    /// from the counselor default object.
    /// </summary>
    private static JObject MinigameSection(Reader rd, Dictionary<string, object> c, JObject speedMod)
    {
        var w = rd.Cdo("UI/Interact/SCInteractMinigame_Widget");
        // Pip counts read from the widget are truncated to long; counts from the constants are
        // already long from the integer table.
        return new JObject
        {
            ["min_hold_time"] = (double)c["min_interact_hold_time"],
            ["repair_hold_time"] = (double)c["repair_hold_time"],
            ["allowable_fails"] = (double)c["allowable_fails_before_killer_notify"],
            ["max_pip_count"] = P(w, "MaxPipCount") is { } maxPips ? (long)Num(maxPips) : (long)c["max_pip_count"],
            ["min_pip_count"] = P(w, "MinPipCount") is { } minPips ? (long)Num(minPips) : (long)c["min_pip_count"],
            ["max_pip_width"] = F(w, "MaxPipWidth", (double)c["max_pip_width"]),
            ["min_pip_width"] = F(w, "MinPipWidth", (double)c["min_pip_width"]),
            ["max_pip_count_mod"] = StatValue(P(w, "MaxPipCountMod"), 0),
            ["min_pip_count_mod"] = StatValue(P(w, "MinPipCountMod"), 0),
            ["max_pip_width_mod"] = StatValue(P(w, "MaxPipWidthMod"), 0),
            ["min_pip_width_mod"] = StatValue(P(w, "MinPipWidthMod"), 0),
            ["speed_mod"] = speedMod,
        };
    }

    /// <summary>
    /// Restart times come from the car blueprint's default object, with executable constants used
    /// for missing properties. The restart modifier's base is the constant unless the blueprint
    /// gives its own BaseValue.
    /// </summary>
    private static JObject VehicleSection(Reader rd, Dictionary<string, object> c)
    {
        var d = rd.Cdo("Blueprints/Vehicles/DriveableVehicles/Cars/Chevette/Chevette_2Seat_Bp");
        // values read from the default-object export of Chevette_2Seat_Bp
        return new JObject
        {
            ["min_restart_time"] = F(d, "MinRestartTime", (double)c["min_restart_time"]),
            ["max_restart_time"] = F(d, "MaxRestartTime", (double)c["max_restart_time"]),
            ["restart_time_mod"] = StatValue(P(d, "RestartTimeMod"), (double)c["restart_time_mod_base"]),
        };
    }

    private static JObject ItemsSection(Reader rd, Dictionary<string, object> c)
    {
        // The health restored prefers the blueprint property and otherwise uses the executable
        // constant.
        var firstAid = rd.Cdo("Blueprints/Items/Small/BP_FirstAid");
        // UseMontages is read as an array and only its first element is used. With no reference
        // there, the run stops, since the use length can't be computed.
        var montage = RefPath(P(firstAid, "UseMontages",0)?[0]) is { } m
            ? m
            : throw new InvalidDataException("BP_FirstAid: no UseMontages");
        return new JObject
        {
            ["first_aid"] = new JObject
            {
                ["health_restored"] = F(firstAid, "HealthRestoredPerUse", (double)c["first_aid_health_restored"]),
                ["use_length"] = MontageLength(rd, montage),
            },
        };
    }

    /// <summary>
    /// Returns the raw text after the first '=' for the first matching key in the named section, or
    /// null. Lines are trimmed, so a trailing carriage return doesn't matter. The key must equal
    /// the text before '=' exactly, so a space before the '=' prevents a match. The returned value
    /// keeps its own spaces, and callers trim it.
    /// </summary>
    private static string? IniValue(string text, string section, string key)
    {
        var current = (string?)null;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            // A bracketed line switches the current section, and every line up to the next header
            // belongs to it.
            if (line.StartsWith('[') && line.EndsWith(']')) current = line[1..^1];
            else if (current == section && line.Split('=', 2)[0] == key) return line.Split('=', 2)[1];
        }
        return null;
    }

    // the match's timings, and its score events, one per cooked Blueprints/ScoreEvents/ asset
    private static JObject MatchSection(Reader rd, IFileProvider provider, Dictionary<string, object> c, string game)
    {
        // the round and police response times come from DefaultGame.ini: the one in the install
        // dir if there is one, the packed one otherwise
        const string gameMode = "/Script/SummerCamp.SCGameMode_OfflineBots";
        const string gameState = "/Script/SummerCamp.SCGameState";
        // A loose DefaultGame.ini in the install folder takes precedence over the copy packed in
        // the game's archives.
        var looseIni = Path.Combine(game, "SummerCamp", "Config", "DefaultGame.ini");
        // The packed copy is read through the provider's file table and decoded as UTF-8.
        var ini = File.Exists(looseIni)
            ? File.ReadAllText(looseIni)
            : System.Text.Encoding.UTF8.GetString(provider.Files["SummerCamp/Config/DefaultGame.ini"].Read());
        // The offline-bots mode's RoundTime wins, and the Hunt mode's is used only when the first
        // is absent.
        var roundTime = IniValue(ini, gameMode, "RoundTime") ?? IniValue(ini, "/Script/SummerCamp.SCGameMode_Hunt", "RoundTime")
                       ?? throw new InvalidDataException("DefaultGame.ini: no RoundTime for the offline game mode");
        var police = IniValue(ini, gameState, "PoliceResponseTime")
                     ?? throw new InvalidDataException("DefaultGame.ini: no PoliceResponseTime");

        var events = new JObject();
        // Folder yields asset names in ordinal order, so score events are written in a stable
        // order.
        foreach (var name in Folder(provider, "Blueprints/ScoreEvents"))
        {
            var ev = rd.Cdo($"Blueprints/ScoreEvents/{name}");
            // Experience is truncated to a whole number, and category keeps the text after the
            // last "::", so a missing EventCategory becomes "None". Flags default to false and the
            // description to an empty string.
            events[name] = new JObject
            {
                ["experience"] = (long)F(ev, "Experience", 0),
                ["category"] = ((string?)P(ev, "EventCategory") ?? "EScoreEventCategory::None").Split("::").Last(),
                ["only_once"] = (bool?)P(ev, "bOnlyScoreOnce") ?? false,
                ["all_counselors"] = (bool?)P(ev, "bAllCounselors") ?? false,
                ["description"] = (string?)P(ev, "EventDescription")?["SourceString"] ?? "",
                ["counselor_badge"] = Class(P(ev, "CounselorBadge")),
                ["jason_badge"] = Class(P(ev, "JasonBadge")),
            };
        }
        // long.Parse runs on the trimmed ini text, so a value with a decimal point or other text
        // throws FormatException.
        return new JObject
        {
            ["round_time"] = long.Parse(roundTime.Trim()),
            ["post_match_outro_wait_time"] = (long)c["post_match_outro_wait_time"],
            ["post_match_wait_time"] = (long)c["post_match_wait_time"],
            ["police_response_time"] = long.Parse(police.Trim()),
            ["score_events"] = events,
        };
    }

    // sorted, because CUE4Parse hands the assets over in hash order and the json should compare too
    private static IEnumerable<string> Folder(IFileProvider provider, string rel)
    {
        // Only .uasset files directly in the folder count: matching ignores case, names keep the
        // provider's casing, and subfolders are skipped by rejecting any remaining '/'.
        const string contentPrefix = "SummerCamp/Content/";
        var prefix = $"{contentPrefix}{rel}/";
        return provider.Files.Keys
            .Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                        k.EndsWith(".uasset", StringComparison.OrdinalIgnoreCase) &&
                        !k[prefix.Length..].Contains('/'))
            .Select(k => Path.GetFileNameWithoutExtension(k[prefix.Length..]))
            .OrderBy(n => n, StringComparer.Ordinal);
    }

    /// <summary>
    /// With no output path, writes tuning.json into a folder under the user profile. Reads the
    /// executable constants first, then builds the killer and fear data, the counselor, item and
    /// vehicle sections, and finally the match section inside the JSON object. Returns 0 after
    /// writing; any failure along the way leaves as an exception.
    /// </summary>
    public static int Write(IFileProvider provider, string game, string? outPath)
    {
        if (outPath is null)
        {
            var home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".f13recomp");
            var legacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".f13-rs");
            // keep converted tuning across the rename of the cache folder
            if (!Directory.Exists(home) && Directory.Exists(legacy))
                try { Directory.Move(legacy, home); }
                catch (IOException) { /* a fresh folder just gets rebuilt */ }
            outPath = Path.Combine(home, "tuning.json");
        }
        // The executable path is fixed relative to the install folder, and a missing file throws
        // from File.ReadAllBytes.
        var c = ReadExeConstants(Path.Combine(game, "SummerCamp", "Binaries", "Win64", "SummerCamp.exe"));
        var rd = new Reader(provider);
        var jasonBase = rd.Cdo("Characters/Killers/Jason/Base/Jason_Base");
        // Ability unlock and recharge times are read as exactly four elements each, element 0
        // under the bare property name.
        var killer = new JObject
        {
            ["unlock_time"] = new JArray(Enumerable.Range(0, 4).Select(i => Num(P(jasonBase, "AbilityUnlockTime", i)!))),
            ["recharge_time"] = new JArray(Enumerable.Range(0, 4).Select(i => Num(P(jasonBase, "AbilityRechargeTime", i)!))),
            ["raged_recharge_modifier"] = Num(P(jasonBase, "RagedRechargeTimeModifier")!),
            ["rage_unlock_time"] = (double)c["rage_unlock_time"],
        };
        // fear events, with each distance curve kept once
        var fear = new JObject();
        // Filled here first and then passed to CounselorSection, so fear curves come first in the
        // output and a curve both use is stored once.
        var curves = new JObject();
        foreach (var name in Folder(provider, "Blueprints/FearEvents"))
        {
            var props = rd.Cdo($"Blueprints/FearEvents/{name}");
            var ev = new JObject();
            // Every event gets all seven keys: decrease_when_active as a bool defaulting to false,
            // the rest as numbers defaulting to 0.
            foreach (var (property, key) in FearFields)
                ev[key] = key == "decrease_when_active"
                    ? (JToken)((bool?)P(props, property) ?? false)
                    : (P(props, property) is { } value ? Num(value) : 0.0);
            // Set to null up front, so events without a distance curve still carry the key.
            ev["distance_curve"] = null;
            if (RefPath(P(props, "FearDistanceCurve")) is { } rel)
            {
                var asset = rel[(rel.LastIndexOf('/') + 1)..];
                ev["distance_curve"] = asset;
                // Keys are loaded only for the first event naming a given curve file; later events
                // just store the name.
                if (curves[asset] is null) curves[asset] = CurveKeys(rd, rel);
            }
            fear[name] = ev;
        }
        // The fear modifier comes from the FearComponent export of the base counselor package,
        // with base 1 unless the blueprint gives a BaseValue.
        var fearModifier = StatValue(Reader.Props(Reader.Export(
            rd.Load("Characters/Counselors/Base/Base_Counselor"), n => n == "FearComponent"))["FearModifier"]!, 1);
        fearModifier["stat_order"] = new JArray(StatNames); // runtime slot index -> stat
        var defaults = CounselorSection(rd, c, out var characters, curves);
        var items = ItemsSection(rd, c);
        var vehicle = VehicleSection(rd, c);
        var json = new JObject
        {
            ["format"] = 9,
            ["match"] = MatchSection(rd, provider, c, game),
            ["counselor"] = new JObject { ["Base_Counselor"] = defaults, ["characters"] = characters },
            ["items"] = items,
            ["vehicle"] = vehicle,
            ["killer"] = new JObject { ["Jason_Base"] = killer, ["stalk_active_time"] = (double)c["stalk_active_time"] },
            ["fear"] = new JObject { ["update_fear_delay"] = (double)c["update_fear_delay"], ["fear_modifier"] = fearModifier, ["events"] = fear, ["curves"] = curves },
        };
        // Creates the output's parent folder and any missing ancestors before writing; an existing
        // file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outPath))!);
        File.WriteAllText(outPath, json.ToString(Formatting.Indented));
        // The summary counts fear events, distinct curves (fear and counselor together) and score
        // events.
        Console.WriteLine($"wrote {outPath}: {fear.Count} fear events, {curves.Count} curves, {((JObject)json["match"]!["score_events"]!).Count} score events");
        return 0;
    }

    // Stat enum order
    private static readonly string[] StatNames =
        { "Strength", "Speed", "Intelligence", "Stamina", "Luck", "Composure", "Stealth" };

    /// <summary>
    /// Strips a trailing _C from a class reference name, so "Badge_C" becomes "Badge"; a missing or
    /// empty reference gives null, which is written as JSON null.
    /// </summary>
    private static string? Class(JToken? r)
    {
        var name = RefName(r);
        if (name is null || name.Length == 0) return null;
        return name.EndsWith("_C") ? name[..^2] : name;
    }
}
