using System.Runtime.InteropServices;

/// <summary>
/// Points is a raw pointer; the buffer must outlive this entry.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]  //StructLayout attribute is required for interop
public struct ContourEntry
{
    public unsafe ContourPointBuffer* Points;
    public FloatPoint Origin;
}
