/*
 * Tests two material rules on small games that TinyGame builds from JSON packages under
 * SummerCamp/Content, loaded through its provider by /Game/ paths. The first test reads a static
 * mesh and the OverrideMaterials of two of its components, then checks the slot map that
 * MeshMaterials.OverrideMap returns and the objects it passes to its callback. The second test
 * starts CollectParameters at a material instance two parents above a master material and compares
 * the serialized MaterialInfo with the expected JSON.
 */
using System.Text.Json;
using CUE4Parse.UE4.Assets.Exports.StaticMesh;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

/// <summary>Materials: a component's overridden slots (MeshMaterials) and what
/// Program.CollectParameters gathers up a material instance's parent chain.</summary>
public class MaterialRuleTests
{
    [Fact]
    public void OverriddenSlotsMapTheMeshsMaterialToTheOverride()
    {
        // SM_Crate has four slots, and Comp gives five overrides. Slot 0 goes from M_Wood to
        // MI_Dark and is the only one mapped. Slot 1 repeats M_Metal, slot 2 is null, slot 3 is a
        // Texture2D, and MI_Extra at index 4 is past the four slots.
        using var g = new TinyGame(
            ("SummerCamp/Content/M/SM_Crate.json", """
                [{"Type":"StaticMesh","Name":"SM_Crate","Properties":{"StaticMaterials":[{"MaterialInterface":"@M/M_Wood"},
                  {"MaterialInterface":"@M/M_Metal"},{"MaterialInterface":"@M/M_Rope"},{"MaterialInterface":"@M/M_Cloth"}]}},
                 {"Type":"StaticMeshComponent","Name":"Comp","Properties":{"OverrideMaterials":["@M/MI_Dark","@M/M_Metal",null,"@M/T_Not","@M/MI_Extra"]}},
                 {"Type":"StaticMeshComponent","Name":"Same","Properties":{"OverrideMaterials":["@M/M_Wood"]}}]
                """),
            ("SummerCamp/Content/M/M_Wood.json", """[{"Type":"Material","Name":"M_Wood"}]"""),
            ("SummerCamp/Content/M/M_Metal.json", """[{"Type":"Material","Name":"M_Metal"}]"""),
            ("SummerCamp/Content/M/MI_Dark.json", """[{"Type":"MaterialInstanceConstant","Name":"MI_Dark"}]"""),
            ("SummerCamp/Content/M/MI_Extra.json", """[{"Type":"MaterialInstanceConstant","Name":"MI_Extra"}]"""),
            ("SummerCamp/Content/M/T_Not.json", """[{"Type":"Texture2D","Name":"T_Not"}]"""));
        // The /Game/M/ prefix resolves to the SummerCamp/Content/M/ folder, and the part after the
        // dot names the export inside the package.
        var mesh = g.Provider.LoadPackageObject<UStaticMesh>("/Game/M/SM_Crate.SM_Crate");
        // Loads a component export from the crate package by name and reads its overrides as
        // package indices, so both components share the one mesh.
        FPackageIndex[] Overrides(string comp) => g.Provider.LoadPackageObject("/Game/M/SM_Crate." + comp).GetOrDefault<FPackageIndex[]>("OverrideMaterials");
        // Records the Name of each object OverrideMap hands to its callback.
        var queued = new List<string>();
        // same material, null, non-material and past-the-slots overrides leave their slots unmapped
        Assert.Equal(new Dictionary<string, string> { ["M_Wood"] = "MI_Dark" }, MeshMaterials.OverrideMap(mesh, Overrides("Comp"), o => queued.Add(o.Name)));
        // Only MI_Dark reaches the callback, so an override that gets no slot, such as MI_Extra,
        // is not handed on.
        Assert.Equal(["MI_Dark"], queued);
        // When no override differs from its slot, the result is null rather than an empty map, and
        // the callback adds nothing.
        Assert.Null(MeshMaterials.OverrideMap(mesh, Overrides("Same"), o => queued.Add(o.Name)));
    }

    [Fact]
    public void ParametersComeFromTheNearestInstanceThenTheMasterGraph()
    {
        // The chain runs from MI_Child to MI_Mid and on to M_Master, whose graph calls MF_Wood
        // through Call_Base, which Call_Top takes as its input.
        using var g = new TinyGame(
            ("SummerCamp/Content/Mat/M_Master.json", """
                [{"Type":"Material","Name":"M_Master","Properties":{"BaseColor":{"ExpressionName":"Blend_Color"},"Expressions":[
                  "@Mat/M_Master.1 S","@Mat/M_Master.2 V","@Mat/M_Master.3 W","@Mat/M_Master.4 W2","@Mat/M_Master.5 T","@Mat/M_Master.6 Sprite",
                  "@Mat/M_Master.7 Blend_Color","@Mat/M_Master.8 Sample_Grass","@Mat/M_Master.9 Coords","@Mat/M_Master.10 Call_Base",
                  "@Mat/M_Master.11 Call_Top","@Mat/M_Master.12 Mul"]}},
                 {"Type":"MaterialExpressionScalarParameter","Name":"S","Properties":{"ParameterName":"Rough","DefaultValue":0.5}},
                 {"Type":"MaterialExpressionVectorParameter","Name":"V","Properties":{"ParameterName":"Tint","DefaultValue":{"R":0,"G":0,"B":1,"A":1}}},
                 {"Type":"MaterialExpressionStaticSwitchParameter","Name":"W","Properties":{"ParameterName":"UseDetail","DefaultValue":false}},
                 {"Type":"MaterialExpressionStaticSwitchParameter","Name":"W2","Properties":{"ParameterName":"UseMoss","DefaultValue":true}},
                 {"Type":"MaterialExpressionTextureSampleParameter2D","Name":"T","Properties":{"ParameterName":"BaseTex","Texture":"@Tex/T_Default"}},
                 {"Type":"MaterialExpressionSpriteTextureSampler","Name":"Sprite","Properties":{"Texture":"@Tex/T_Sprite"}},
                 {"Type":"MaterialExpressionLandscapeLayerBlend","Name":"Blend_Color","Properties":{"Layers":[
                  {"LayerName":"Grass","LayerInput":{"ExpressionName":"Sample_Grass"}},{"LayerName":"Rock","LayerInput":{"ExpressionName":"Mul"}}]}},
                 {"Type":"MaterialExpressionTextureSample","Name":"Sample_Grass","Properties":{"Texture":"@Tex/T_Grass"}},
                 {"Type":"MaterialExpressionLandscapeLayerCoords","Name":"Coords","Properties":{"MappingScale":0.25}},
                 {"Type":"MaterialExpressionMaterialFunctionCall","Name":"Call_Base","Properties":{"MaterialFunction":"@Mat/MF_Wood"}},
                 {"Type":"MaterialExpressionMaterialFunctionCall","Name":"Call_Top","Properties":{"FunctionInputs":[
                  {"Input":{"InputName":"Base Material","ExpressionName":"Call_Base"}}]}},
                 {"Type":"MaterialExpressionMultiply","Name":"Mul"}]
                """),
            ("SummerCamp/Content/Mat/MF_Wood.json", """
                [{"Type":"MaterialFunction","Name":"MF_Wood","Properties":{"FunctionExpressions":["@Mat/MF_Wood.1 A","@Mat/MF_Wood.2 B","@Mat/MF_Wood.3 C"]}},
                 {"Type":"MaterialExpressionTextureSample","Name":"A","Properties":{"Texture":"@Tex/T_Wood_Diffuse"}},
                 {"Type":"MaterialExpressionTextureSample","Name":"B","Properties":{"Texture":"@Tex/T_Wood_D","SamplerType":"SAMPLERTYPE_Normal"}},
                 {"Type":"MaterialExpressionTextureSample","Name":"C","Properties":{"Texture":"@Tex/T_Wood_RMA"}}]
                """),
            ("SummerCamp/Content/Mat/MI_Mid.json", """
                [{"Type":"MaterialInstanceConstant","Name":"MI_Mid","Properties":{"Parent":"@Mat/M_Master",
                  "ScalarParameterValues":[{"ParameterInfo":{"Name":"Rough"},"ParameterValue":0.7},{"ParameterName":"Metal","ParameterValue":1.0}],
                  "VectorParameterValues":[{"ParameterInfo":{"Name":"Tint"},"ParameterValue":{"R":1,"G":0,"B":0,"A":1}}]}}]
                """),
            ("SummerCamp/Content/Mat/MI_Child.json", """
                [{"Type":"MaterialInstanceConstant","Name":"MI_Child","StaticParameters":{"StaticSwitchParameters":[
                  {"ParameterInfo":{"Name":"UseDetail"},"Value":true,"bOverride":true},{"ParameterInfo":{"Name":"UseSnow"},"Value":true,"bOverride":false}]},
                  "Properties":{"Parent":"@Mat/MI_Mid","ScalarParameterValues":[{"ParameterInfo":{"Name":"Rough"},"ParameterValue":0.9}],
                  "TextureParameterValues":[{"ParameterInfo":{"Name":"BaseTex"},"ParameterValue":"@Tex/T_Child"}]}}]
                """));
        var info = new MaterialInfo();
        // Called by name through TinyGame.Call, starting at the child instance so the walk must
        // climb both parents.
        TinyGame.Call("CollectParameters", g.Provider.LoadPackageObject("/Game/Mat/MI_Child.MI_Child"), info);
        // Nearest wins: Rough is 0.9 from the child, over 0.7 from the middle and 0.5 from the
        // master. Metal 1 and the red Tint come from MI_Mid. UseDetail becomes true through the
        // child's overridden switch, UseSnow is left out because it has no bOverride, and UseMoss
        // keeps the master default. Rock has no Diffuse because Mul samples no texture. File,
        // Blend and TwoSided stay at their empty values.
        var want = JToken.Parse("""
            {"File":"","Blend":"","TwoSided":false,"Master":"M_Master","Scalars":{"Metal":1,"Rough":0.9},"Vectors":{"Tint":[1,0,0,1]},
             "Switches":{"UseDetail":true,"UseMoss":true},
             "Textures":{"BaseTex":"~T_Child","Diffuse":"~T_Wood_Diffuse","Normal":"~T_Wood_D","RMA":"~T_Wood_RMA","SpriteTexture":"~T_Sprite"},
             "Landscape":{"MappingScale":0.25,"Layers":[{"Name":"Grass","Diffuse":"~T_Grass"},{"Name":"Rock"}]}}
            """.Replace("~", "SummerCamp/Content/Tex/"));
        // System.Text.Json skips fields unless IncludeFields is set, so without it the fields of
        // MaterialInfo would be missing from the output.
        var got = JToken.Parse(JsonSerializer.Serialize(info, new JsonSerializerOptions { IncludeFields = true }));
        // On failure the message shows the actual JSON.
        Assert.True(JToken.DeepEquals(want, got), got.ToString());
    }
}
