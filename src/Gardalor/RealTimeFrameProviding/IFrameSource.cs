/*
 * Contract for a frame source: check availability, start, report its endpoint text, and pull raw
 * frames while it can continue.
 */
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.RealTimeFrameProviding {
public interface IFrameSource
{
    bool IsAvailable();
    void Start();
    string GetEndpointString();
    RawFrameWrapper ReceiveFrame();
    bool CanContinue();
    bool HasNextFrame();
}
}
