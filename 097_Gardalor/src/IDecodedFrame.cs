using System;
using Gardalor;

/// <summary>
/// A decoded frame as distributors hand it to their subscribers (ReferencedFrame, DirectViewFrame and
/// DecodedFrameReference implement it): the decoding system reads the time it came in, its coding and whether it
/// depends on the frames before it, and gives it back (Dispose) when no subscriber takes it.
/// </summary>
public interface IDecodedFrame : IDisposable
{
    DateTime ReceivedTime { get; }

    bool HasDependencies { get; }

    FrameEncodingFormats EncodingFormat { get; }
}
