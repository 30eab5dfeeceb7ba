using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Передача произвольных событий на сервер.
/// </summary>
public interface IServerSystemEventsChannel : IRealTimeSystemEventsChannel
{
    /// <summary>
    /// Sends a core event to the server so it is raised there.
    /// </summary>
    void GenerateSystemEventOnServer(CoreEvent coreEvent);
}
