// Part of the CUE4Parse stand-in (stubs/CUE4Parse): a property's value as read from the dump.
using CUE4Parse.UE4.Assets.Objects;
using Newtonsoft.Json.Linq;

namespace CUE4Parse.UE4.Assets.Objects.Properties;

public class FPropertyTagType
{
    readonly JToken _token;
    readonly Package _pkg;

    internal FPropertyTagType(JToken token, Package pkg) { _token = token; _pkg = pkg; }

    /// <summary>Boxed int, float, bool or string; FPackageIndex, FText, FSoftObjectPath, FStructFallback, object[].</summary>
    public object GenericValue => PropertyConverter.Generic(_token, _pkg);

    public object GetValue(Type type) => TryGet(type, out var value) ? value : null;

    public T GetValue<T>() => TryGet(typeof(T), out var value) ? (T)value : default;

    internal bool TryGet(Type type, out object value) => PropertyConverter.TryConvert(_token, type, _pkg, out value);

    public override string ToString() => _token.ToString();
}
