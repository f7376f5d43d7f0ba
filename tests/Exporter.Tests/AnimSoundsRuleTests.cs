/*
 * Runs the AnimSounds collectors over a tiny game of one montage and one plain sequence, and
 * checks that montage times become times in each segment's own sequence. In the expected values, a
 * notify at montage time t falls in the segment whose span from StartPos holds it and maps to
 * AnimStartTime + (t − StartPos) × |rate|. Collect gives cues per sequence and the sound assets
 * they name; Gore and Props give limb and prop rows mapped the same way. Keyed widens the expected
 * JSON so that a segment's rows must appear under every key the exporter writes.
 */
using Newtonsoft.Json.Linq;

/// <summary>AnimSounds: a montage's notifies split across segments played at other rates and
/// loop counts, mapped into each sequence's own time, and the names they are keyed by.</summary>
public sealed class AnimSoundsRuleTests : IDisposable
{
    // Segments: M_Chop_01 [0,1) rate 0 (as 1) from 0.25; A_Swing [1,3) rate -2 (by its size) 4 loops;
    // A_Rest [3,4] loop count 0 (one pass) from 0.5, the last one keeping a cue at the very end.
    readonly TinyGame g = new(
        ("SummerCamp/Content/Characters/Killers/AM_M_Chop.json", """
            [{"Type":"AnimMontage","Name":"AM_M_Chop","Properties":{"Notifies":[
               {"LinkValue":0.5,"Notify":"@Characters/Killers/AM_M_Chop.1 Step"},{"LinkValue":1.0,"Notify":"@Characters/Killers/AM_M_Chop.2 Scream"},
               {"LinkValue":2.0,"Notify":"@Characters/Killers/AM_M_Chop.1 Step"},{"LinkValue":3.0,"Notify":"@Characters/Killers/AM_M_Chop.3 Music"},
               {"LinkValue":4.0,"Notify":"@Characters/Killers/AM_M_Chop.1 Step"},
               {"LinkValue":0.5,"Duration":1.5,"NotifyStateClass":"@Characters/Killers/AM_M_Chop.4 Prop"},
               {"LinkValue":1.6,"Notify":"@Characters/Killers/AM_M_Chop.5 Detach"}],
              "SlotAnimTracks":[{"SlotName":"DefaultSlot","AnimTrack":{"AnimSegments":[
               {"AnimReference":"@Anims/M_Chop_01","StartPos":0,"AnimStartTime":0.25,"AnimEndTime":1.25,"AnimPlayRate":0},
               {"AnimReference":"@Anims/A_Swing","StartPos":1,"AnimStartTime":0,"AnimEndTime":1,"AnimPlayRate":-2,"LoopingCount":4},
               {"AnimReference":"@Anims/A_Rest","StartPos":3,"AnimStartTime":0.5,"AnimEndTime":1.5,"LoopingCount":0}]}}]}},
             {"Type":"AnimNotify_PlaySound","Name":"Step","Properties":{"Sound":"@Sounds/SC_Step"}},
             {"Type":"SCAnimNotify_PlayCounselorVO","Name":"Scream","Properties":{"VoiceOverEvent":"VO_Scream"}},
             {"Type":"SCAnimNotify_PlayCinematicMusic","Name":"Music","Properties":{"MusicTrackToPlay":"@Sounds/MUS_End"}},
             {"Type":"SCPropSpawnerNotifyState","Name":"Prop","Properties":{"SocketName":"hand_r"}},
             {"Type":"SCDetachLimbAnimNotify","Name":"Detach","Properties":{"LimbToDetach":"LeftArm"}}]
            """),
        ("SummerCamp/Content/Anims/F_Chop.json", """
            [{"Type":"AnimSequence","Name":"F_Chop","Properties":{"Notifies":[{"LinkValue":0.125,"Notify":"@Anims/F_Chop.1 Door"}]}},
             {"Type":"AnimNotify_PlaySound","Name":"Door","Properties":{"Sound":"@Sounds/SC_Door"}}]
            """));
    /// <summary>
    /// The package path of AM_M_Chop.json, with SummerCamp/Content read as /Game.
    /// </summary>
    const string Montage = "/Game/Characters/Killers/AM_M_Chop";

    public void Dispose() => g.Dispose();

    /// <summary>
    /// Each segment name becomes three expected keys: bare, under "AM_M_Chop/", and under
    /// "killer/". All three hold want's rows for the bare name, and keys not named as segments,
    /// such as F_Chop, are copied once. DeepEquals then requires got to have exactly these keys, so
    /// a missing or extra key fails and prints got.
    /// </summary>
    static void Keyed(JObject want, JObject got, params string[] segments)
    {
        var all = new JObject(segments.SelectMany(s => new[] { s, "AM_M_Chop/" + s, "killer/" + s }).Select(k => new JProperty(k, want[k.Split('/')[^1]])));
        foreach (var p in want.Properties().Where(p => !segments.Contains(p.Name))) all[p.Name] = p.Value;
        Assert.True(JToken.DeepEquals(all, got), got.ToString());
    }

    [Fact]
    public void CuesLandInTheirSegmentsAndReachSequencesByBareName()
    {
        // Trace: Step at 0.5 lands in M_Chop_01 at 0.25 + 0.5 = 0.75. Scream at 1.0 opens A_Swing
        // at 0. Step at 2.0 is 1 s into A_Swing at rate 2, giving 2.0. Music at 3.0 and Step at
        // 4.0 give A_Rest 0.5 and 1.5, and the last is kept although it sits at the segment's end.
        var (json, cues) = AnimSounds.Collect(g.Provider, [Montage, "/Game/Anims/F_Chop"]);
        Keyed(JObject.Parse("""
            {"M_Chop_01":[[0.75,"SC_Step"]],
             "A_Swing":[[0.0,"VO:VO_Scream"],[2.0,"SC_Step"]],
             "A_Rest":[[0.5,"MUSIC:MUS_End"],[1.5,"SC_Step"]],
             "F_Chop":[[0.125,"SC_Door"],[0.75,"SC_Step"]]}
            """), json, "M_Chop_01", "A_Swing", "A_Rest");
        // F_Chop gets M_Chop_01's cues: gender prefix and trailing number dropped; only asset cues are reported
        Assert.Equal(["SummerCamp/Content/Sounds/MUS_End.MUS_End", "SummerCamp/Content/Sounds/SC_Door.SC_Door", "SummerCamp/Content/Sounds/SC_Step.SC_Step"],
            cues.Distinct().Order());
    }

    [Fact]
    public void GoreTimesComeFromTheNotifyEventIntoItsSegment()
    {
        // The detach's time is only on its event: 1.6 falls in A_Swing, from 0 at rate 2.
        var json = AnimSounds.Gore(g.Provider, [Montage], _ => { }, _ => "mask");
        // Rounded to five places because 1.6 − 1 is not exact in floating point; (1.6 − 1) × 2
        // should come out at 1.2.
        Assert.Equal(("LeftArm", 1.2), ((string)json["A_Swing"][0]["Limb"], Math.Round((double)json["A_Swing"][0]["Time"], 5)));
    }

    [Fact]
    public void PropSpawnsAreClippedToEachSegmentTheyOverlap()
    {
        // The Prop state spans 0.5 to 2.0. In M_Chop_01 it is clipped to [0.5, 1) and shifted by
        // 0.25, giving 0.75 to 1.25. In A_Swing, [1, 2] at rate 2 gives 0 to 2.0. A_Rest starts at
        // 3, so it gets no row.
        var json = AnimSounds.Props(g.Provider, [Montage], _ => { }, _ => "mesh");
        Keyed(JObject.Parse("""
            {"M_Chop_01":[[0.75,1.25,"","hand_r",true]], "A_Swing":[[0.0,2.0,"","hand_r",true]]}
            """), json, "M_Chop_01", "A_Swing");
    }
}
