/*
 * Unmanaged pixel pointer with width, height and stride, laid out sequentially for interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct ImageBuffer
{
    public byte* Data;
    public int Width;
    public int Height;
    public int Stride;
}
