/*
 * Plain data classes that make up the JSON layout of a map. A LevelLayout root holds the level
 * names, static-mesh placements, actors, landscapes and an optional sky object. Placements and
 * actors each carry an Xform of translation, rotation and scale arrays. A placement may add
 * per-instance Xforms, a spline and a material name map.
 */
using Newtonsoft.Json.Linq;
using System.Text.Json.Serialization;

internal class MaterialInfo
{
    public string File = "";
    public string Blend = "";
    public bool TwoSided;
    public string Master = "";
    public SortedDictionary<string, float> Scalars = new();
    public SortedDictionary<string, float[]> Vectors = new();
    public SortedDictionary<string, bool> Switches = new();
    public SortedDictionary<string, string> Textures = new();
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LandscapeMaterial? Landscape;
}

internal class LandscapeMaterial
{
    public float MappingScale = 1.0f;
    public List<LandscapeLayer> Layers = new();
}

internal class LandscapeLayer
{
    public string Name = "";
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Diffuse;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Normal;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Rma;
}

internal class Xform
{
    /// <summary>
    /// Empty by default; per the Units text on LevelLayout, T is in centimetres and R is a
    /// quaternion in x,y,z,w order.
    /// </summary>
    public float[] T = System.Array.Empty<float>(), R = System.Array.Empty<float>(), S = System.Array.Empty<float>();
}

internal class Placement
{
    public string Level = "", Component = "", Mesh = "", File = "";
    public bool Hidden;
    /// <summary>
    /// Every collision flag starts as true, so a placement that never sets them is marked as
    /// blocking all five channels.
    /// </summary>
    public bool BlocksPawn = true, BlocksCamera = true, BlocksWorldDynamic = true, BlocksVehicle = true, BlocksVisibility = true;
    public string[] Materials = System.Array.Empty<string>();
    /// <summary>
    /// Maps the mesh's own material name to the override that replaces it, as built by
    /// MeshMaterials.OverrideMap; null when no slot is overridden.
    /// </summary>
    public Dictionary<string, string>? MaterialMap;
    public Xform Transform;
    public List<Xform>? Instances;
    public JObject? Spline;
    public int CullDistance;
    public bool CastShadow = true;
}

internal class ActorInfo
{
    public string Level = "", Name = "", Class = "";
    public Xform Transform;
    public string? AttachParent, AttachSocket;
    public Newtonsoft.Json.Linq.JObject? Props;
    /// <summary>
    /// Kept as raw JObjects, so their shape is whatever the serializer produced for each component.
    /// </summary>
    public List<Newtonsoft.Json.Linq.JObject>? Components;
    public List<float[]>? Hulls;
    public bool HullsBlockPawn = true, HullsBlockCamera = true, HullsBlockWorldDynamic = true, HullsBlockVehicle = true;
    // World-space AABB of the brush body's convex vertices (mins.xyz,maxs.xyz).
    public float[]? Bounds;
}

internal class LandscapeInfo
{
    public string Level = "", Actor = "";
    public string File = "";
}

internal class LevelLayout
{
    public int Format = 1;
    public string Map = "";
    /// <summary>
    /// Fixed text describing the axes, units and quaternion order that every Xform in the layout
    /// uses.
    /// </summary>
    public string Units = "unreal: centimetres, X forward, Y right, Z up; rotations are quaternions (x,y,z,w)";
    public List<string> Levels = new();
    public List<Placement> Placements = new();
    public List<ActorInfo> Actors = new();
    public List<LandscapeInfo> Landscapes = new();
    public Newtonsoft.Json.Linq.JObject? Sky;
}
