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

    /// <summary>Null while no server runs (the archive worker then finds no drive enabled for archive or database).</summary>
    public static ServerSettings ServerSettings
    {
        get
        {
            try
            {
                return ServerContext.ServerSettings;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    public static bool IsReplicationServer()
    {
        return ServerContext.IsReplicationServer();
    }

    /// <summary>No configuration names an archive-server role (one that keeps other servers' replicated archives):
    /// false, so the replication synchronizer follows its schedule (ReplicationServerInfo).</summary>
    public static bool IsArchiveServer()
    {
        return false;
    }

    public static void DistributeCoreEvent(CoreEvent coreEvent)
    {
        ServerContext.DistributeCoreEvent(coreEvent);
    }
}
