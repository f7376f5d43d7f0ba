// Part of the CUE4Parse stand-in (stubs/CUE4Parse): animations, montages and skeletons.
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets.Exports.Animation;

public class UAnimSequenceBase : UObject
{
    public float RateScale => GetOrDefault("RateScale", 1f);
    public float SequenceLength => GetOrDefault("SequenceLength", 0f);
}

/// <summary>
/// Declares no members in this stub, unlike CUE4Parse's UAnimSequence, which holds the sequence's
/// own data such as its compressed tracks.
/// </summary>
public class UAnimSequence : UAnimSequenceBase { }

public class UAnimMontage : UAnimSequenceBase
{
    FSlotAnimationTrack[] _slotAnimTracks;
    public FSlotAnimationTrack[] SlotAnimTracks => _slotAnimTracks ??= GetOrDefault<FSlotAnimationTrack[]>("SlotAnimTracks");
}

public class FSlotAnimationTrack
{
    public FAnimTrack AnimTrack = new();
}

public class FAnimTrack
{
    public FAnimSegment[] AnimSegments;
}

public class FAnimSegment
{
    public FPackageIndex AnimReference = new();
    public float StartPos;
    public float AnimStartTime;
    public float AnimEndTime;
    public float AnimPlayRate = 1;
    public int LoopingCount = 1;
}

public enum EBoneTranslationRetargetingMode { Animation, Skeleton, AnimationScaled, AnimationRelative, OrientAndScale }

public class USkeleton : UObject
{
    FReferenceSkeleton _referenceSkeleton;
    public FReferenceSkeleton ReferenceSkeleton => _referenceSkeleton ??= FReferenceSkeleton.Read(Json["ReferenceSkeleton"], Pkg);

    /// <summary>Each bone's TranslationRetargetingMode, in bone order.</summary>
    public EBoneTranslationRetargetingMode[] BoneTree => GetOrDefault("BoneTree", Array.Empty<FStructFallback>())
        .Select(b => b?.GetOrDefault("TranslationRetargetingMode", EBoneTranslationRetargetingMode.Animation) ?? default).ToArray();
}

public struct FMeshBoneInfo
{
    public FName Name;
    public int ParentIndex;
}

/// <summary>From the typed key {"Bones": [{"Name", "ParentIndex"}], "Poses": [{"Rotation", "Translation", "Scale3D"}]}.</summary>
public class FReferenceSkeleton
{
    public FMeshBoneInfo[] FinalRefBoneInfo = [];
    public FTransform[] FinalRefBonePose = [];
    public Dictionary<string, int> FinalNameToIndexMap = new(StringComparer.OrdinalIgnoreCase);

    internal static FReferenceSkeleton Read(JToken json, Package pkg)
    {
        var r = new FReferenceSkeleton();
        if (PropertyConverter.TryConvert(json?["Bones"], typeof(FMeshBoneInfo[]), pkg, out var bones)) r.FinalRefBoneInfo = (FMeshBoneInfo[])bones;
        if (PropertyConverter.TryConvert(json?["Poses"], typeof(FTransform[]), pkg, out var poses)) r.FinalRefBonePose = (FTransform[])poses;
        for (int i = 0; i < r.FinalRefBoneInfo.Length; i++) r.FinalNameToIndexMap.TryAdd(r.FinalRefBoneInfo[i].Name.Text, i);
        return r;
    }
}
