/*
 * Service contract for a plugin that supplies settings for the monitored servers and receives
 * server states and heartbeats identified by URL.
 */
namespace Gardalor.Monitoring
{
    public interface IMonitoringPlugin : IService
    {
        MonitoringServerSettings[] GetMonitoringServersSettings();

        void ProcessServerState(VideoServerState serverState);

        void ProcessHeartbeat(string serverUrl);
    }
}
