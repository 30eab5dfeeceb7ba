/*
 * Native-matching layout: a point pointer, a count, then width and height.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeResult
{
    unsafe public FloatRange* Points;
    public Int32 Count;
    public Single Width;
    public Single Height;
}
