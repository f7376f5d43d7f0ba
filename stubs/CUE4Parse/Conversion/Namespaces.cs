// Part of the CUE4Parse stand-in (stubs/CUE4Parse): conversion namespaces src/ imports without naming anything from them.
namespace CUE4Parse_Conversion.Animations.PSA { }
namespace CUE4Parse_Conversion.Meshes { }
namespace CUE4Parse_Conversion.UEFormat.Exports { }
