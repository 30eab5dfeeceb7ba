using System.Runtime.InteropServices;

/// <summary>
/// Count gives how many FloatRegion elements Regions points to.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct RegionSet
{
    public System.Int32 Count;
    public unsafe FloatRegion* Regions;
}
