/*
 * Describes one frame for the native Process call: dimensions, row stride, timestamp and a pixel
 * pointer that must stay pinned for the call.
 */
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct AodFrameData {
    public int BitsPerPixel;
    public int Width;
    public int Height;
    public int Stride;
    public int Padding;
    public long TimestampTicks;
    public unsafe byte* DataPointer;
    public unsafe byte* SecondaryPointer;
    public unsafe byte* AuxiliaryPointer;
}
