/*
 * Turns animation and related asset data into export files and JSON for a character export.
 * SegmentStarts and Sequences resolve an asset path to an AnimSequence, or to the sequences in a
 * montage's slot segments. WriteSequence converts one sequence into a binary .anim file under
 * outDir and returns its metadata. Other helpers turn soft references in JSON into texture, static
 * mesh or skeletal mesh paths, passing each loaded asset to a caller-supplied queue. The rest
 * build camera, ragdoll and socket JSON, and the nested classes hold the exported values.
 */
using System.IO.Compression;
using System.Text;
using CUE4Parse.Compression;
using CUE4Parse.FileProvider;
using CUE4Parse.FileProvider.Objects;
using CUE4Parse.UE4.Assets;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Texture;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.Core.Misc;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Readers;
using CUE4Parse.UE4.Versions;
using CUE4Parse.Utils;
using CUE4Parse_Conversion.Animations;
using CUE4Parse_Conversion.Exporters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal partial class CounselorExporter
{
	// Start of every animation segment of a montage, in authored order. An asset that is not a
	// montage gets a single 0 entry.
	List<float> SegmentStarts(string path)
	{
		// The object path is the package path plus its last segment, so "/Game/A/B_Anim" loads
		// "/Game/A/B_Anim.B_Anim".
		var montage = provider.LoadPackageObject($"{path}.{path.Split('/')[^1]}") as UAnimMontage;
		if (montage == null)
			return new List<float> { 0f };
		return (montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
			.SelectMany(slot => slot.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
			.Where(seg => seg.AnimReference.TryLoad<UAnimSequence>(out var s) && s != null)
			.Select(seg => seg.StartPos)
			.ToList();
	}

	// An asset can be an AnimSequence itself, or a montage whose slot tracks hold the sequences —
	// take every real one, not just the first segment.
	IEnumerable<UAnimSequence> Sequences(string path)
	{
		// Uses the same object path convention as SegmentStarts. An object that is neither a
		// sequence nor a montage yields nothing.
		var obj = provider.LoadPackageObject($"{path}.{path.Split('/')[^1]}");
		if (obj is UAnimSequence seq)
		{
			yield return seq;
			yield break;
		}
		if (obj is UAnimMontage montage)
			foreach (var slot in montage.SlotAnimTracks ?? Array.Empty<FSlotAnimationTrack>())
				foreach (var seg in slot.AnimTrack.AnimSegments ?? Array.Empty<FAnimSegment>())
					if (seg.AnimReference.TryLoad<UAnimSequence>(out var s) && s != null)
						yield return s;
	}

	AnimInfo WriteSequence(UAnimSequence seq, USkeleton skeleton, string dir, bool keepRoot)
	{
		// Only the first converted sequence is written.
		var set = AnimConverter.ConvertAnims(seq);
		var anim = set.Sequences[0];
		// Frames is at least 1, so the per-frame loop and Length always have a count. A
		// non-positive rate falls back to 30 fps.
		var frames = Math.Max(anim.NumFrames, 1);
		var fps = anim.FramesPerSecond > 0 ? anim.FramesPerSecond : 30f;
		// keepRoot skips the root lock that root motion would otherwise apply; a forced root lock
		// always applies.
		bool rootMotion = seq.GetOrDefault("bEnableRootMotion", false);
		// && binds tighter than ||, so this reads (rootMotion && !keepRoot) || bForceRootLock.
		bool lockRoot = rootMotion && !keepRoot || seq.GetOrDefault("bForceRootLock", false);
		var refBase = skeleton.ReferenceSkeleton.FinalRefBonePose;
		// write the format-v1 binary: per animated track, the bind-pose bone name
		// + per-frame quat (+ per-frame translate only for bones whose translation
		// retargeting mode is Animation).
		// Unanimated tracks are dropped.
		var rel = Path.Combine(dir, $"{seq.Name}.anim");
		using var w = new BinaryWriter(File.Create(Path.Combine(outDir, rel)));
		// The header is 4 magic bytes, uint version 1, float fps, uint frame count, then uint
		// track count, all little-endian as BinaryWriter writes them.
		w.Write("F13A"u8);
		w.Write(1u);
		w.Write(fps);
		w.Write((uint)frames);
		// Indices are capped by both the track count and the reference bone count, so track i is
		// always named by bone i. The kept count is written before any track data.
		var keep = Enumerable.Range(0, Math.Min(anim.Tracks.Count, skeleton.ReferenceSkeleton.FinalRefBoneInfo.Length))
			.Where(i => anim.Tracks[i].HasKeys()).ToList();
		w.Write((uint)keep.Count);
		foreach (var i in keep)
		{
			var track = anim.Tracks[i];
			var nameBytes = Encoding.UTF8.GetBytes(skeleton.ReferenceSkeleton.FinalRefBoneInfo[i].Name.Text);
			// The name is written as a ushort byte length followed by raw UTF-8 bytes, not as a
			// BinaryWriter length-prefixed string.
			w.Write((ushort)nameBytes.Length);
			w.Write(nameBytes);
			bool writeTranslation = skeleton.BoneTree[i] == EBoneTranslationRetargetingMode.Animation;
			// The flag byte is 3 when translations follow the rotations and 1 for rotation only.
			w.Write((byte)(writeTranslation ? 3 : 1));
			var quats = new FQuat[frames];
			var trans = new FVector[frames];
			for (var f = 0; f < frames; f++)
			{
				var q = FQuat.Identity;
				var t = FVector.ZeroVector;
				var s = FVector.OneVector;
				// q, t and s start at identity, zero and one before the track fills them for frame
				// f. Scale is read here but never written to the file.
				track.GetBoneTransform(f, frames, ref q, ref t, ref s);
				// Locking replaces bone 0 with its reference pose on every frame, which removes
				// any root motion from the data.
				if (lockRoot && i == 0) { q = refBase[0].Rotation; t = refBase[0].Translation; }
				quats[f] = q;
				trans[f] = t;
			}
			// All rotations are written first as XYZW floats (16 bytes per frame), then, if
			// flagged, all translations as XYZ floats (12 bytes per frame).
			foreach (var q in quats) { w.Write(q.X); w.Write(q.Y); w.Write(q.Z); w.Write(q.W); }
			if (writeTranslation)
				foreach (var p in trans) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
		}
		// authored sync markers, sorted by time (Start == End for markers)
		var windows = seq.GetOrDefault("AuthoredSyncMarkers", Array.Empty<FStructFallback>())
			.Select(m => new Window { Start = m.GetOrDefault("Time", 0f), End = m.GetOrDefault("Time", 0f),
				Name = m.GetOrDefault<FName>("MarkerName").Text })
			.OrderBy(m => m.Start).ToList();
		// Length counts intervals, not frames: 31 frames at 30 fps gives 1 second, and a single
		// frame gives 0.
		return new AnimInfo
		{
			File = rel.Replace('\\', '/'),
			Length = (frames - 1) / fps,
			Fps = fps,
			Frames = frames,
			RootMotion = rootMotion,
			KeepRoot = keepRoot,
			SyncMarkers = windows.Count > 0 ? windows : null,
		};
	}

	// Keeps the body with the largest radius + half length.
	static void KeepLargest(RagdollBody body, ref RagdollBody? best)
	{
		// With radius 10 and length 20 the score is 20. A tie keeps the earlier body.
		if (best == null || body.Radius + body.Length / 2f > best.Radius + best.Length / 2f)
			best = body;
	}

	// Angular limit in degrees for a constraint motion: locked 0, limited its authored degrees, free 180.
	static float LimitDegrees(FStructFallback? limit, string motion, string degrees)
	{
		// The motion is first read as an FName. If that gives "None" or empty, it is read again as
		// a string, defaulting to ACM_Free, which yields 180.
		var mode = limit?.GetOrDefault<FName>(motion).Text ?? "";
		if (mode == "None" || mode == "")
			mode = limit?.GetOrDefault<string?>(motion, null) ?? "ACM_Free";
		if (mode.EndsWith("Locked"))
			return 0f;
		if (mode.EndsWith("Limited"))
			return limit?.GetOrDefault(degrees, 45f) ?? 45f;
		return 180f;
	}

	static float[] VectorOr(FStructFallback inst, string name, float[] fallback)
	{
		if (!inst.TryGetValue(out FVector v, name))
			return fallback;
		return new[] { v.X, v.Y, v.Z };
	}

	static string? ClassText(UStruct cls, string key) => ClassValue<FText>(cls, key)?.Text;

	string? TexturePath(JToken? soft, Action<UObject> queue)
	{
		// The object part after '.' is stripped, so the returned path refers to the package.
		var asset = soft?["AssetPathName"]?.ToString();
		if (string.IsNullOrEmpty(asset) || asset == "None")
			return null;
		var path = asset.Split('.')[0];
		if (provider.TryLoadPackageObject<UTexture2D>($"{path}.{path.Split('/')[^1]}", out var texture))
			queue(texture);
		// The path is returned even when the texture fails to load. "/Game/X/T" becomes
		// "SummerCamp/Content/X/T.png".
		return (path.StartsWith("/Game/") ? "SummerCamp/Content/" + path.Substring("/Game/".Length) : path) + ".png";
	}

	JObject SwapMeshes(JToken? list, Action<UObject> queue)
	{
		var result = new JObject();
		// A missing or non-array list gives an empty object. An entry without SwapName is stored
		// under "", and a repeated name overwrites the earlier one.
		foreach (var entry in list as JArray ?? new JArray())
		{
			var path = entry["SwapMesh"]?["AssetPathName"]?.ToString();
			if (!string.IsNullOrEmpty(path) && path != "None" && provider.TryLoadPackageObject<USkeletalMesh>(path, out var mesh))
				result[entry["SwapName"]?.ToString() ?? ""] = QueueMesh(mesh, queue);
		}
		return result;
	}

	static JToken? RagdollJson(USkeletalMesh mesh)
	{
		// A temporary Info is built only to reuse AddRagdoll. The result is null when AddRagdoll
		// sets no ragdoll.
		var info = new Info();
		AddRagdoll(info, mesh);
		return info.Ragdoll != null ? JToken.FromObject(info.Ragdoll) : null;
	}

	string QueueMesh(USkeletalMesh mesh, Action<UObject> queue)
	{
		queue(mesh);
		return MeshFile(mesh);
	}

	string? StaticMeshPath(JToken? soft, Action<UObject> queue)
	{
		var path = soft?["AssetPathName"]?.ToString();
		if (string.IsNullOrEmpty(path) || path == "None")
			return null;
		// Unlike TexturePath, a reference that fails to load gives null.
		if (!provider.TryLoadPackageObject<UStaticMesh>(path, out var mesh))
			return null;
		queue(mesh);
		return new StaticMeshExporter(mesh).SavePath + ".glb";
	}

	static JToken? SocketJson(USkeletalMesh mesh, string name)
	{
		var info = new Info();
		// Builds every socket on a temporary Info and returns only the one named, or null if that
		// name is absent.
		AddSockets(info, mesh, mesh.Skeleton.Load<USkeleton>());
		return info.Sockets.TryGetValue(name, out var part) ? JToken.FromObject(part) : null;
	}

	string? SkeletalMeshPath(JToken? soft, Action<UObject> queue)
	{
		var path = soft?["AssetPathName"]?.ToString();
		if (string.IsNullOrEmpty(path) || path == "None")
			return null;
		if (!provider.TryLoadPackageObject<USkeletalMesh>(path, out var mesh))
			return null;
		queue(mesh);
		return MeshFile(mesh);
	}

	static JToken PropertiesOf(UObject? obj)
	{
		if (obj == null)
			return new JObject();
		// The object is round-tripped through JSON serialization, keeping only its Properties. A
		// null object or missing Properties gives an empty object.
		return JObject.Parse(JsonConvert.SerializeObject(obj))["Properties"] ?? new JObject();
	}

	// Walks a component tree and records every dynamic camera component once, merging the template
	// with its override.
	static void CollectCameras(FPackageIndex idx, Dictionary<string, UObject> overrides, JObject result)
	{
		// An index that loads nothing ends this branch without visiting its children.
		var node = idx.Load();
		if (node == null)
			return;
		var name = node.GetOrDefault<FName>("InternalVariableName").Text;
		var template = node.GetOrDefault<FPackageIndex?>("ComponentTemplate", null)?.Load();
		// Overrides are keyed by the node's InternalVariableName, and the override's type is
		// checked before the template's.
		var over = overrides.GetValueOrDefault(name);
		// The null check makes the first occurrence of a name win if it appears again deeper in
		// the tree.
		if ((over ?? template)?.ExportType == "ILLDynamicCameraComponent" && result[name] == null)
		{
			var settings = MergedProps(t => t, template, over);
			result[name] = new JObject
			{
				["Settings"] = settings["MovementBasedSettings"] ?? new JArray(),
				["Use2DVelocity"] = settings["bUse2DVelocity"] ?? true,
				["SpringArm"] = MergedProps(t => t.GetOrDefault<FPackageIndex?>("SpringArm", null)?.Load(), template, over),
				["Camera"] = MergedProps(t => t.GetOrDefault<FPackageIndex?>("Camera", null)?.Load(), template, over),
			};
		}
		// Children are walked whether or not this node matched.
		foreach (var child in node.GetOrDefault("ChildNodes", Array.Empty<FPackageIndex>()))
			CollectCameras(child, overrides, result);
	}

	static JObject MergedProps(Func<UObject, UObject?> pick, UObject? template, UObject? over)
	{
		var merged = new JObject();
		// The template is merged first, so override values win, and arrays are replaced whole. For
		// example, template {A:1,B:[1,2]} with override {B:[3]} gives {A:1,B:[3]}.
		foreach (var obj in new[] { template, over })
			if (obj != null && PropertiesOf(pick(obj)) is JObject props)
				merged.Merge(props, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
		return merged;
	}

	// Replaces every object reference by its ObjectName, recursively.
	static JToken FlattenRefs(JToken token) => token switch
	{
		JObject obj when obj["ObjectName"] is { } name => name.DeepClone(),
		JObject obj => new JObject(obj.Properties().Select(p => new JProperty(p.Name, FlattenRefs(p.Value)))),
		JArray arr => new JArray(arr.Select(FlattenRefs)),
		_ => token.DeepClone(),
	};

	/// <summary>
	/// Any object carrying ObjectName collapses to that value, recursing through objects and
	/// arrays. Everything else is deep-cloned, so the input token is never modified.
	/// </summary>
	static JToken StripRefs(JToken token) => token switch
	{
		JObject obj when obj["ObjectName"] is { } name => name.DeepClone(),
		JObject obj => new JObject(obj.Properties().Select(p => new JProperty(p.Name, StripRefs(p.Value)))),
		JArray arr => new JArray(arr.Select(StripRefs)),
		_ => token.DeepClone(),
	};

	public class Part
	{
		public string Name = "";
		public string File = "";
		public string Attach = "";
		public Xform? Transform;
		public Dictionary<string, string>? MaterialMap;
	}
	public class Bone
	{
		public string Name = "";
		public int Parent;
		public Xform Local;
		public string Retarget = "";
	}
	/// <summary>
	/// Length is in seconds. SyncMarkers is null rather than empty when the sequence has no
	/// markers.
	/// </summary>
	public class AnimInfo
	{
		public string File = "";
		public float Length;
		public float Fps;
		public int Frames;
		public bool RootMotion;
		public bool KeepRoot;
		public List<Window>? Windows;
		public float MontageStart;
		public SortedDictionary<string, List<CurveKey>>? Curves;
		public List<Window>? Sections;
		public float? BlendIn;
		public List<Window>? SyncMarkers; // authored sync markers (Start == End)
	}
	public class CurveKey
	{
		public float Time;
		public float Value;
		public string Interp = "";
		public float ArriveTangent;
		public float LeaveTangent;
	}
	/// <summary>
	/// For sync markers Start equals End, both being the marker time.
	/// </summary>
	public class Window
	{
		public float Start;
		public float End;
		public string Name = "";
	}
	public partial class Info
	{
		public Xform MeshTransform;
		public float CapsuleHalfHeight;
		public SortedDictionary<string, float>? Values;
		public SortedDictionary<string, float[]>? Stats;
		public SortedDictionary<string, List<CurveKey>>? Curves;
		public SortedDictionary<string, string>? Sounds;
		public SortedDictionary<string, string>? Names;
		public JObject? Music;
		public JObject? Menu;
		public JObject? BodyParts;
		public List<RagdollBody>? Ragdoll;
		public List<RagdollJoint>? Joints;
		public JObject? Cameras;
		public JObject? CameraShakes;
		public JObject? HairDynamics;
		public List<Outfit>? Outfits;
	}
}
