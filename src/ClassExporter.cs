/*
 * Turns Unreal class objects into JSON records in Classes, keyed by class name. Add and AddNative
 * queue classes under one case-insensitive seen set, and Run drains that queue through
 * Describe(UClass). Describe walks the SuperStruct chain and merges class-default-object
 * properties from base to derived. For blueprint-generated classes it also builds a component list
 * from CDO exports, inheritable-component overrides and construction-script nodes, and describes
 * each node with Describe(UObject, ...). That method hands meshes to the queueMesh callback and
 * can Add further referenced classes, so Run keeps looping until no new class is pending.
 */
using System.Text.RegularExpressions;
using CUE4Parse.FileProvider;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Exports.Animation;
using CUE4Parse.UE4.Assets.Exports.Component;
using CUE4Parse.UE4.Assets.Exports.Component.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.Component.StaticMesh;
using CUE4Parse.UE4.Assets.Exports.Engine;
using CUE4Parse.UE4.Assets.Exports.SkeletalMesh;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Assets.Objects;
using CUE4Parse.UE4.Objects.Core.Math;
using CUE4Parse.UE4.Objects.UObject;
using CUE4Parse.UE4.Objects.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Full gameplay-class export: kismet classes walked through SuperStruct, CDO property
/// merge, SCS component trees (override templates included), mesh/collision per node.
/// </summary>
class ClassExporter
{
    /// <summary>
    /// queueMesh is invoked for each static or skeletal mesh encountered; meshFile maps the same
    /// mesh object to the string stored under the various "Mesh"/"File" keys, and a null result is
    /// stored as-is.
    /// </summary>
    private Action<UObject> queueMesh;
    private Func<UObject, string?> meshFile;

    /// <summary>
    /// Holds both full exports and native stubs; keys compare case-insensitively, so names
    /// differing only in case share one entry.
    /// </summary>
    public readonly SortedDictionary<string, JObject> Classes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// pending feeds Run; seen is shared by both Add overloads and AddNative, so a name first
    /// recorded as native is never exported fully later, and the reverse also holds.
    /// </summary>
    private readonly Queue<UObject> pending = new();
    private readonly HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);

    public ClassExporter(DefaultFileProvider provider, Action<UObject> queueMesh, Func<UObject, string?> meshFile)
    {
        this.queueMesh = queueMesh;
        this.meshFile = meshFile;
    }

    /// <summary>
    /// Only UClass instances are queued; null or any other object is silently ignored.
    /// </summary>
    public void Add(UObject? cls)
    {
        if (cls is UClass uc && seen.Add(uc.Name))
            pending.Enqueue(uc);
    }

    /// <summary>
    /// Native entries are written at once and never pass through Describe.
    /// </summary>
    public void AddNative(string name)
    {
        if (seen.Add(name)) Classes[name] = new() { ["Name"] = name, ["Native"] = name };
    }

    /// <summary>Queues a class reference: full export when it resolves to one, native
    /// passthrough otherwise; unresolved blueprint classes (<c>_C</c>) are skipped.</summary>
    public void Add(FPackageIndex? index)
    {
        if (index is null || index.IsNull) return;
        UObject? loaded = null;
        // A failed load leaves loaded null, so the reference falls through to the name-based
        // native path below.
        try { loaded = index.Load(); } catch { }
        if (loaded is UClass) { Add(loaded); return; }
        // Empty names and unresolved names ending in "_C" produce no entry at all.
        if (!index.Name.EndsWith("_C") && index.Name.Length > 0) AddNative(index.Name);
    }

    /// <summary>
    /// Describe can call Add while running, which enqueues more classes; the loop only ends once
    /// those are drained too.
    /// </summary>
    public void Run()
    {
        while (pending.Count > 0)
        {
            var cls = pending.Dequeue();
            // On an exception the class gets no Classes entry, but its name stays in seen, so it
            // is never retried.
            try { Classes[cls.Name] = Describe((UClass)cls); }
            catch (Exception ex) { Console.WriteLine($"  class {cls.Name}: {ex.Message}"); }
        }
    }

    JObject Describe(UClass cls)
    {
        var o = new JObject { ["Name"] = cls.Name, ["Path"] = cls.GetPathName() };
        // chain receives cls followed by each blueprint-generated ancestor. For B_C → A_C → Actor,
        // chain becomes [B_C, A_C], Supers becomes ["A_C"] and Native becomes "Actor"; the walk
        // stops at the first super that does not load as a UBlueprintGeneratedClass.
        var chain = new List<UClass>();   // most-derived first while walking
        JArray supers = new();
        for (UClass? c = cls; c is not null;)
        {
            chain.Add(c);
            var s = c.SuperStruct;
            if (s is null || s.IsNull) break;
            UObject? sObj = null;
            try { sObj = s.Load(); } catch { }
            if (sObj is UBlueprintGeneratedClass bp)
            {
                supers.Add(bp.Name);
                c = bp;
            }
            else
            {
                o["Native"] = s.Name;
                break;
            }
        }
        // For a non-blueprint class this replaces the super name set in the loop, so Native names
        // the class itself.
        if (cls is not UBlueprintGeneratedClass) o["Native"] = cls.Name;
        o["Supers"] = supers;

        // CDO property merge, base → derived
        var props = new JObject();
        // Iterates from the base class to the most-derived class, so derived values overwrite base
        // ones; the merge is per top-level property, so a derived struct replaces the whole base
        // struct value.
        for (int i = chain.Count - 1; i >= 0; i--)
        {
            var cdo = Load(chain[i].ClassDefaultObject);
            if (cdo is not null)
                Merge(props, Sanitize(PropsOf(cdo)));

            // destruction meshes referenced by the CDO
            foreach (var key in new[]
            { "LightDestructionMesh", "MediumDestructionMesh", "HeavyDestructionMesh",
              "LightDestructionInsideMesh", "MediumDestructionInsideMesh", "HeavyDestructionInsideMesh",
              "LightDestructionOutsideMesh", "MediumDestructionOutsideMesh", "HeavyDestructionOutsideMesh" })
                    if (cdo is not null && Load(cdo.GetOrDefault<FPackageIndex?>(key)) is USkeletalMesh dm)
                    {
                        // Each destruction key that loads as a skeletal mesh is queued and its
                        // file stored as key + "File"; a more-derived CDO referencing the same key
                        // overwrites the entry.
                        queueMesh(dm); props[key + "File"] = meshFile(dm);
                    }
        }

        o["Props"] = props;

        // Native classes have no SCS data to read, so only their merged properties are emitted.
        if (cls is not UBlueprintGeneratedClass)
            return o;   // native classes: props only

        // Component tree
        o["Components"] = Components(cls, chain);
        return o;
    }

    /// <summary>
    /// Components keep first-insertion order: CDO exports come first, then SCS nodes of the
    /// most-derived blueprint. Because add ignores repeated names, the first source to register a
    /// name fixes its template and parent.
    /// </summary>
    JArray Components(UClass cls, List<UClass> chain)
    {
        var comps = new Dictionary<string, Comp>(StringComparer.OrdinalIgnoreCase);
        var order = new List<string>();
        string? root = null;

        void add(string name, UObject t, string? parent)
        {
            if (comps.ContainsKey(name)) return;
            comps[name] = new Comp(name, t, parent); order.Add(name);
        }

        // 1) CDO: RootComponent + every component export outered to the CDO
        if (Load(cls.ClassDefaultObject) is UObject cdo)
        {
            // root is taken from the name of the CDO's RootComponent reference and may name a
            // component that was never added.
            root = cdo.GetOrDefault<FPackageIndex?>("RootComponent")?.Name;
            // Scans every export in the CDO's package whose outer has the CDO's name; AttachParent
            // supplies the parent name, or null.
            foreach (var ex in cdo.Owner!.GetExports())
                if (ex.Outer?.Name.Text == cdo.Name && IsComponent(ex))
                    add(ex.Name, ex, ex.GetOrDefault<FPackageIndex?>("AttachParent")?.Name);
        }

        // 2) SCS overrides (name → replacement template) anywhere in the chain
        var overrides = new Dictionary<string, UObject>(StringComparer.OrdinalIgnoreCase);
        // chain is most-derived first and TryAdd keeps the first entry, so the most-derived
        // blueprint's override wins for each variable name.
        foreach (var bp in chain.OfType<UBlueprintGeneratedClass>())
        {
            if (Load(bp.InheritableComponentHandler)?
                    .GetOrDefault<FStructFallback[]>("Records", []) is { } recs)
                foreach (var r in recs)
                {
                    var key = r.GetOrDefault<FStructFallback?>("ComponentKey");
                    var nm = key?.GetOrDefault<FName>("SCSVariableName").Text;
                    var tmpl = Load(r.GetOrDefault<FPackageIndex?>("ComponentTemplate"));
                    if (nm is not null && tmpl is not null) overrides.TryAdd(nm, tmpl);
                }
        }

        // 3) SCS nodes of each blueprint in the chain, most-derived first
        foreach (var bp in chain.OfType<UBlueprintGeneratedClass>())
        {
            // visited is recreated for each blueprint and tracks node object names, so one
            // blueprint's walk cannot block another's.
            if (Load(bp.SimpleConstructionScript) is not UObject scs) continue;
            var rootNodes = scs.GetOrDefault<FPackageIndex[]>("RootNodes", []).ToList();
            // DefaultSceneRootNode is walked after RootNodes, so explicit root nodes claim their
            // names first.
            if (scs.GetOrDefault<FPackageIndex?>("DefaultSceneRootNode") is { } dsr && !dsr.IsNull)
                rootNodes.Add(dsr);
            var visited = new HashSet<string>();
            foreach (var idx in rootNodes)
                Walk(idx, null);

            // Children receive the parent variable name from the caller. Root nodes fall back to
            // ParentComponentOrVariableName, ignoring empty or "None", which lets a child
            // blueprint's node attach to a component declared higher in the chain.
            void Walk(FPackageIndex idx, string? parent)
            {
                var n = Load(idx);
                if (n is null || !visited.Add(n.Name)) return;
                var varName = n.GetOrDefault<FName>("InternalVariableName").Text;
                // An override template replaces the node's own ComponentTemplate.
                var tmpl = overrides.GetValueOrDefault(varName) ?? Load(n.GetOrDefault<FPackageIndex?>("ComponentTemplate"));
                parent ??= n.GetOrDefault<FName>("ParentComponentOrVariableName").Text is { Length: > 0 } p && p != "None" ? p : null;
                // A node without a template is not added, but its children are still walked and
                // name it as their parent.
                if (tmpl is not null) add(varName, tmpl, parent);
                foreach (var child in n.GetOrDefault<FPackageIndex[]>("ChildNodes", []))
                    Walk(child, varName);
            }
        }

        // Default root = first scene component without a parent
        root ??= order.FirstOrDefault(n => comps[n].Parent is null && IsScene(comps[n].Template));

        // ---- transforms composed through the parent chain; the root itself is identity
        var local = new Dictionary<string, FTransform>(StringComparer.OrdinalIgnoreCase);
        // Memoized. The root is identity, and any other component composes rel * parent, so each
        // Local is relative to the root, not to the actor. Example: child relative (0,0,50) under
        // the root yields Local T=(0,0,50), whatever the root's own offset. Recursion deeper than
        // 32 returns identity, which ends parent-name cycles. Components whose parent is unknown
        // keep just their relative transform.
        FTransform LocalOf(string name, int depth = 0)
        {
            if (local.TryGetValue(name, out var l)) return l;
            var c = comps[name];
            var rel = Relative(c.Template);   // missing relative properties default to identity
            FTransform world;
            if (name.Equals(root, StringComparison.OrdinalIgnoreCase) || depth > 32)
                world = FTransform.Identity;
            else if (c.Parent is not null && comps.ContainsKey(c.Parent))
                world = rel * LocalOf(c.Parent, depth + 1);
            else if (root is not null && comps.ContainsKey(root)) // orphan → under root
                world = rel;
            else
                world = rel;
            return local[name] = world;
        }

        var jarr = new JArray();
        foreach (var name in order)
        {
            var c = comps[name];
            var node = Describe(c.Template, name, c.Parent);
            if (node is null) continue;
            // Only scene-like components get a Local transform.
            if (IsScene(c.Template))
                node["Local"] = Xf(LocalOf(name));
            if (name.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                node["Root"] = true;
                // The root's own relative transform is exported here, because its Local is always
                // identity.
                node["RootRelative"] = Xf(Relative(c.Template));
            }
            jarr.Add(node);
        }
        return jarr;
    }

    public JObject? Describe(UObject t, string name, string? parent)
    {
        // ExportType drives the shape defaults and spacer-capsule checks in the generic branch as
        // text matches.
        var type = t.ExportType;
        var o = new JObject { ["Name"] = name, ["Type"] = type };
        if (parent is not null) o["Parent"] = parent;

        switch (t)
        {
            case UStaticMeshComponent:
                var sm = Load(t.GetOrDefault<FPackageIndex?>("StaticMesh")) as UStaticMesh;
                if (sm is not null)
                {
                    queueMesh(sm);
                    o["Mesh"] = meshFile(sm);
                }
                // One entry per override slot in slot order; empty slots serialize as null, so
                // indices line up with material slots.
                o["Materials"] = new JArray(t.GetOrDefault<FPackageIndex[]>("OverrideMaterials", [])
                    .Select(m => m?.ResolvedObject?.GetPathName(true)));
                if (sm is not null)
                    if (MeshMaterials.OverrideMap(sm, t.GetOrDefault<FPackageIndex[]>("OverrideMaterials", []), queueMesh) is { } ovm)
                        o["MaterialMap"] = JObject.FromObject(ovm);   // name -> resolved material path
                // Hidden when bHiddenInGame is set or bVisible is false; bVisible defaults to true
                // when absent.
                o["Hidden"] = t.GetOrDefault<bool>("bHiddenInGame") || !t.GetOrDefault("bVisible", true);
                // "BlockAll" is passed to the Collision helpers as the profile assumed for static
                // meshes.
                o["BlocksPawn"] = Collision.BlocksPawn(t, "BlockAll");
                o["BlocksCamera"] = Collision.BlocksCamera(t, "BlockAll");
                o["BlocksWorldDynamic"] = Collision.BlocksWorldDynamic(t, "BlockAll");
                o["QueriedByWorldDynamic"] = Collision.QueriedByWorldDynamic(t, "BlockAll");
                break;

            case USkeletalMeshComponent _:
            // Destructible components are matched by export type name and handled like skeletal
            // meshes.
            case UObject when type == "DestructibleComponent":
                if (Load(t.GetOrDefault<FPackageIndex?>("SkeletalMesh")) is USkeletalMesh skm)
                {
                    queueMesh(skm);
                    o["Mesh"] = meshFile(skm);
                }
                if (Load(t.GetOrDefault<FPackageIndex?>("SkeletalMesh")) is USkeletalMesh skmAttach)
                {
                    var sockets = Sockets(skmAttach);
                    // Sockets and SocketBones are written only when at least one socket exists.
                    if (sockets is not null && sockets.Count > 0)
                    {
                        o["Sockets"] = sockets;
                        o["SocketBones"] = SocketBones(skmAttach);
                    }
                }
                //  root body from the physics asset: first box of the body on the mesh's first bone
                if (Load(t.GetOrDefault<FPackageIndex?>("SkeletalMesh")) is USkeletalMesh skmPhys
                    && RootBody(skmPhys) is { } rootBody)
                    o["RootBody"] = rootBody;
                if (Load(t.GetOrDefault<FPackageIndex?>("SkeletalMesh")) is USkeletalMesh skmBP)
                    o["BonePositions"] = BonePositions(skmBP);
                o["Hidden"] = t.GetOrDefault<bool>("bHiddenInGame") || !t.GetOrDefault("bVisible", true);
                break;

            default:
                // generic: sanitized template-chain properties + collision + class references
                var props = new JObject();
                var chain = new List<UObject>();
                { UObject? c = t; while (c is not null && chain.Count < 16) { chain.Add(c); c = c.Template?.Load(); } }
                for (int i = chain.Count - 1; i >= 0; i--)
                    Merge(props, Sanitize(PropsOf(chain[i])));
                // These keys are removed because attachment and transform are already carried by
                // Parent and Local.
                foreach (var k in new[] { "AttachParent", "RelativeLocation", "RelativeRotation", "RelativeScale3D", "CreationMethod", "bNetAddressable" })
                    props.Remove(k);
                // default shape dimensions when the export omits them
                if (type.Contains("SphereComponent", StringComparison.Ordinal) && props["SphereRadius"] is null)
                    props["SphereRadius"] = 32f;
                if (type.Contains("BoxComponent", StringComparison.Ordinal) && props["BoxExtent"] is null)
                    props["BoxExtent"] = new JObject { ["X"] = 32f, ["Y"] = 32f, ["Z"] = 32f };
                if (type.Contains("CapsuleComponent", StringComparison.Ordinal))
                {
                    if (props["CapsuleRadius"] is null) props["CapsuleRadius"] = 22f;
                    if (props["CapsuleHalfHeight"] is null) props["CapsuleHalfHeight"] = 44f;
                }
                // blocking hull; spacer capsules get none
                if (!type.Contains("SpacerCapsule", StringComparison.Ordinal))
                {
                    // A blocking hull needs a shape and pawn blocking, judged against
                    // "OverlapAllDynamic" as the assumed profile; components whose type contains
                    // "SpacerCapsule" never get one.
                    if (Collision.ShapeComponent(t, FVector.OneVector) is { } hull && Collision.BlocksPawn(t, "OverlapAllDynamic"))
                    {
                        o["Hull"] = new JArray(hull);
                        o["HullBlocksCamera"] = Collision.BlocksCamera(t, "OverlapAllDynamic");
                        o["HullBlocksWorldDynamic"] = Collision.BlocksWorldDynamic(t, "OverlapAllDynamic");
                        o["HullBlocksVisibility"] = Collision.BlocksVisibility(t, "OverlapAllDynamic");
                    }
                }
                // The query hull is independent of the blocking hull above and is also computed
                // for spacer capsules.
                if (Collision.ShapeComponent(t, FVector.OneVector) is { } qhull && Collision.QueriedByWorldDynamic(t, "OverlapAllDynamic"))   // query hull
                    o["QueryHull"] = new JArray(qhull);
                // These Add calls feed Run's queue, so referenced actor classes get exported in
                // the same Run.
                foreach (var act in t.GetOrDefault<FPackageIndex[]>("ActorList", []))
                    Add(act);
                Add(t.GetOrDefault<FPackageIndex?>("ChildActorClass"));
                foreach (var pc in t.GetOrDefault<FPackageIndex[]>("RequiredPartClasses", []))
                    Add(pc);
                // Props is omitted when sanitizing and removals leave nothing.
                if (props.Count > 0) o["Props"] = props;
                break;
        }
        return o;
    }

    /// <summary>
    /// The root body from the skeletal mesh's PhysicsAsset: the first body whose BoneName is
    /// the mesh's first reference bone; center, rotation and size come from that body's first
    /// box. No matching body or no box -> null.
    /// </summary>
    static JObject? RootBody(USkeletalMesh mesh)
    {
        if (mesh.GetOrDefault<FPackageIndex?>("PhysicsAsset")?.Load() is not UObject pa) return null;
        // Matching uses the name of the first entry in the final reference bone list.
        string bone = mesh.ReferenceSkeleton.FinalRefBoneInfo.FirstOrDefault().Name.Text;
        foreach (var b in pa.GetOrDefault<FPackageIndex[]>("SkeletalBodySetups", [])
            .Select(x => x?.Load()).OfType<UObject>())
        {
            // The first body on that bone decides the result: if it has no box, null is returned
            // without checking later bodies.
            if (b.GetOrDefault<FName>("BoneName").Text != bone) continue;
            var first = b.GetOrDefault<FStructFallback?>("AggGeom")?.GetOrDefault<FStructFallback[]>("BoxElems", [])
                .FirstOrDefault();
            if (first is null) return null;
            // Absent Center or Rotation fields fall back to zero; Size reads the box's X, Y, Z
            // fields.
            var center = first.GetOrDefault("Center", FVector.ZeroVector);
            var rot = first.GetOrDefault("Rotation", FRotator.ZeroRotator);
            return new JObject
            {
                ["Center"] = new JArray(center.X, center.Y, center.Z),
                ["Rotation"] = new JArray(rot.Pitch, rot.Yaw, rot.Roll),
                ["Size"] = new JArray(
                    first.GetOrDefault<float>("X"),
                    first.GetOrDefault<float>("Y"),
                    first.GetOrDefault<float>("Z")),
            };
        }
        return null;
    }

    /// <summary>
    /// Component-space bone positions. Example: root translation (0,0,10) and child local (0,5,0)
    /// with no rotation give the child (0,5,10). A bone whose parent index is not earlier in the
    /// list is treated as a root, and a repeated bone name overwrites the earlier entry.
    /// </summary>
    static JObject BonePositions(USkeletalMesh mesh)
    {
        var bones = mesh.ReferenceSkeleton.FinalRefBoneInfo;
        var pose = mesh.ReferenceSkeleton.FinalRefBonePose;
        var world = new FTransform[bones.Length];
        var o = new JObject();
        for (int i = 0; i < bones.Length; i++)
        {
            int p = bones[i].ParentIndex;
            world[i] = p >= 0 && p < i ? pose[i] * world[p] : pose[i];
            var t = world[i].Translation;
            o[bones[i].Name.Text] = new JArray(t.X, t.Y, t.Z);
        }
        return o;
    }

    static JObject Sockets(USkeletalMesh mesh)
    {
        // socket name → socket transform composed up the bone chain of its BoneName
        var skel = mesh.Skeleton.Load<USkeleton>();
        var bones = mesh.ReferenceSkeleton.FinalRefBoneInfo;
        var pose = mesh.ReferenceSkeleton.FinalRefBonePose;
        var o = new JObject();
        // Skeleton sockets come before mesh sockets, so a mesh socket with the same SocketName
        // overwrites the skeleton's entry.
        foreach (var s in (skel?.GetOrDefault<FPackageIndex[]>("Sockets", []) ?? [])
            .Concat(mesh.GetOrDefault<FPackageIndex[]>("Sockets", [])).Select(s => s.Load()))
        {
            if (s is null) continue;
            var bone = s.GetOrDefault<FName>("BoneName").Text;
            // An unknown BoneName gives -1, which skips the loop below and leaves the transform
            // socket-local.
            int b = Array.FindIndex(bones, bi => bi.Name.Text == bone);
            var rel = new FTransform(
                s.GetOrDefault<FRotator>("RelativeRotation").Quaternion(),
                s.GetOrDefault<FVector>("RelativeLocation"),
                s.GetOrDefault("RelativeScale", FVector.OneVector));
            // Multiplying by each bone's reference pose while walking to the root turns the socket
            // transform into component space.
            while (b >= 0) { rel *= pose[b]; b = bones[b].ParentIndex; }
            o[s.GetOrDefault<FName>("SocketName").Text] = Xf(rel);
        }
        return o;
    }

    /// <summary>socket name → the socket's own relative transform, with its BoneName
    /// added as "Bone".</summary>
    static JObject SocketBones(USkeletalMesh mesh)
    {
        var skel = mesh.Skeleton.Load<USkeleton>();
        var o = new JObject();
        // Same source order and overwrite rule as Sockets, but transforms stay local to the
        // socket's bone.
        foreach (var s in (skel?.GetOrDefault<FPackageIndex[]>("Sockets", []) ?? [])
            .Concat(mesh.GetOrDefault<FPackageIndex[]>("Sockets", [])).Select(s => s.Load()))
        {
            if (s is null) continue;
            var rel = new FTransform(
                s.GetOrDefault<FRotator>("RelativeRotation").Quaternion(),
                s.GetOrDefault<FVector>("RelativeLocation"),
                s.GetOrDefault("RelativeScale", FVector.OneVector));
            var xf = Xf(rel);
            xf["Bone"] = s.GetOrDefault<FName>("BoneName").Text;
            o[s.GetOrDefault<FName>("SocketName").Text] = xf;
        }
        return o;
    }

    /// <summary>
    /// Template is the object described for the node; Parent is a component name that may not be
    /// present among the collected components.
    /// </summary>
    record Comp(string Name, UObject Template, string? Parent);

    /// <summary>Component exports: *Component types, actor components and spline cameras.</summary>
    static bool IsComponent(UObject e) => e.ExportType.EndsWith("Component")
        || e is UActorComponent || e.ExportType == "SCSplineCamera";

    /// <summary>
    /// Heuristic: any USceneComponent, anything with an AttachParent, any type ending in
    /// "Component" whose name lacks "Movement" and "Inventory", or SCSplineCamera.
    /// </summary>
    static bool IsScene(UObject e) => e is USceneComponent
        || e.GetOrDefault<FPackageIndex?>("AttachParent") is not null
        || (e.ExportType.EndsWith("Component")
            && !e.ExportType.Contains("Movement") && !e.ExportType.Contains("Inventory"))
        || e.ExportType == "SCSplineCamera";

    /// <summary>RelativeLocation/Rotation/Scale3D from a component export.</summary>
    public static FTransform Relative(UObject t)
    {
        // Missing properties give zero location, zero rotation and unit scale, which is an
        // identity transform.
        var loc = t.GetOrDefault("RelativeLocation", FVector.ZeroVector);
        var rot = t.GetOrDefault("RelativeRotation", FRotator.ZeroRotator);
        var scl = t.GetOrDefault("RelativeScale3D", FVector.OneVector);
        return new FTransform(rot.Quaternion(), loc, scl);
    }

    /// <summary>
    /// Rotation is written as a quaternion in X, Y, Z, W order.
    /// </summary>
    public static JObject Xf(FTransform t) => new()
    {
        ["T"] = new JArray(t.Translation.X, t.Translation.Y, t.Translation.Z),
        ["R"] = new JArray(t.Rotation.X, t.Rotation.Y, t.Rotation.Z, t.Rotation.W),
        ["S"] = new JArray(t.Scale3D.X, t.Scale3D.Y, t.Scale3D.Z),
    };

    /// <summary>
    /// A null index returns null without any load; SafeLoad turns load exceptions into null.
    /// </summary>
    static UObject? Load(FPackageIndex? i)
        => i is null || i.IsNull ? null : SafeLoad(i);

    static UObject? SafeLoad(FPackageIndex i)
    {
        try { return i.Load(); } catch { return null; }
    }

    public static JObject PropsOf(UObject o)
    {
        // Round-trips through Newtonsoft serialization and keeps only the "Properties" object, or
        // an empty object if it is missing.
        var j = JObject.Parse(JsonConvert.SerializeObject(o));
        return j["Properties"] as JObject ?? new JObject();
    }

    static void Merge(JObject into, JObject from)
    {
        // Shallow: each top-level key in from replaces the same key in into.
        foreach (var p in from.Properties())
            into[p.Name] = p.Value;
    }

    /// <summary>Drops nulls and empty objects and reduces object references of the form
    /// <c>ClassName'Path'</c>: level-local objects become <c>ClassName'Name'</c>, class
    /// references their plain name, other plain names <c>ClassName'Name'</c>; default objects
    /// and package-qualified paths are dropped. Other values are kept as-is.</summary>
    public static JObject Sanitize(JObject o)
    {
        // Keys whose sanitized value is null are left out entirely rather than stored as null.
        var r = new JObject();
        foreach (var p in o.Properties())
        {
            var v = SanitizeToken(p.Value);
            if (v is not null) r[p.Name] = v;
        }
        return r;
    }

    /// <summary>
    /// Arrays drop null elements, so remaining items shift position. Example ObjectName values:
    /// "StaticMeshActor'/Game/M.M:PersistentLevel.Wall_3'" becomes "StaticMeshActor'Wall_3'";
    /// "BlueprintGeneratedClass'Foo_C'" becomes "Foo_C"; "Texture2D'/Game/T.T'" contains '.' and is
    /// dropped. Objects without ObjectName are sanitized recursively and dropped when empty, and
    /// any other token kind yields null.
    /// </summary>
    static JToken? SanitizeToken(JToken t) => t switch
    {
        JValue v when v.Type == JTokenType.Null => null,
        JValue v => v,
        JArray a => new JArray(a.Select(SanitizeToken).Where(x => x is not null)),
        JObject d when d["ObjectName"] is JValue ov =>
            Regex.Match((string?)ov ?? "", @"^(\w+)'(.*)'$") is { Success: true } m
                && m.Groups[1].Value is var cls
                && m.Groups[2].Value is var rest
            ? (Regex.Match(rest, @"^[^:]+:PersistentLevel\.([^.:]+)$") is { Success: true } lvl
                ? cls + "'" + lvl.Groups[1].Value + "'"   // level-local object ref → plain in-level name
                : rest.Contains("Default__") || rest.Contains(':') || rest.Contains('.') ? (JToken?)null
                : cls.EndsWith("Class") ? rest : cls + "'" + rest + "'")
            : null,
        JObject d => Sanitize(d) is { Count: > 0 } x ? x : null,
        _ => null,
    };
}
