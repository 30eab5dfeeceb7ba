using System;
using Gardalor.DecodingSystem;

/// <summary>
/// Hands each frame a decoder delivers, with its status, to the handlers registered on it
/// (ConcurrentFrameLimiter implements it); disposing it stops the delivery.
/// </summary>
public interface DecodedAsyncDistributor : IDisposable
{
    void AddFrameDecodedHandler(Action<DecodedFrameStatus, IDecodedFrame> handler);

    void RemoveFrameDecodedHandler(Action<DecodedFrameStatus, IDecodedFrame> handler);
}
