/*
 * Disposable reader that takes length and flags from a frame header and returns a counted set of
 * byte segments.
 */
using System;
using Gardalor;

internal interface IPacketReader : IDisposable
{
    uint ReadLength(IFrameHeader header);
    ushort ReadFlags(IFrameHeader header);
    ReferencedEnumerable<IReferencedBytes> ReadSegments(int count);
}
