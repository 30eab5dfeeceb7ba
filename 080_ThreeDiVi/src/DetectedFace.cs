/*
 * Packed, sequential mirror of one native detection record; field order and sizes must match the
 * SDK's layout.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct DetectedFace
{
    public readonly FaceBoundingBox bounds;

    private readonly IntPtr indexPtr;

    public readonly float score;

    public FaceIndex ToFaceIndex()
    {
        return new FaceIndex(indexPtr);
    }
}
