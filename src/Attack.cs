/// <summary>
/// Immutable record holding an attack's montage, take, recoil and impact names, with their take
/// arrays.
/// </summary>
record Attack(string Montage, string Take, string Recoil, string[] RecoilTakes, string Impact, string[] ImpactTakes);
