// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a 4x4 matrix, UE row-vector convention
// (rows 0..2 are the scaled X, Y, Z axes, row 3 holds the translation).
using CUE4Parse.UE4.Assets.Readers;

namespace CUE4Parse.UE4.Objects.Core.Math;

public struct FMatrix
{
    public float[,] M;

    /// <summary>Reads 16 floats, row by row.</summary>
    public FMatrix(FAssetArchive Ar)
    {
        M = new float[4, 4];
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                M[r, c] = Ar.Read<float>();
    }

    /// <summary>
    /// Splits into scale (axis lengths), rotation and translation. A mirrored matrix (negative
    /// determinant) gets its X scale and X axis negated, as UE's FTransform(FMatrix) does.
    /// </summary>
    internal FTransform ToTransform()
    {
        var a = new float[3, 3];
        var s = new float[3];
        for (int r = 0; r < 3; r++)
        {
            s[r] = MathF.Sqrt(M[r, 0] * M[r, 0] + M[r, 1] * M[r, 1] + M[r, 2] * M[r, 2]);
            for (int c = 0; c < 3; c++) a[r, c] = s[r] > 1e-8f ? M[r, c] / s[r] : 0;
        }
        float det = a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
                  - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
                  + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
        if (det < 0)
        {
            s[0] = -s[0];
            for (int c = 0; c < 3; c++) a[0, c] = -a[0, c];
        }
        return new FTransform(ToQuat(a), new FVector(M[3, 0], M[3, 1], M[3, 2]), new FVector(s[0], s[1], s[2]));
    }

    // Row r of a is the rotated axis r, so a[r, c] is the column-vector matrix's entry (c, r).
    static FQuat ToQuat(float[,] a)
    {
        float trace = a[0, 0] + a[1, 1] + a[2, 2];
        FQuat q;
        if (trace > 0)
        {
            float k = 0.5f / MathF.Sqrt(trace + 1);
            q = new FQuat((a[1, 2] - a[2, 1]) * k, (a[2, 0] - a[0, 2]) * k, (a[0, 1] - a[1, 0]) * k, 0.25f / k);
        }
        else if (a[0, 0] > a[1, 1] && a[0, 0] > a[2, 2])
        {
            float k = 0.5f / MathF.Sqrt(1 + a[0, 0] - a[1, 1] - a[2, 2]);
            q = new FQuat(0.25f / k, (a[1, 0] + a[0, 1]) * k, (a[2, 0] + a[0, 2]) * k, (a[1, 2] - a[2, 1]) * k);
        }
        else if (a[1, 1] > a[2, 2])
        {
            float k = 0.5f / MathF.Sqrt(1 + a[1, 1] - a[0, 0] - a[2, 2]);
            q = new FQuat((a[1, 0] + a[0, 1]) * k, 0.25f / k, (a[2, 1] + a[1, 2]) * k, (a[2, 0] - a[0, 2]) * k);
        }
        else
        {
            float k = 0.5f / MathF.Sqrt(1 + a[2, 2] - a[0, 0] - a[1, 1]);
            q = new FQuat((a[2, 0] + a[0, 2]) * k, (a[2, 1] + a[1, 2]) * k, 0.25f / k, (a[0, 1] - a[1, 0]) * k);
        }
        float n = MathF.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
        return new FQuat(q.X / n, q.Y / n, q.Z / n, q.W / n);
    }
}
