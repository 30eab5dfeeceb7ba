using System.Runtime.InteropServices;

/// <summary>
/// Updater's result structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
unsafe public struct NativeFloatImageArgs
{
    /// <summary>
    /// The header comes first so that this record can be read through a holder pointer.
    /// </summary>
    public IdHolder Header;
    public FloatImage* FloatImage;
}
