// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a name; unset reads "None".
namespace CUE4Parse.UE4.Objects.UObject;

public readonly struct FName
{
    readonly string _text;

    public FName(string text) { _text = text; }

    public string Text => _text ?? "None";
    public bool IsNone => Text == "None";

    public override string ToString() => Text;
}
