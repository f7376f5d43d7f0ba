// Part of the CUE4Parse stand-in (stubs/CUE4Parse): Euler angles in degrees, UE convention.
namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FRotator
{
    public float Pitch, Yaw, Roll;

    public static readonly FRotator ZeroRotator = new(0, 0, 0);

    public FRotator(float pitch, float yaw, float roll) { Pitch = pitch; Yaw = yaw; Roll = roll; }

    /// <summary>
    /// Roll first, then pitch, then yaw. Positive yaw turns +X toward +Y (about Z), positive pitch
    /// turns +X toward +Z (about -Y), positive roll turns +Y toward -Z (about -X).
    /// </summary>
    public FQuat Quaternion()
    {
        const float halfRad = MathF.PI / 360f;
        var (sp, cp) = MathF.SinCos(Pitch * halfRad);
        var (sy, cy) = MathF.SinCos(Yaw * halfRad);
        var (sr, cr) = MathF.SinCos(Roll * halfRad);
        return new FQuat(0, 0, sy, cy) * new FQuat(0, -sp, 0, cp) * new FQuat(-sr, 0, 0, cr);
    }
}
