// Part of the CUE4Parse stand-in (stubs/CUE4Parse): sounds (their audio is the dump's Format and Data).
namespace CUE4Parse.UE4.Assets.Exports.Sound;

public class USoundWave : UObject { }

public class USoundCue : UObject { }
