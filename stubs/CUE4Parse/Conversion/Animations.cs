// Part of the CUE4Parse stand-in (stubs/CUE4Parse): animation conversion into per-bone key tracks.
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse_Conversion.Writers.ActorX.Structs.Animations;
using Newtonsoft.Json.Linq;

namespace CUE4Parse_Conversion.Animations
{
    public class CAnimSet
    {
        public List<CAnimSequence> Sequences = [];
    }

    public class CAnimSequence
    {
        public int NumFrames;
        public float FramesPerSecond;
        public List<CAnimTrack> Tracks = [];
    }

    public static class AnimConverter
    {
        // One sequence with one track per dump track (bone order).
        public static CAnimSet ConvertAnims(UAnimSequence sequence)
        {
            int frames = (int?)sequence.Json["NumFrames"] ?? 0;
            var clip = new CAnimSequence
            {
                NumFrames = frames,
                FramesPerSecond = frames > 1 && sequence.SequenceLength > 0 ? (frames - 1) / sequence.SequenceLength : 30f,
            };
            // Reads ready-made position, rotation and scale keys from the dump, whereas CUE4Parse
            // decodes them from the sequence's compressed track data.
            foreach (var track in sequence.Json["Tracks"] as JArray ?? [])
                clip.Tracks.Add(new CAnimTrack
                {
                    KeyPos = Keys(track["Pos"], k => new FVector((float)k[0], (float)k[1], (float)k[2])),
                    KeyQuat = Keys(track["Rot"], k => new FQuat((float)k[0], (float)k[1], (float)k[2], (float)k[3])),
                    KeyScale = Keys(track["Scale"], k => new FVector((float)k[0], (float)k[1], (float)k[2])),
                });
            return new CAnimSet { Sequences = [clip] };
        }

        private static T[] Keys<T>(JToken keys, Func<JToken, T> read) => keys?.Select(read).ToArray() ?? [];
    }
}

namespace CUE4Parse_Conversion.Writers.ActorX.Structs.Animations
{
    public class CAnimTrack
    {
        public FVector[] KeyPos = [];
        public FQuat[] KeyQuat = [];
        public FVector[] KeyScale = [];

        public bool HasKeys() => KeyPos.Length > 0 || KeyQuat.Length > 0 || KeyScale.Length > 0;

        // The key of that frame (the last one past the end); a list without keys leaves its value as it is.
        public void GetBoneTransform(int frame, int frames, ref FQuat rotation, ref FVector translation, ref FVector scale)
        {
            // Picks the stored key for the frame with no blending, unlike CUE4Parse's tracks,
            // which interpolate between neighbouring keys.
            if (KeyQuat.Length > 0) rotation = KeyQuat[Math.Min(frame, KeyQuat.Length - 1)];
            if (KeyPos.Length > 0) translation = KeyPos[Math.Min(frame, KeyPos.Length - 1)];
            if (KeyScale.Length > 0) scale = KeyScale[Math.Min(frame, KeyScale.Length - 1)];
        }
    }
}
