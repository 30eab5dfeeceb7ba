using System.Runtime.InteropServices;

/// <summary>
/// Field order and Pack must match the native struct exactly.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct FrameTriplet
{
    public FrameInput Input;
    public ImageBuffer Previous;
    public ImageBuffer Current;
    public FloatRegion Bounds;
}
