using System.Runtime.InteropServices;

/// <summary>
/// A point of the native engine, in shares of the frame (0..1) or in pixels as the call says; field order and Pack
/// match the native struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct FloatPoint
{
    public float X;
    public float Y;
}

/// <summary>
/// A region of the native engine: its corner and size, in shares of the frame (Bricks.Convert scales it to pixels).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct FloatRegion
{
    public FloatPoint Location;
    public FloatSize Size;
}
