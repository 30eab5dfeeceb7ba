using System.Runtime.InteropServices;

/// <summary>
/// A region of the native engine: its corner (a FloatPoint: Interop.cs's Vector2, see BricksInteropNames.cs) and size,
/// in shares of the frame (Bricks.Convert scales it to pixels).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct FloatRegion
{
    public FloatPoint Location;
    public FloatSize Size;
}
