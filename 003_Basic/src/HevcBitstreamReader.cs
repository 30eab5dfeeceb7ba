/*
 * Specializes the buffer splitter for HEVC: each byte value is mapped to its NAL unit type, and
 * only slice NAL unit types count as significant.
 */
using Basic.Parsing.ContentLevel.HEVC;

internal class HevcBitstreamReader
    : BufferSplitterBase
{
    public HevcBitstreamReader()
        : base(65536u,
               3,
               ByteSearch.IndexOfUInt24,
               false)
    {
    }

    protected override int MapByte(int value)
    {
        return (int)HevcFrameAssembler.GetNaluType(value);
    }

    protected override bool IsSignificant(int value)
    {
        return HevcNaluTypeExtensions.IsSlice((HevcNaluType)value);
    }
}
