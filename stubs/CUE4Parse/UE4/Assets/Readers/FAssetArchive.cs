// Part of the CUE4Parse stand-in (stubs/CUE4Parse): little-endian reads over a package's bytes
// (the .uasset followed by the .uexp), names resolved through the package's name map.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using CUE4Parse.UE4.Objects.UObject;

namespace CUE4Parse.UE4.Assets.Readers;

public class FAssetArchive
{
    readonly byte[] _data;
    readonly Package _owner;

    public long Position { get; set; }

    internal FAssetArchive(byte[] data, Package owner) { _data = data; _owner = owner; }

    public T Read<T>() where T : struct
    {
        var value = MemoryMarshal.Read<T>(_data.AsSpan(checked((int)Position), Unsafe.SizeOf<T>()));
        Position += Unsafe.SizeOf<T>();
        return value;
    }

    /// <summary>Length-prefixed; a negative length means UTF-16. The terminating zero is dropped.</summary>
    internal string ReadFString()
    {
        int length = Read<int>();
        if (length == 0) return "";
        int bytes = length > 0 ? length : -length * 2;
        string s = length > 0
            ? Encoding.Latin1.GetString(_data, (int)Position, bytes - 1)
            : Encoding.Unicode.GetString(_data, (int)Position, bytes - 2);
        Position += bytes;
        return s;
    }

    /// <summary>A name map index and a number (n > 0 appends "_" + (n - 1)).</summary>
    internal FName ReadFName()
    {
        int index = Read<int>(), number = Read<int>();
        string text = _owner.NameMap[index].Text;
        return new FName(number > 0 ? $"{text}_{number - 1}" : text);
    }
}
