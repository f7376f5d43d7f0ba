// Part of the CUE4Parse stand-in (stubs/CUE4Parse): namespaces src/ imports without naming anything from them.
namespace CUE4Parse.Compression { }
namespace CUE4Parse.Encryption.Aes { }
namespace CUE4Parse.UE4.Objects.Core.Misc { }
namespace CUE4Parse.UE4.Readers { }
namespace CUE4Parse.UE4.Writers { }
namespace CUE4Parse.Utils { }
