/// <summary>
/// What a data query's frames processor (DataWorkerFramesProcessor) asks of its connection's overload control
/// (ConcurrencyLimiter): the connection's state and how far the limit on its queues is raised.
/// </summary>
public interface DataQueryCallback
{
    Gardalor.ClientServer.WebSockets.ConnectionOverloadStatus GetConnectionStatus();

    double GetQueuesLoadFactor();
}
