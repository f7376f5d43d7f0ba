/*
 * Plain field containers for exported character data. Info, a nested partial class, gathers a
 * character's name, body, parts, skin masks, bones, animations and sockets. Outfit with its
 * OutfitSlot list, RagdollBody and RagdollJoint describe outfits and ragdoll shapes and links.
 * They hold no logic, and most strings and lists start initialised; Outfit, OutfitSlot and
 * RagdollBody leave several strings, Transform and Extents null until filled.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CUE4Parse.Encryption.Aes;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Material;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.Engine.Curves;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Versions;
using CUE4Parse_Conversion.Animations.PSA;
using CUE4Parse_Conversion.Meshes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vector = CUE4Parse.UE4.Objects.Core.Math.FVector;

partial class CounselorExporter {
    public partial class Info {
        public string Name = "";
        public string Body = "";
        public float CapsuleRadius = 34;
        public List<Part> Parts = new();
        public List<string> SkinMasks = new();
        public List<Bone> Bones = new();
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so adding "Idle" after "idle" targets the same
        /// entry, and enumeration follows that case-insensitive order.
        /// </summary>
        public SortedDictionary<string, AnimInfo> Animations = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Unlike Animations, this uses the default string comparer, so keys that differ only in
        /// case stay separate entries.
        /// </summary>
        public SortedDictionary<string, Part> Sockets = new();
    }
    public class Outfit {
        public string SkinMask;
        public string Sweater;
        public string MenuAnimation;
        public string Icon;
        public string Description;
        public int SortIndex;
        public string Class = "";
        public string Name = "";
        public string File = "";
        public List<OutfitSlot> Slots = new();
    }
    public class OutfitSlot {
        public string Name;
        public string Own = "";
        public string Icon;
        public List<string> Options = new();
        public List<string> OptionIcons = new();
        public string SweaterOwn;
    }
    public class RagdollBody {
        public string Bone = "";
        public string Shape = "";
        public float Radius;
        public float Length;
        public Xform Transform;
        public float[] Extents;
    }
    public class RagdollJoint {
        public string Bone1 = "", Bone2 = "";
        /// <summary>
        /// The Pri axes default to unit X and the Sec axes to unit Y, so an unset joint still has
        /// two perpendicular axes.
        /// </summary>
        public float[] Pri1 = { 1, 0, 0 }, Sec1 = { 0, 1, 0 }, Pri2 = { 1, 0, 0 }, Sec2 = { 0, 1, 0 };
        public float Swing1, Swing2, Twist;
    }
}
