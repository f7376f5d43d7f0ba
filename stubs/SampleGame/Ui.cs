// Part of the stand-in for the game install (stubs/SampleGame): the widget blueprints of Mvp.Widgets (widget
// trees with slots, nested user widgets, a material, a material instance, a curve and textures).
using Newtonsoft.Json.Linq;

static partial class Game
{
    static void Ui(string root)
    {
        // The font asset the text blocks name (its .ufont faces are the assets part's).
        var font = P("/Game/UI/Font/F_Main").Main("Font").Set("FontCacheType", "EFontCacheType::Runtime");

        // What the images draw: textures, a material with its parameters, an instance of it, and the
        // curve a nested widget pulses by.
        Exp[] textures = [Tex("/Game/UI/Textures/T_UI_Frame", 40, 40, 40), Tex("/Game/UI/Textures/T_UI_Button", 150, 20, 20), Tex("/Game/UI/Textures/T_UI_Bar", 220, 220, 220)];
        var radial = P("/Game/UI/Materials/M_UI_RadialProgress").Main("Material");
        radial.Set("Expressions", new[]
        {
            radial.Pkg.Add("MaterialExpressionTextureSampleParameter2D", "MaterialExpressionTextureSampleParameter2D_0", radial)
                .Set("ParameterName", "Mask").Set("Texture", Tex("/Game/UI/Textures/T_UI_RadialMask", 255, 255, 255)),
            radial.Pkg.Add("MaterialExpressionTextureSample", "MaterialExpressionTextureSample_0", radial).Set("Texture", Tex("/Game/UI/Textures/T_UI_Noise", 128, 128, 128)),
            radial.Pkg.Add("MaterialExpressionScalarParameter", "MaterialExpressionScalarParameter_0", radial).Set("ParameterName", "Progress").Set("DefaultValue", 0.25f),
            radial.Pkg.Add("MaterialExpressionVectorParameter", "MaterialExpressionVectorParameter_0", radial).Set("ParameterName", "FillColor").Set("DefaultValue", Color(0.9f, 0.1f, 0.1f)),
        });
        var breath = P("/Game/UI/Materials/MI_UI_Breath").Main("MaterialInstanceConstant").Set("Parent", radial)
            .Set("TextureParameterValues", new[] { S(("ParameterName", "Mask"), ("ParameterValue", Tex("/Game/UI/Textures/T_UI_BreathMask", 200, 230, 255))) })
            .Set("ScalarParameterValues", new[] { S(("ParameterName", "Progress"), ("ParameterValue", 0.8f)) })
            .Set("VectorParameterValues", new[] { S(("ParameterName", "FillColor"), ("ParameterValue", Color(0.3f, 0.6f, 1f))) });
        var pulse = P("/Game/UI/Curves/C_UI_BreathPulse").Main("CurveFloat").Set("FloatCurve", S(("Keys", new[]
        {
            S(("InterpMode", "ERichCurveInterpMode::RCIM_Cubic"), ("Time", 0f), ("Value", 0.2f), ("ArriveTangent", 0f), ("LeaveTangent", 0f)),
            S(("InterpMode", "ERichCurveInterpMode::RCIM_Linear"), ("Time", 0.5f), ("Value", 1f), ("ArriveTangent", 1.6f), ("LeaveTangent", 1.6f)),
            S(("InterpMode", "ERichCurveInterpMode::RCIM_Constant"), ("Time", 1.2f), ("Value", 0.2f), ("ArriveTangent", 0f), ("LeaveTangent", 0f)),
        })));

        // The user widgets some widgets hold (one of them listed nowhere else), by the holder's name.
        const string Hud = "/Game/UI/HUD/Counselor/";
        var nests = new Dictionary<string, string[]>
        {
            ["CounselorHUDWidget"] = [Hud + "SCBreathWidget", Hud + "HUD_HealthBar", Hud + "SC_InventoryItem_Widget", Hud + "SC_InventoryItem_Widget"],
            ["KillerHUDWidget"] = ["/Game/UI/HUD/Killer/AbilityAvailable"],
            ["LobbyWidget"] = ["/Game/UI/Lobby/LobbyPlayerListItem", "/Game/UI/Lobby/LobbyPlayerListItem"],
            ["MatchEnd"] = ["/Game/UI/Menu/MatchEnd/MatchEndLine", "/Game/UI/Menu/MatchEnd/MatchEnd_Badges"],
            ["ScoreboardWidget"] = ["/Game/UI/HUD/Scoreboard/ScoreboardPlayerListItem"],
            ["HUD_HealthBar"] = ["/Game/UI/HUD/XPLineWidget"],
        };
        var paths = Mvp.Widgets.Append(Hud + "HUD_HealthBar").ToList();
        foreach (string path in paths) WidgetClass(path);

        for (int i = 0; i < paths.Count; i++)
        {
            var cls = WidgetClass(paths[i]);
            var pkg = cls.Pkg;
            string name = pkg.Name;
            var tree = pkg.Add("WidgetTree", "WidgetTree", cls);
            cls.Set("WidgetTree", tree);
            var canvas = pkg.Add("CanvasPanel", "RootCanvas", tree).Set("Visibility", "ESlateVisibility::SelfHitTestInvisible");
            tree.Set("RootWidget", canvas);
            var title = pkg.Add("TextBlock", "Title", tree).Set("Text", Text(name.Replace('_', ' ')))
                .Set("Font", S(("FontObject", font), ("TypefaceFontName", i % 4 == 0 ? "Bold" : "Regular"), ("Size", 14 + i % 8)))
                .Set("ColorAndOpacity", S(("SpecifiedColor", Color(1, 1 - i % 5 * 0.1f, 0.9f)), ("ColorUseRule", "ESlateColorStylingMode::UseColor_Specified")));
            var icon = pkg.Add("Image", "Icon", tree).Set("Brush", S(("ImageSize", V2(32 + i % 3 * 16, 32)),
                ("ResourceObject", name == "SCBreathWidget" ? breath : name == "KillerHUDWidget" ? radial : textures[i % 3]), ("TintColor", S(("SpecifiedColor", Color(1, 1, 1, 0.5f + i % 2 * 0.5f))))));
            var row = pkg.Add("HorizontalBox", "Row", tree);
            var held = nests.GetValueOrDefault(name, []).Select((p, k) =>
            {
                var user = pkg.Add(WidgetClass(p).Name, $"{p.Split('/')[^1]}_{k}", tree).Class(WidgetClass(p)).Set("Visibility", "ESlateVisibility::Visible");
                return p.EndsWith("SCBreathWidget") ? user.Set("PulseCurve", pulse).Set("PulseScale", 1.25f) : user;
            }).ToList();
            if (held.Count == 0)
                held.Add(pkg.Add("ProgressBar", "Bar", tree).Set("Percent", i % 10 / 10f).Set("FillColorAndOpacity", Color(0.2f, 0.8f, 0.2f)).Set("BarFillType", "EProgressBarFillType::LeftToRight"));
            Slots(canvas, "CanvasPanelSlot", [title, icon, row], k => [("LayoutData", S(
                ("Offsets", S(("Left", 20f * k), ("Top", 10f + 40 * k), ("Right", 200f), ("Bottom", 30f + i % 4 * 5))),
                ("Anchors", S(("Minimum", V2(0, k * 0.5f)), ("Maximum", V2(k == 2 ? 1 : 0, k * 0.5f)))),
                ("Alignment", V2(0, 0.5f)))), ("ZOrder", k), ("bAutoSize", k == 0)]);
            Slots(row, "HorizontalBoxSlot", held, k => [("Padding", S(("Left", 4f * k), ("Top", 2f), ("Right", 4f), ("Bottom", 2f))),
                ("Size", S(("SizeRule", "ESlateSizeRule::Fill"), ("Value", 1f + k))), ("HorizontalAlignment", "EHorizontalAlignment::HAlign_Fill"),
                ("VerticalAlignment", "EVerticalAlignment::VAlign_Center")]);
        }
    }

    /// <summary>A widget blueprint's class (another part's when it made one first).</summary>
    static Exp WidgetClass(string path)
    {
        var pkg = P(path);
        if (pkg.Exports.FirstOrDefault(e => e.Name == pkg.Name + "_C") is { } cls) return cls;
        cls = pkg.Add("WidgetBlueprintGeneratedClass", pkg.Name + "_C");
        var cdo = pkg.Exports.FirstOrDefault(e => e.Name == "Default__" + pkg.Name + "_C") ?? pkg.Add(pkg.Name + "_C", "Default__" + pkg.Name + "_C");
        cdo.Json["Class"] ??= cls.Ref;
        return cls.Key("ClassDefaultObject", cdo.Ref).Key("SuperStruct", NativeClass("UserWidget", "/Script/UMG"));
    }

    /// <summary>A panel's slots, one per child, with their layout.</summary>
    static void Slots(Exp panel, string type, List<Exp> children, Func<int, (string, object)[]> layout)
    {
        var slots = new List<Exp>();
        for (int k = 0; k < children.Count; k++)
        {
            var slot = panel.Pkg.Add(type, $"{type}_{k}", panel).Set("Parent", panel).Set("Content", children[k]);
            foreach (var (key, value) in layout(k)) slot.Set(key, value);
            slots.Add(slot);
        }
        panel.Set("Slots", slots);
    }
}
