// Part of the CUE4Parse stand-in (stubs/CUE4Parse): export options (declared and passed to RunAsync only).
namespace CUE4Parse_Conversion.Options;

public class ExportOptions { }
