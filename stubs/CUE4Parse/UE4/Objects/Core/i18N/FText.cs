// Part of the CUE4Parse stand-in (stubs/CUE4Parse): localized text.
namespace CUE4Parse.UE4.Objects.Core.i18N;

public class FText
{
    public string Text { get; }

    public FText(string text) { Text = text; }

    public override string ToString() => Text;
}
