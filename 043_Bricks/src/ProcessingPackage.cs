using System.Runtime.InteropServices;

/// <summary>
/// Field order and Pack must match the native struct exactly.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct ProcessingPackage
{
    public UpdateRequest Request;
    public ImageBuffer Image;
    public ShortRegion Region;
}
