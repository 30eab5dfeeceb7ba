/*
 * Raw frame source: try to open, receive wrapped frames, close, and report its address and state.
 */
using Gardalor.RealTimeFrameProviding;
using MacroscopSDK;

public interface IRawFrameSource
{
    bool TryOpen();
    void Close();
    string GetSourceAddress();

    RawFrameWrapper ReceiveFrame();

    bool IsConnected();
    bool AcceptsFrames();
}
