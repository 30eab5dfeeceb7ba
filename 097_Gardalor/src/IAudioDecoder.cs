using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The synchronous sound and video decoder the decoding service hands out (SyncDecodingCluster): decodes a frame (with
/// the frames it depends on) on the caller's thread; the caller disposes it.
/// </summary>
public interface IAudioDecoder : IDisposable
{
    BufferKey DecodeVideoFrame(FrameRef fr, bool popData = true);
}
