/*
 * Immutable record bundling a weapon's mesh, damage, grab kill, idle, and its light and heavy
 * Attack records.
 */
using CUE4Parse.UE4.Assets.Exports.StaticMesh;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Stuck stays an untyped JSON object.
/// </summary>
record Weapon(string Class, string Name, string Image, UStaticMesh Mesh, float Damage, string DefaultGrabKill, Attack Light, Attack Heavy, string CombatIdle,
	JObject Stuck);
