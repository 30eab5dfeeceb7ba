using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive's view of the server it runs in (ServerContext): the server's settings, its real-time channel of
/// system events, its replication role, and the distribution of the events the archive raises itself.
/// </summary>
public partial class ArchiveServices
{
    /// <summary>False while no server runs (ServerContext has none registered) or it has no system events channel.</summary>
    public static bool IsRealTimeChannelAvailable()
    {
        try
        {
            return ServerContext.GetInstance().ServerRealTimeSystemEventsChannel != null;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    public static IRealTimeSystemEventsChannel ServerRealTimeSystemEventsChannel
    {
        get { return ServerContext.GetInstance().ServerRealTimeSystemEventsChannel; }
    }

    public static ServerSettings ServerSettings
    {
        get { return ServerContext.ServerSettings; }
    }

    public static bool IsReplicationServer()
    {
        return ServerContext.IsReplicationServer();
    }

    public static void DistributeCoreEvent(CoreEvent coreEvent)
    {
        ServerContext.DistributeCoreEvent(coreEvent);
    }
}
