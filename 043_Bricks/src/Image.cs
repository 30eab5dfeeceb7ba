/*
 * Image header with a pixel pointer, size, stride and time, laid out for native code.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
unsafe public struct Image
{
    public byte* DataPointer;
    public int Width;
    public int Height;
    public int Stride;
    public UInt64 Time;
}
