/*
 * Declares a disposable reader exposing frame identifiers and flags, and reading a requested
 * number of frames.
 */
using Gardalor;
using System;

internal interface IBinaryFrameReader : IDisposable
{
    uint GetFrameId(IFrameHandle frame);

    ushort GetFrameFlags(IFrameHandle frame);

    ReferencedEnumerable<IReferencedBytes> ReadFrames(int count);
}
