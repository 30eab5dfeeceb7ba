/// <summary>
/// Value type carrying raw image bytes, a pixel format and two subscriber references.
/// </summary>
public struct FrameInput
{
    public byte[] ImageData;
    public DecodingSubscriber Subscriber;
    public Gardalor.McPixelFormats PixelFormat;
    public DecodingSubscriber TargetSubscriber;
}
