/// <summary>
/// Reconnecting worker whose retry timer uses 1000, not 15000, plus jitter.
/// </summary>
public class FastRetryWorker : ReconnectingWorker
    {
    public FastRetryWorker()
    {
        retryDelay = InitialRetryDelay;
    }
}
