// Part of the CUE4Parse stand-in (stubs/CUE4Parse): curve keys.
namespace CUE4Parse.UE4.Objects.Engine.Curves;

public enum ERichCurveInterpMode { RCIM_Linear, RCIM_Constant, RCIM_Cubic, RCIM_None }

public struct FRichCurveKey
{
    public ERichCurveInterpMode InterpMode;
    public float Time;
    public float Value;
    public float ArriveTangent;
    public float LeaveTangent;
}
