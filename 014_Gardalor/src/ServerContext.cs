using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The running server as the request processors and the server's own services reach it: the server
/// registers itself when it runs (RegisterSubscriber), and every member asks the registered server.
/// Asked before a server has registered, the members throw InvalidOperationException, except the
/// configuration operation: with no server there is nothing to lock, and the operation is allowed.
/// </summary>
public static class ServerContext
{
    private static volatile ServerHost _server;

    [ThreadStatic]
    private static bool _isOperationAllowed;
    [ThreadStatic]
    private static ServerHost _lockedServer;

    public static void RegisterSubscriber(IChannelConfigSource subscriber)
    {
        _server = (ServerHost)subscriber;
    }

    public static ServerHost GetInstance()
    {
        var server = _server;
        if (server == null)
            throw new InvalidOperationException("No server is running");
        return server;
    }

    public static CommonConfig Config
    {
        get { return GetInstance().Config; }
    }

    public static ServerSettings ServerSettings
    {
        get { return GetInstance().ServerSettings; }
    }

    /// <summary>The running server's state, as its start keeps it in the server's state holder.</summary>
    public static ServerStates GetState()
    {
        return GetInstance().HeldServerState;
    }

    public static Guid ServerGuid()
    {
        return GetInstance().ServerGuid();
    }

    public static Guid GetServerGuid()
    {
        return ServerGuid();
    }

    public static Guid GetServerId()
    {
        return ServerGuid();
    }

    public static int ServerPort()
    {
        return GetInstance().ServerPort();
    }

    /// <summary>The server's video input to clients: its multicast sender (null before the server has made it).</summary>
    public static object GetVideoIn()
    {
        return GetInstance().Owner;
    }

    public static bool IsReplicationServer()
    {
        return GetInstance().IsReplicationServer;
    }

    public static bool HasServerChannel(Guid channelId)
    {
        return GetInstance().IsChannelOnThisServer(channelId);
    }

    /// <summary>
    /// A channel this server only holds as the reserve server of another is not served from here.
    /// </summary>
    public static bool IsChannelFaulted(Guid channelId)
    {
        return GetInstance().IsReservingChannel(channelId);
    }

    public static RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId)
    {
        return GetInstance().GetServerRealTimeCameraChannel(channelId);
    }

    public static ArchiveReader GetArchiveReader()
    {
        return GetInstance().GetArchiveReader();
    }

    public static ArchiveReader GetArchiveUtility()
    {
        return GetArchiveReader();
    }

    /// <summary>The server's archive as the archive processors read its data (its archive manager).</summary>
    public static ArchiveManager2 GetCameraDataProvider()
    {
        return (ArchiveManager2)GetArchiveReader();
    }

    public static IArchiveEventsReader GetArchiveEventsReader()
    {
        return GetInstance().GetArchiveEventsReader();
    }

    public static ReplicationInfo GetReplicationInfo()
    {
        return GetInstance().GetReplicationInfo();
    }

    public static void SetManualReplication(bool isEnabled)
    {
        GetInstance().IsManualReplicationEnabled = isEnabled;
    }

    public static void DistributeCoreEvent(CoreEvent coreEvent)
    {
        GetInstance().DistributeCoreEvent(coreEvent);
    }

    public static object GetGuardantHandle()
    {
        return GetInstance().GetServerHandle();
    }

    public static SubSystemStates GetSubsystemStates()
    {
        return GetInstance().SubSystemStatus;
    }

    public static IncorrectConfigProblem IncorrectConfigProblem()
    {
        return GetInstance().IncorrectConfigProblem;
    }

    public static List<DriveHardwareSmartInfo> GetAllSMARTData()
    {
        return GetInstance().DriveSmartInfos;
    }

    public static LicParams LicenseParameters
    {
        get { return GetInstance().LicenseParameters; }
    }

    public static ServerProblems GetServerProblem()
    {
        return GetInstance().Problems;
    }

    /// <summary>
    /// The server's state as the server info tells it, with the problem the server reports when it has one.
    /// </summary>
    public static string GetServerStateDescription()
    {
        var server = GetInstance();
        var problem = server.Problems;
        return problem == ServerProblems.None
            ? server.ServerState.ToString()
            : string.Format("{0}: {1}", server.ServerState, problem);
    }

    /// <summary>
    /// What keeps the server's archive from writing, from its archive figures; empty when nothing does.
    /// </summary>
    public static string GetServerArchiveProblemsDescription()
    {
        var archive = GetArchiveReader();
        if (archive != null && archive.HasAllDrivesCorrupted())
            return "Недоступны все диски архива";
        return string.Empty;
    }

    public static DateTime GetServerInitTime()
    {
        return GetInstance().StartedAtUtc;
    }

    public static bool IsEnableManualReplication()
    {
        return GetInstance().IsManualReplicationEnabled;
    }

    /// <summary>Whether the server is reserving channels of other servers now.</summary>
    public static bool IsReservedModeActivated()
    {
        return GetInstance().IsReservedModeActivated();
    }

    /// <summary>
    /// Unblocks a server locked by too many restarts in a row: the start counter is removed, so the next start is
    /// not locked (UnblockServerRequestProcessor, ApplyServerSettingsRequestProcessor).
    /// </summary>
    public static void UnlockServer()
    {
        GetInstance().DeleteConfigFile();
    }

    /// <summary>Whether the server is applying a new configuration now (its configuration update lock is held).</summary>
    public static bool IsApplyingSingleServerConfig()
    {
        return GetInstance().IsUpdatingConfig;
    }

    /// <summary>
    /// Tries to take the running server's configuration update lock for this thread; IsOperationAllowed
    /// then tells whether it was taken, and EndConfigOperation releases it.
    /// </summary>
    public static void BeginConfigOperation()
    {
        var server = _server;
        _lockedServer = null;
        _isOperationAllowed = true;
        if (server == null)
            return;
        _isOperationAllowed = server.TryLockUpdateConfig();
        if (_isOperationAllowed)
            _lockedServer = server;
    }

    public static bool IsOperationAllowed()
    {
        return _isOperationAllowed;
    }

    public static void EndConfigOperation()
    {
        var server = _lockedServer;
        _lockedServer = null;
        if (server != null)
            server.UnlockUpdateConfig();
    }
}
