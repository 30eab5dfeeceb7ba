using System.Runtime.InteropServices;

// The option structs of the affine/rotation transform processors, the denoising filter and the clusterers
// (NativeBricksMethods names them by obfuscated names): nothing sets their options, so they hold none.
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FIDRotationTransform
{
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FIDFilter
{
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FIDClusterer
{
}
