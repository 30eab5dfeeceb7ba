/*
 * Holds a face rectangle as four ints packed with no padding between fields.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct FaceBoundingBox
{
    public readonly int X;

    public readonly int Y;

    public readonly int Width;

    public readonly int Height;
}
