/*
 * Unmanaged byte pointer plus length, laid out sequentially for native interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct BufferSpan
{
    public byte* Data;
    public int Length;
}
