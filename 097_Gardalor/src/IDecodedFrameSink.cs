/// <summary>
/// Callback contract that receives a decoded frame together with its decoding status.
/// </summary>
internal interface IDecodedFrameSink
{
    void OnDecodedFrame(Gardalor.DecodingSystem.DecodedFrameStatus status, DecodedFrameInfo frame);
}
