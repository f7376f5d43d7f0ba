// Part of the CUE4Parse stand-in (stubs/CUE4Parse): property tags, structs of properties, and the
// conversion of dump values to the types src/ asks for.
using System.Globalization;
using System.Reflection;
using CUE4Parse.UE4.Assets.Exports;
using CUE4Parse.UE4.Assets.Objects.Properties;
using CUE4Parse.UE4.Objects.Core.i18N;
using CUE4Parse.UE4.Objects.UObject;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets.Objects;

/// <summary>
/// The library's tag also holds the property type, size and other header fields read from the
/// archive; this stub keeps only name, array index and value.
/// </summary>
public class FPropertyTag
{
    public FName Name { get; init; }
    public int ArrayIndex { get; init; }
    public FPropertyTagType Tag { get; init; }

    public override string ToString() => ArrayIndex == 0 ? Name.Text : $"{Name.Text}[{ArrayIndex}]";
}

/// <summary>A struct read as its own properties.</summary>
public class FStructFallback : AbstractPropertyHolder
{
    /// <summary>
    /// This stub takes the struct's properties from a JSON object, whereas the library reads them
    /// as tagged properties from the archive.
    /// </summary>
    internal FStructFallback(JObject properties, Package pkg) { PropertiesJson = properties; Pkg = pkg; }
}

/// <summary>
/// This stub converts by JSON token kind and requested type, whereas the library converts from the
/// serialized property type.
/// </summary>
internal static class PropertyConverter
{
    /// <summary>
    /// Converts a dump value: primitives (numbers, bools), strings (also enums), enums, FName, FText,
    /// references, soft paths, FStructFallback, arrays, and any other struct or class by its public fields.
    /// </summary>
    internal static bool TryConvert(JToken t, Type type, Package pkg, out object value)
    {
        value = null;
        if (t is null) return false;
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(FPackageIndex))
        {
            if (t.Type == JTokenType.Null) value = new FPackageIndex();
            else if (t is JObject r && (r.ContainsKey("ObjectName") || r.ContainsKey("ObjectPath")))
                value = new FPackageIndex(new ResolvedObject(r, pkg.Provider));
            return value is not null;
        }
        if (t.Type == JTokenType.Null) return false;
        if (type == typeof(object)) return (value = Generic(t, pkg)) is not null;
        if (type == typeof(string)) return t.Type == JTokenType.String && (value = (string)t) is not null;
        if (type == typeof(bool)) return t.Type == JTokenType.Boolean && (value = (bool)t) is bool;
        if (type == typeof(FName)) return t.Type == JTokenType.String && (value = new FName((string)t)) is not null;
        if (type.IsEnum)
        {
            if (t.Type == JTokenType.Integer) value = Enum.ToObject(type, (long)t);
            else if (t.Type == JTokenType.String && Enum.TryParse(type, ((string)t).Split(':')[^1], true, out var e)) value = e;
            return value is not null;
        }
        if (type.IsPrimitive)
        {
            bool floating = type == typeof(float) || type == typeof(double);
            if (t.Type != JTokenType.Integer && !(floating && t.Type == JTokenType.Float)) return false;
            try { value = Convert.ChangeType(((JValue)t).Value, type, CultureInfo.InvariantCulture); }
            catch (OverflowException) { return false; }
            return true;
        }
        if (type.IsArray)
        {
            if (t is not JArray a) return false;
            var element = type.GetElementType();
            var array = Array.CreateInstance(element, a.Count);
            for (int i = 0; i < a.Count; i++)
                if (TryConvert(a[i], element, pkg, out var v)) array.SetValue(v, i);
            value = array;
            return true;
        }
        if (t is not JObject o) return false;
        if (type == typeof(FText)) return (value = Text(o)) is not null;
        if (type == typeof(FSoftObjectPath))
        {
            if (o["AssetPathName"] is not { Type: JTokenType.String } asset) return false;
            value = new FSoftObjectPath(new FName((string)asset), (string)o["SubPathString"] ?? "", pkg.Provider);
            return true;
        }
        if (type == typeof(FStructFallback)) { value = new FStructFallback(o, pkg); return true; }
        if (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) is null) return false;
        // A struct or class filled field by field, starting from its Identity where it has one.
        value = type.GetField("Identity", BindingFlags.Public | BindingFlags.Static) is { } id && id.FieldType == type
            ? id.GetValue(null) : Activator.CreateInstance(type);
        foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (o.GetValue(f.Name, StringComparison.OrdinalIgnoreCase) is { } field && TryConvert(field, f.FieldType, pkg, out var v))
                f.SetValue(value, v);
        return true;
    }

    /// <summary>The raw value: boxed int, float, bool or string; references, text, soft paths, structs, arrays.</summary>
    internal static object Generic(JToken t, Package pkg) => t.Type switch
    {
        JTokenType.Integer => (long)t is var l && l is >= int.MinValue and <= int.MaxValue ? (object)(int)l : l,
        JTokenType.Float => (float)t,
        JTokenType.Boolean => (bool)t,
        JTokenType.String => (string)t,
        JTokenType.Array => t.Select(x => Generic(x, pkg)).ToArray(),
        JTokenType.Object when t["ObjectName"] is not null || t["ObjectPath"] is not null => new FPackageIndex(new ResolvedObject((JObject)t, pkg.Provider)),
        JTokenType.Object when t["AssetPathName"] is not null => TryConvert(t, typeof(FSoftObjectPath), pkg, out var soft) ? soft : null,
        JTokenType.Object => (object)Text((JObject)t) ?? new FStructFallback((JObject)t, pkg),
        _ => null,
    };

    static FText Text(JObject o) =>
        (o["LocalizedString"] ?? o["SourceString"] ?? o["CultureInvariantString"]) is { Type: JTokenType.String } s ? new FText((string)s) : null;
}
