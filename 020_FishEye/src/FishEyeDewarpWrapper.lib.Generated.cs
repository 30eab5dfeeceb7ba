/*
 * Structs passed by ref or returned by value across the native calls. Their sequential layout with
 * Pack = 8 means that the order and types of the fields here must match the native side exactly.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct PolarCoordinate
{
    public float Radius;

    public float Angle;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct DewarpParams
{
    public double CenterX;

    public double CenterY;

    public double Zoom;

    public double PanAngle;

    public double TiltAngle;

    public double Rotation;

    /// <summary>
    /// CameraPosition follows the six doubles, so the size of its enum is part of the native layout
    /// too.
    /// </summary>
    public FishEye.FishEyeCameraPosition CameraPosition;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct NativeImage
{
    /// <summary>
    /// Raw pixel pointer that is valid only while the buffer that supplied it is held.
    /// </summary>
    public byte* Data;

    public int Width;

    public int Height;

    public int Stride;
}
