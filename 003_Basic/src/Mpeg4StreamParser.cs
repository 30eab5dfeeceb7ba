/*
 * Configures BufferSplitterBase to split an MPEG-4 stream on 24-bit start codes, buffering up to
 * Mpeg4FrameParser.MaxBufferSize, with only VOP start codes significant.
 */
using System;

/// <summary>
/// MPEG4 usual stream
/// </summary>
public class Mpeg4StreamParser : BufferSplitterBase
{
    public Mpeg4StreamParser()
        : base(Mpeg4FrameParser.MaxBufferSize, 3, new Func<byte[], int, int, uint, int>(ByteSearch.IndexOfUInt24), true)
    {
    }

    protected override int MapByte(int origin)
    {
        return origin;
    }

    protected override bool IsSignificant(int vopcode)
    {
        return vopcode == 0xB6;
    }
}
