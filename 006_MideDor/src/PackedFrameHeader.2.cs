/*
 * Frame header laid out in declared field order with Pack = 1, giving 20 bytes with no padding.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct PackedFrameHeader
{
    public int Signature;
    public int Length;
    public int Timestamp;
    public ushort VersionMajor;
    public ushort VersionMinor;
    public int Checksum;
}
