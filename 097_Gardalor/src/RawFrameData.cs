/// <summary>
/// Mutable value type holding a data array with an offset and size, a header and flags.
/// </summary>
public struct RawFrameData
{
    public byte[] Data;
    public int Offset;
    public int Size;
    public byte[] Header;
    public byte Flags;
}
