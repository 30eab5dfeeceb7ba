using System;

/// <summary>
/// A subscriber's synchronous end of a decoding system (DecodedFrameStore implements it): the caller queues a frame
/// and takes the decoded one at once; popData false leaves the frame held for the next call.
/// </summary>
public interface FrameDecoder : IDisposable
{
    IDecodedFrame DecodeNext(bool popData);
}
