/*
 * Loads each listed animation montage, sums the start-to-end root displacement of its root-motion
 * segments, and writes each montage's length, total root motion and segment timings to anims.json
 * in the output directory. Rows are keyed by the last path component, compared case-insensitively
 * and kept sorted, so a later montage with the same file name replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse_Conversion.Animations;
using CUE4Parse_Conversion.Writers.ActorX.Structs.Animations;
using Newtonsoft.Json;

internal static class AnimExporter
{
    public static void Write(DefaultFileProvider provider, string outDir, IEnumerable<string> montages)
    {
        SortedDictionary<string, object> rows = new(StringComparer.OrdinalIgnoreCase);
        foreach (string path in montages)
        {
            UAnimMontage montage = provider.LoadPackageObject<UAnimMontage>(path);
            // Times below are divided by this scale; for example, a 3 s montage at scale 1.5
            // reports 2 s.
            float rateScale = montage.RateScale == 0 ? 1.0f : montage.RateScale;
            float[] totalRoot = new float[3];
            List<object> segments = new List<object>();
            foreach (FSlotAnimationTrack slot in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
            {
                foreach (FAnimSegment seg in slot.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
                {
                    // A segment is skipped if its sequence fails to load or does not have
                    // bEnableRootMotion set, and it adds nothing to the totals.
                    if (!seg.AnimReference.TryLoad(out UAnimSequence seq) || seq == null)
                        continue;
                    if (!seq.GetOrDefault("bEnableRootMotion", false))
                        continue;
                    // Only the first track of the first converted sequence is read, and its
                    // displacement is the last key position minus the first.
                    CAnimTrack track = AnimConverter.ConvertAnims(seq).Sequences[0].Tracks[0];
                    // A track with fewer than two position keys adds no displacement and no
                    // segment entry.
                    if (track.KeyPos.Length >= 2)
                    {
                        var disp = track.KeyPos[^1] - track.KeyPos[0];
                        totalRoot[0] += disp.X;
                        totalRoot[1] += disp.Y;
                        totalRoot[2] += disp.Z;
                        // Segment length is divided by both rates; a zero play rate counts as 1 and a
                        // negative one by its size. For example, a 0–2 s clip at play rate 2 and
                        // rate scale 1 gives 1 s.
                        segments.Add(new
                        {
                            anim = seq.Name,
                            startTime = seg.StartPos / rateScale,
                            length = (seg.AnimEndTime - seg.AnimStartTime) / (seg.AnimPlayRate == 0f ? 1f : Math.Abs(seg.AnimPlayRate)) / rateScale,
                            rootMotion = new[] { disp.X, disp.Y, disp.Z }
                        });
                    }
                }
            }
            rows[path.Split('/')[^1]] = new
            {
                length = montage.SequenceLength / rateScale,
                rootMotion = totalRoot,
                segments
            };
            Console.WriteLine($"{path.Split('/')[^1]}: {montage.SequenceLength / rateScale:F3} s, root motion ({totalRoot[0]:F1}, {totalRoot[1]:F1}, {totalRoot[2]:F1})");
        }
        // The JSON is written once, after every montage has loaded, so an exception inside the
        // loop means nothing is written.
        File.WriteAllText(Path.Combine(outDir, "anims.json"), JsonConvert.SerializeObject(rows, Formatting.Indented));
    }
}
