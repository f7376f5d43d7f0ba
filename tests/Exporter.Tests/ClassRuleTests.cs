/*
 * Builds two blueprint packages and a third class in a TinyGame, has ClassExporter export them,
 * and checks the resulting class entries. The base class has the component chain Root→Box→Mesh.
 * The child overrides Box through its InheritableComponentHandler and hangs its own Light under
 * Box. BP_Other_C and Pawn are reached only through Light's properties. The Theory runs Sanitize
 * on standalone objects, with no game loaded.
 */
using Newtonsoft.Json.Linq;

/// <summary>ClassExporter: the super chain, the CDO merge, SCS component trees with an inherited
/// override, the classes they reach, and Sanitize.</summary>
public class ClassRuleTests
{
    const string Base = """
        [{"Type":"BlueprintGeneratedClass","Name":"BP_Base_C","SuperStruct":{"ObjectName":"Class'Actor'"},
          "ClassDefaultObject":"@BP/BP_Base.1 Default__BP_Base_C","Properties":{"SimpleConstructionScript":"@BP/BP_Base.2 SCS"}},
         {"Type":"BP_Base_C","Name":"Default__BP_Base_C","Properties":{"Health":100,"Speed":5}},
         {"Type":"SimpleConstructionScript","Name":"SCS","Properties":{"RootNodes":["@BP/BP_Base.3 Node_Root"]}},
         {"Type":"SCS_Node","Name":"Node_Root","Properties":{"InternalVariableName":"Root",
          "ComponentTemplate":"@BP/BP_Base.6 Root_GEN_VARIABLE","ChildNodes":["@BP/BP_Base.4 Node_Box"]}},
         {"Type":"SCS_Node","Name":"Node_Box","Properties":{"InternalVariableName":"Box",
          "ComponentTemplate":"@BP/BP_Base.7 Box_GEN_VARIABLE","ChildNodes":["@BP/BP_Base.5 Node_Mesh"]}},
         {"Type":"SCS_Node","Name":"Node_Mesh","Properties":{"InternalVariableName":"Mesh","ComponentTemplate":"@BP/BP_Base.8 Mesh_GEN_VARIABLE"}},
         {"Type":"SceneComponent","Name":"Root_GEN_VARIABLE","Properties":{"RelativeLocation":{"X":0,"Y":0,"Z":50}}},
         {"Type":"BoxComponent","Name":"Box_GEN_VARIABLE","Properties":{"BoxExtent":{"X":1,"Y":2,"Z":3},"LineThickness":2,
          "RelativeLocation":{"X":0,"Y":5,"Z":0},"RelativeRotation":{"Pitch":0,"Yaw":90,"Roll":0}}},
         {"Type":"SceneComponent","Name":"Mesh_GEN_VARIABLE","Properties":{"RelativeLocation":{"X":10,"Y":0,"Z":0}}}]
        """;
    /// <summary>
    /// Health 50 overrides the base's 100 and Speed is left out. The ICH record is keyed by the SCS
    /// variable name "Box", and its Box template points back to the base's template. Light's
    /// ActorList names a class with no package (BP_Gone_C) and a native one (Pawn).
    /// </summary>
    const string Child = """
        [{"Type":"BlueprintGeneratedClass","Name":"BP_Child_C","SuperStruct":"@BP/BP_Base.0 BP_Base_C",
          "ClassDefaultObject":"@BP/BP_Child.1 Default__BP_Child_C",
          "Properties":{"SimpleConstructionScript":"@BP/BP_Child.2 SCS","InheritableComponentHandler":"@BP/BP_Child.4 ICH"}},
         {"Type":"BP_Child_C","Name":"Default__BP_Child_C","Properties":{"Health":50}},
         {"Type":"SimpleConstructionScript","Name":"SCS","Properties":{"RootNodes":["@BP/BP_Child.3 Node_Light"]}},
         {"Type":"SCS_Node","Name":"Node_Light","Properties":{"InternalVariableName":"Light","ParentComponentOrVariableName":"Box",
          "ComponentTemplate":"@BP/BP_Child.5 Light_GEN_VARIABLE"}},
         {"Type":"InheritableComponentHandler","Name":"ICH","Properties":{"Records":[
          {"ComponentKey":{"SCSVariableName":"Box"},"ComponentTemplate":"@BP/BP_Child.6 Box_GEN_VARIABLE"}]}},
         {"Type":"PointLightComponent","Name":"Light_GEN_VARIABLE","Properties":{"RelativeLocation":{"X":1,"Y":0,"Z":0},
          "ActorList":[{"ObjectName":"BlueprintGeneratedClass'BP_Gone_C'"},{"ObjectName":"Class'Pawn'"}],
          "ChildActorClass":"@BP/BP_Other.0 BP_Other_C"}},
         {"Type":"BoxComponent","Name":"Box_GEN_VARIABLE","Template":"@BP/BP_Base.7 Box_GEN_VARIABLE",
          "Properties":{"BoxExtent":{"X":9,"Y":9,"Z":9},"RelativeLocation":{"X":0,"Y":5,"Z":0},"RelativeRotation":{"Pitch":0,"Yaw":90,"Roll":0}}}]
        """;

    /// <summary>
    /// Zip stops at the shorter sequence, so the count check is needed to catch a missing or extra
    /// component. Each coordinate may differ by less than 1e-4, which absorbs the sine and cosine
    /// error of the 90° turn.
    /// </summary>
    static void Near(float[] want, JToken got) =>
        Assert.True(want.Zip(got.Values<float>()).All(p => Math.Abs(p.First - p.Second) < 1e-4) && want.Length == got.Count(), $"{got}");

    [Fact]
    public void ChildClassMergesItsChainAndComposesTheComponentTreeWithTheOverride()
    {
        // The files sit under SummerCamp/Content and are loaded below as /Game paths.
        using var g = new TinyGame(("SummerCamp/Content/BP/BP_Base.json", Base), ("SummerCamp/Content/BP/BP_Child.json", Child),
            ("SummerCamp/Content/BP/BP_Other.json", """[{"Type":"BlueprintGeneratedClass","Name":"BP_Other_C","SuperStruct":{"ObjectName":"Class'Pawn'"}}]"""));
        // Both callbacks are stubbed: one does nothing and the other always returns null.
        var classes = new ClassExporter(g.Provider, _ => { }, _ => null);
        // The child is added before its base. BP_Other_C and Pawn are never added but still appear
        // after Run.
        classes.Add(g.Provider.LoadPackageObject("/Game/BP/BP_Child.BP_Child_C"));
        classes.Add(g.Provider.LoadPackageObject("/Game/BP/BP_Base.BP_Base_C"));
        classes.Run();

        var child = classes.Classes["BP_Child_C"];
        // Only blueprint ancestors are listed; the native Actor at the top of the chain goes to
        // Native instead.
        Assert.Equal(["BP_Base_C"], child["Supers"]!.Values<string>());
        Assert.Equal("Actor", (string)child["Native"]);
        Assert.Equal(50, (int)child["Props"]!["Health"]);   // derived overwrites base
        Assert.Equal(5, (int)child["Props"]!["Speed"]);     // base-only kept
        var comps = child["Components"]!.ToDictionary(c => (string)c["Name"]);
        // the child's own SCS first; its root node hangs from the parent class's Box
        Assert.Equal(["Light", "Root", "Box", "Mesh"], comps.Keys);
        Assert.Equal("Box", (string)comps["Light"]["Parent"]);
        // the root is the first scene component without a parent: identity, its offset apart
        Assert.True((bool)comps["Root"]["Root"]);
        // The root's own Z 50 is held in RootRelative, so every Local transform below is measured
        // without it.
        Near([0, 0, 50], comps["Root"]["RootRelative"]!["T"]);
        Near([0, 0, 0], comps["Root"]["Local"]!["T"]);
        Near([0, 5, 0], comps["Box"]["Local"]!["T"]);
        // Box's (0,5,0) is added after the turn, and the root's Z 50 is not.
        Near([0, 15, 0], comps["Mesh"]["Local"]!["T"]);     // (10,0,0) turned 90° about Z under Box
        Near([0, 6, 0], comps["Light"]["Local"]!["T"]);
        // the override replaces the template; its archetype's properties still show; transforms don't
        Assert.Equal(9, (float)comps["Box"]["Props"]!["BoxExtent"]!["X"]);
        // The override leaves LineThickness out, so the 2 comes from the base template it names as
        // its archetype.
        Assert.Equal(2, (int)comps["Box"]["Props"]!["LineThickness"]);
        // This holds even though the override sets RelativeLocation (0,5,0) itself.
        Assert.Null(comps["Box"]["Props"]!["RelativeLocation"]);

        // the base class keeps its own template
        var baseBox = classes.Classes["BP_Base_C"]["Components"]!.Single(c => (string)c["Name"] == "Box");
        // Here the value is 1, not the child's 9: the override only applies to the child's entry.
        Assert.Equal(1, (float)baseBox["Props"]!["BoxExtent"]!["X"]);
        // classes the components reach: resolved ones exported, native ones passed through, unresolved _C skipped
        Assert.Equal("Pawn", (string)classes.Classes["BP_Other_C"]["Native"]);
        // Pawn is reached both through Light's ActorList and as BP_Other_C's SuperStruct, and it
        // gets an entry of its own.
        Assert.Equal("Pawn", (string)classes.Classes["Pawn"]["Native"]);
        // No package BP_Gone exists in this game, so the reference cannot be resolved.
        Assert.False(classes.Classes.ContainsKey("BP_Gone_C"));
    }

    /// <summary>
    /// Case 1: nulls, empty objects, objects emptied by dropped nulls, and None all vanish. Case 2:
    /// a level path keeps only the type and last name. Case 3: a blueprint class becomes its bare
    /// name, while other types keep Type'Name'. Case 4: default objects, colon subobjects and the
    /// dotted texture path all disappear. Case 5: arrays and structs lose nulls.
    /// </summary>
    [Theory]
    [InlineData("""{"a":null,"b":{},"c":{"d":null},"n":{"ObjectName":"None"}}""", "{}")]
    [InlineData("""{"r":{"ObjectName":"StaticMeshActor'Lake:PersistentLevel.Rock_2'","ObjectPath":"x.3"}}""", """{"r":"StaticMeshActor'Rock_2'"}""")]
    [InlineData("""{"c":{"ObjectName":"BlueprintGeneratedClass'BP_Car_C'"},"m":{"ObjectName":"StaticMesh'SM_Rock'"}}""", """{"c":"BP_Car_C","m":"StaticMesh'SM_Rock'"}""")]
    [InlineData("""{"d":{"ObjectName":"BP_Car_C'Default__BP_Car_C'"},"s":{"ObjectName":"Object'BP_Car_C:Comp'"},"p":{"ObjectName":"Texture2D'T_A.T_A'"}}""", "{}")]
    [InlineData("""{"a":[1,null,{"ObjectName":"Class'Actor'"}],"s":{"x":1.5,"y":null,"t":"u"}}""", """{"a":[1,"Actor"],"s":{"x":1.5,"t":"u"}}""")]
    public void SanitizeDropsNullsAndReducesReferences(string input, string expected) =>
        Assert.Equal(JToken.Parse(expected).ToString(), ClassExporter.Sanitize(JObject.Parse(input)).ToString());
}
