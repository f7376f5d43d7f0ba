// Part of the stand-in for the game install (stubs/SampleGame): sound cues and waves (Mvp.Sounds and those
// the classes name), attenuation, the sound classes and Mvp.SoundMixes.
using Newtonsoft.Json.Linq;

static partial class Game
{
    static void Sounds(string root)
    {
        // Mvp.Sounds: two bare waves, the rest cues of the three shapes in turn.
        for (int i = 0; i < Mvp.Sounds.Length; i++)
        {
            string path = Mvp.Sounds[i], name = path.Split('.')[^1];
            string cls = path.Contains("/UI/") ? "UI" : path.Contains("/Music/") ? "Music" : path.Contains("/Environment/") ? "Ambience" : "SFX";
            if (name is "ui_Click01_stereo" or "main_campground_ambience_loop")
                Wave(path, cls, ogg: name.EndsWith("_loop"), looping: name.EndsWith("_loop"));
            else
                Cue(path, cls, i % 3);
        }

        // Mvp.SoundMixes: each lowers some classes and raises another.
        for (int i = 0; i < Mvp.SoundMixes.Length; i++)
            P(Mvp.SoundMixes[i]).Main("SoundMix").Set("InitialDelay", 0.1f * i).Set("FadeInTime", 0.5f + i).Set("Duration", i == 3 ? 4f : -1f).Set("FadeOutTime", 1f)
                .Set("SoundClassEffects", new[]
                {
                    S(("SoundClassObject", SoundClass("Ambience")), ("VolumeAdjuster", 0.2f + 0.1f * i), ("PitchAdjuster", 1f), ("bApplyToChildren", true)),
                    S(("SoundClassObject", SoundClass(i % 2 == 0 ? "Music" : "UI")), ("VolumeAdjuster", 1.5f), ("PitchAdjuster", 0.8f + 0.05f * i), ("bApplyToChildren", false)),
                });
    }

    // The sound classes: parent, volume, pitch, ambient volumes.
    static readonly Dictionary<string, (string Parent, float Volume, float Pitch, bool Ambient)> soundClasses = new()
    {
        ["Master"] = (null, 1f, 1f, false), ["SFX"] = ("Master", 0.9f, 1f, false), ["Ambience"] = ("SFX", 0.7f, 1f, true),
        ["Music"] = ("Master", 0.8f, 1f, false), ["UI"] = ("Master", 1f, 1.05f, false),
    };

    /// <summary>A sound class of the sound classes folder, with its parents.</summary>
    static Exp SoundClass(string name)
    {
        var pkg = P("/Game/Sounds/SoundClasses/" + name);
        if (pkg.Exports.Count > 0) return pkg.Main("SoundClass");
        var (parent, volume, pitch, ambient) = soundClasses[name];
        var c = pkg.Main("SoundClass").Set("Properties", S(("Volume", volume), ("Pitch", pitch), ("bApplyAmbientVolumes", ambient)));
        return parent is null ? c : c.Set("ParentClass", SoundClass(parent));
    }

    /// <summary>An attenuation asset of the given falloff.</summary>
    static Exp Attenuation(string name, float falloff)
    {
        var pkg = P("/Game/Sounds/Attenuation/" + name);
        if (pkg.Exports.Count > 0) return pkg.Main("SoundAttenuation");
        return pkg.Main("SoundAttenuation").Set("Attenuation", S(("bAttenuate", true), ("bSpatialize", true), ("DistanceAlgorithm", "EAttenuationDistanceModel::Linear"),
            ("AttenuationShapeExtents", V(400, 0, 0)), ("FalloffDistance", falloff)));
    }

    /// <summary>
    /// A cue of one of three shapes: 0 plays a wave; 1 picks one of two waves at random; 2 attenuates
    /// a looping mix of a wave and a wave it names by soft path.
    /// </summary>
    static Exp Cue(string path, string soundClass = "SFX", int shape = 0)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("SoundCue");
        var cue = pkg.Main("SoundCue").Set("VolumeMultiplier", 0.75f + 0.1f * shape).Set("PitchMultiplier", 1f - 0.05f * shape).Set("SoundClassObject", SoundClass(soundClass));
        if (soundClass == "Ambience") cue.Set("AttenuationSettings", Attenuation("ATT_Ambience", 6000));
        string wave(int i) => pkg.File[..pkg.File.LastIndexOf('/')] + "/SoundWaves/" + pkg.Name + "_Wave0" + i;
        Exp node(string type, int i, params Exp[] children) => pkg.Add("SoundNode" + type, $"SoundNode{type}_{i}", cue).Set("ChildNodes", children);
        Exp player(int i, bool soft) => soft
            ? node("WavePlayer", i).Set("SoundWaveAssetPtr", Soft(Wave(wave(i), soundClass).ObjectPath))
            : node("WavePlayer", i).Set("SoundWave", Wave(wave(i), soundClass, looping: shape == 2));
        var first = shape switch
        {
            0 => player(0, false),
            1 => node("Random", 0, player(0, false), player(1, false)).Set("Weights", new[] { 1f, 2f }).Set("bRandomizeWithoutReplacement", true),
            _ => node("Attenuation", 0, node("Looping", 0, node("Mixer", 0, player(0, false), player(1, true)).Set("InputVolume", new[] { 1f, 0.5f })))
                .Set("AttenuationSettings", Attenuation("ATT_Gameplay", 2500)),
        };
        return cue.Set("FirstNode", first);
    }

    /// <summary>A wave with a short tone as WAV data, or OGG-like bytes.</summary>
    static Exp Wave(string path, string soundClass = "SFX", bool ogg = false, bool looping = false)
    {
        var pkg = P(path);
        if (pkg.Exports.Count > 0) return pkg.Main("SoundWave");
        float hz = 200 + 40 * (pkg.Name.Sum(c => c) % 20);
        var w = pkg.Main("SoundWave").Set("bLooping", looping).Set("Volume", looping ? 0.6f : 1f).Set("Pitch", 1f).Set("NumChannels", 1).Set("SampleRate", 8000)
            .Set("SoundClassObject", SoundClass(soundClass));
        return w.Key("Format", ogg ? "OGG" : "WAV").Key("Data", Convert.ToBase64String(ogg ? OggBytes() : WavBytes(hz)));
    }

    /// <summary>80 samples of a sine tone: 16-bit mono PCM at 8 kHz in a RIFF/WAVE file.</summary>
    static byte[] WavBytes(float hz)
    {
        const int rate = 8000, count = 80;
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + count * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(count * 2);
        for (int i = 0; i < count; i++) w.Write((short)(8000 * Math.Sin(2 * Math.PI * hz * i / rate)));
        return ms.ToArray();
    }

    /// <summary>An Ogg page holding a Vorbis identification header (checksum left zero).</summary>
    static byte[] OggBytes()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("OggS"u8); w.Write((byte)0); w.Write((byte)2); w.Write(0L); w.Write(1); w.Write(0); w.Write(0); w.Write((byte)1); w.Write((byte)30);
        w.Write((byte)1); w.Write("vorbis"u8); w.Write(0); w.Write((byte)1); w.Write(8000); w.Write(0); w.Write(32000); w.Write(0); w.Write((byte)0xB8); w.Write((byte)1);
        return ms.ToArray();
    }
}
