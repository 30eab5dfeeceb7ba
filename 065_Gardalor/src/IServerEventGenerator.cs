/*
 * Real-time system event channel that can also generate system events on the server.
 */
using Gardalor.RealTimeFrameProviding;

public interface IServerEventGenerator : IRealTimeSystemEventsChannel
{
    void GenerateSystemEventOnServer(CoreEvent coreEvent);
}
