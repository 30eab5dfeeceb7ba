/// <summary>
/// Holds a consumer request, the listener that receives its decoded frames and its own throttle,
/// all set once at construction.
/// </summary>
internal class DecodingSubscriber
{
    public readonly ConsumerRequest Descriptor;
    public readonly IDecodedFrameListener Source;
    public readonly FixedFpsThrottle Limiter;

    public DecodingSubscriber(ConsumerRequest subscriber,
        IDecodedFrameListener ckw,
        FixedFpsThrottle frameAnalyzer)
    {
        Descriptor = subscriber;
        Source = ckw;
        Limiter = frameAnalyzer;
    }
}
