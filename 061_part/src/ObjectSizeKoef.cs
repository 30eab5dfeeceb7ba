/*
 * A width and height pair giving the minimum or maximum object size.
 */
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ObjectSizeKoef {
    public double Width;
    public double Height;
}
