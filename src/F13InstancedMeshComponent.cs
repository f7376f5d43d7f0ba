using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Component.StaticMesh;
using CUE4Parse.UE4.Assets.Readers;
using CUE4Parse.UE4.Objects.Core.Math;

// F13's UInstancedStaticMeshComponent appends its per-instance data as an element size and
// count followed by the elements (at least 64 bytes each, starting with the transform).
// Read the transform of each instance, skip the rest of each element, and push the
// deserializer to the end of the export so serialization continues.
internal class F13InstancedMeshComponent : UStaticMeshComponent
{
    public List<FInstancedStaticMeshInstanceData> Instances = new();

    public override void Deserialize(FAssetArchive Ar, long validPos)
    {
        base.Deserialize(Ar, validPos);

        int size = Ar.Read<int>();
        int count = Ar.Read<int>();
        // The whole array is checked before any read. The long cast keeps size*count from
        // overflowing; for example, size 80 and count 10 need 800 bytes before validPos.
        if (size < 64 || count < 0 || Ar.Position + (long)size * count > validPos)
            throw new System.IO.InvalidDataException($"unexpected instance array: size {size}, count {count}");

        for (int i = 0; i < count; i++)
        {
            long start = Ar.Position;
            Instances.Add(new FInstancedStaticMeshInstanceData(new FMatrix(Ar)));
            // Seeking by element size skips each element's data after the transform, whatever
            // FMatrix consumed.
            Ar.Position = start + size;
        }

        // Any trailing bytes are skipped so the next export starts in the right place.
        Ar.Position = validPos;
    }
}
