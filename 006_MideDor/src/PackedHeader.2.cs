/// <summary>
/// Fixed-layout header whose fields sit back to back with no padding (Pack = 1), so it takes
/// exactly 56 bytes: four flag bytes, then 4+4+4+1+1+2+4+4+8+8+4+4+4.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
public struct PackedHeader {
    public byte Flags0;
    public byte Flags1;
    public byte Flags2;
    public byte Flags3;
    public int Width;
    public int Height;
    public uint Sequence;
    public byte Channel;
    public byte Codec;
    public ushort Port;
    public int OffsetX;
    public int OffsetY;
    /// <summary>
    /// StartTime begins at byte offset 28, which is not 8-byte aligned; without Pack = 1 it would
    /// be padded to offset 32.
    /// </summary>
    public ulong StartTime;
    public ulong EndTime;
    public int BitRate;
    public int FrameRate;
    public int Length;
}
