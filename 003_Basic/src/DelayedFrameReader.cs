/// <summary>
/// Frame reader whose reconnect interval starts at 1000 ms instead of the base 15000 ms.
/// </summary>
public class DelayedFrameReader : FrameReaderBase
{
    public DelayedFrameReader()
    {
        ReconnectDelay = InitialDelayMs;
    }
}
