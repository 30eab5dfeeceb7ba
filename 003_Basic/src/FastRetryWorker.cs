/// <summary>
/// A frame worker whose Configure throttle starts from MinRetryDelay instead of the default 15000.
/// </summary>
public class FastRetryWorker : CameraFrameWorker
{
    public FastRetryWorker()
    {
        InitialRetryDelay = MinRetryDelay;
    }
}
