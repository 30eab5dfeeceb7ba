/*
 * Frame description with pixel pointer, width, height and stride, sequential and 8-byte packed for
 * the native calls.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct DewarpImage
{
    public byte* Pixels;
    public int Width;
    public int Height;
    public int Stride;
}
