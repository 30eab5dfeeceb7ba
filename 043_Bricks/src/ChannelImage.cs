using System.Runtime.InteropServices;

/// <summary>
/// Field order and Pack must match the native struct exactly.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct ChannelImage
{
    public FrameInput Input;
    public ImageBuffer Image;
    public System.Int32 Channels;
    public System.Int32 Depth;
}
