using Newtonsoft.Json.Linq;

/// <summary>Jobs 20 and 22: particle systems and the UI (fonts, widget trees, class textures).</summary>
public partial class JobTests
{
    // 20: particle systems named by the written JSON, with their materials' textures and meshes.
    [Fact]
    public void Job20_Particles()
    {
        // The rain emitter's template (levels/): a sprite emitter and a mesh emitter i = 1, whose
        // required module lasts 1 + i s and spawns 20 / (i + 1) a second.
        var rain = run.Json("particles/P_Rain_01.json");
        Assert.Equal(Content + "Effects/Particles/Weather/P_Rain_01", (string)rain["Package"]);
        Assert.Equal(2, D(Named<JObject>(rain["Exports"], "Name", "ParticleModuleRequired_1")["Props"]["EmitterDuration"]));
        Assert.Equal(10, D(Named<JObject>(rain["Exports"], "Name", "DistributionFloatConstant_1")["Props"]["Constant"]));
        // Its material (with the SubUV texture it sets) and the chunk mesh are exported.
        Assert.True(File.Exists(run.File(Content + "Effects/Particles/Weather/T_Rain_01_SubUV.png")));
        Assert.True(File.Exists(run.File(Content + "Effects/Particles/Weather/S_Rain_01_Chunk.glb")));
        // A class's (the impact's DefaultFX) and a body part's blood effect.
        Assert.True(File.Exists(run.File("particles/P_Impact_Blood.json")));
        Assert.True(File.Exists(run.File("particles/P_Blood_HeadSpurt.json")));
    }

    // 22: UI: fonts copied, widget trees with their nested widgets, the classes' textures.
    [Fact]
    public void Job22_Ui()
    {
        Assert.Equal(File.ReadAllBytes(Path.Combine(run.Game, Content + "UI/Font/F_Main_Bold.ufont")), File.ReadAllBytes(run.File("ui/fonts/F_Main_Bold.ttf")));
        string icon = (string)run.Json("ui/textures.json")["T_Icon_ThrowingKnife"];
        Assert.Equal(Content + "UI/Textures/Icons/T_Icon_ThrowingKnife.png", icon);
        Assert.True(File.Exists(run.File(icon)));

        // Mvp.Widgets[0]: a canvas of title (bold, size 14), icon and a row of the widgets it holds.
        var hud = run.Json("ui/CounselorHUDWidget.json");
        Assert.Equal(("CanvasPanel", "RootCanvas"), ((string)hud["Type"], (string)hud["Name"]));
        Assert.Equal(["Title", "Icon", "Row"], hud["Children"].Select(c => (string)c["Name"]));
        Assert.Equal(14, (int)hud["Children"][0]["Props"]["Font"]["Size"]);
        Assert.Equal("CanvasPanelSlot", (string)hud["Children"][0]["Slot"]["Type"]);
        var breath = Named<JObject>(hud["Children"][2]["Children"], "Name", "SCBreathWidget_0");
        Assert.Equal("SCBreathWidget", (string)breath["Class"]);
        Assert.Equal(1, D(breath["Props"]["PulseCurve"]["FloatCurve"]["Keys"][1]["Value"]));
        // The nested breath widget's icon draws MI_UI_Breath: its parent and overridden progress.
        var brush = Named<JObject>(run.Json("ui/SCBreathWidget.json")["Children"], "Name", "Icon")["Props"]["Brush"]["ResourceObject"];
        Assert.Equal("M_UI_RadialProgress", (string)brush["Parent"]);
        Assert.Equal(0.8, D(brush["Scalars"]["Progress"]), 5);
        // HUD_HealthBar is in no list: written because the HUD holds it, and it holds XPLineWidget.
        var bar = run.Json("ui/HUD_HealthBar.json");
        Assert.Equal("XPLineWidget", (string)Named<JObject>(bar["Children"][2]["Children"], "Name", "XPLineWidget_0")["Class"]);
    }
}
