/*
 * Builds the prioritised list of archive storage entries for one channel: the channel's home
 * server, plus its replication and reserving servers when they are bound, each with an extra
 * time-interval entry when that server reports LocalTimeIntervals support. The availability checks
 * look up the per-server info held by ArchiveInfoProvider, matching servers by the URL that the
 * multi-server config gives for each server id. Both checks are short-circuited until a startup
 * period has passed since the type was initialised. The startup flag and its start tick are
 * static, so every instance shares them, and once the flag is set it stays set.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.NewArchive;

internal class ArchiveSourceService : IService, IRemoteArchivesHelper
{
    /// <summary>
    /// Static, so once any instance sees the startup period pass, every instance treats it as
    /// passed for the rest of the process.
    /// </summary>
    private static bool _isServiceAccessible;
    private readonly ArchiveInfoProvider m_ArchiveInfoService;
    private readonly IChannelsConfigReader m_ChannelsConfigReader;
    private readonly IMultiServerConfigReader m_multiServerConfigReader;
    
    /// <summary>
    /// Time-interval entries use their base priority plus 5, e.g. replication intervals get 25 and
    /// reserving intervals 35; the device entry's -10 is below all of these.
    /// </summary>
    public const int DeviceArchivePriority = -10;
    public const int LocalArchivePriority = 0;
    public const int ReplicationArchivePriority = 20;
    public const int ReservingArchivePriority = 30;
    /// <summary>
    /// The long timeout goes only to the base entries of the home and replication servers and to
    /// replication time intervals. All other entries get the short one.
    /// </summary>
    public const int RemoteArchiveTimeout = 120;
    public const int ShortArchiveTimeout = 15;

    private static IMcLogger m_logger;
    private const string k_LoggerName = "RemoteArchives";

    public static IMcLogger Logger
    {
        get
        {
            // Created on the first access and reused afterwards.
            return m_logger ?? (m_logger = ErrorReporter.GetLogger(k_LoggerName));
        }
    }
    
    public ArchiveSourceService(ArchiveInfoProvider archiveInfoService, IChannelsConfigReader channelsConfigReader, IMultiServerConfigReader multiServerConfigReader)
    {
        m_ArchiveInfoService = archiveInfoService;
        m_ChannelsConfigReader = channelsConfigReader;
        m_multiServerConfigReader = multiServerConfigReader;
    }

    /// <summary>
    /// Returns an empty list when there is no channel reader, when the channel is unknown, or when
    /// no home server resolves. Otherwise it appends entries in a fixed order: home, home
    /// intervals, device, replication, replication intervals, reserving, reserving intervals.
    /// </summary>
    public List<ArchiveStorageInfo> GetFragments(Guid channelId, AuthInfo authInfo)
    {
        List<ArchiveStorageInfo> result = new List<ArchiveStorageInfo>();

        if (m_ChannelsConfigReader == null)
            return result;

        ChannelFullConfig channelConfig = m_ChannelsConfigReader.FindChannelConfig(channelId);
        if (channelConfig == null)
            return result;

        SecChannel secChannel = m_ChannelsConfigReader.FindChannelConfig(channelId).ChDef;
        Guid replicationServerId = channelConfig.Bindings.ReplicationServerId;
        Guid reservedServerId = channelConfig.Bindings.ReservedServerId;

        IServerForChannelResolver serverResolver = m_ChannelsConfigReader.ServerForChannelResolver;

        SecServer serverInfo = serverResolver.FindServerByChannel(channelId);
        if (serverInfo == null)
            return result;

        // The device entry is added only when device archive synchronisation is enabled in the
        // channel definition.
        bool archiveDeviceSynchronizationEnabled = DeviceArchiveSettings.DeviceArchiveSynchronizationEnabled(secChannel);

        string serverUrl = ClientSession.MakeUrl(serverInfo.Ip, serverInfo.Port);
        result.Add(new ArchiveStorageInfo(serverUrl, ArchiveTypes.Local, authInfo, LocalArchivePriority, RemoteArchiveTimeout));
        // During the startup period this check returns true, so time-interval entries are always
        // added then.
        if (IsNewArchiveServiceAvailable(serverUrl, authInfo))
            result.Add(new ArchiveStorageInfo(serverUrl, ArchiveTypes.LocalTimeIntervals, authInfo, LocalArchivePriority + 5, ShortArchiveTimeout));
        if (archiveDeviceSynchronizationEnabled)
            result.Add(new ArchiveStorageInfo(serverUrl, ArchiveTypes.LocalDevice, authInfo, DeviceArchivePriority, ShortArchiveTimeout));

        // Guid.Empty means no replication binding. Even with a binding, the entry is skipped if
        // the resolver returns no server.
        if (replicationServerId != Guid.Empty)
        {
            SecServer replicationServerInfo = serverResolver.FindReplicationServerByChannel(channelId);
            if (replicationServerInfo != null)
            {
                string replicationServerUrl = ClientSession.MakeUrl(replicationServerInfo.Ip, replicationServerInfo.Port);
                result.Add(new ArchiveStorageInfo(replicationServerUrl, ArchiveTypes.Local, authInfo, ReplicationArchivePriority, RemoteArchiveTimeout));
                if (IsNewArchiveServiceAvailable(replicationServerUrl, authInfo))
                    result.Add(new ArchiveStorageInfo(replicationServerUrl, ArchiveTypes.LocalTimeIntervals, authInfo, ReplicationArchivePriority + 5,
                                  RemoteArchiveTimeout));
            }
        }

        if (reservedServerId != Guid.Empty)
        {
            SecServer reservingServerInfo = serverResolver.FindReservingServerByChannel(channelId);
            if (reservingServerInfo != null)
            {
                string reservingServerUrl = ClientSession.MakeUrl(reservingServerInfo.Ip, reservingServerInfo.Port);
                // Unlike the replication server, the reserving server's base entry is typed Remote
                // and uses the short timeout.
                result.Add(new ArchiveStorageInfo(reservingServerUrl, ArchiveTypes.Remote, authInfo, ReservingArchivePriority, ShortArchiveTimeout));
                if (IsNewArchiveServiceAvailable(reservingServerUrl, authInfo))
                    result.Add(new ArchiveStorageInfo(reservingServerUrl, ArchiveTypes.LocalTimeIntervals, authInfo, ReservingArchivePriority + 5,
                                  ShortArchiveTimeout));
            }
        }

        return result;
    }

    // ===========================================================

    public bool IsUrlAvailable(string storagerUrl, AuthInfo authInfo)
    {
        // Reports false during the startup period. Afterwards it returns true unless a provider
        // entry matches the URL: an entry whose config URL matches returns true only if its info
        // is null, and an entry whose own ServerUrl matches returns false. No multi-server config
        // also means true.
        if (!IsStartupPeriodElapsed())
            return false;

        if (m_multiServerConfigReader.ConfigExists)
        {
            var servers = m_ArchiveInfoService.GetServerAvailableArchiveTypes();

            foreach (KeyValuePair<Guid, ArchiveServerInfo> pair in servers)
            {
                Guid serverId = pair.Key;
                string serverUrl = string.Empty;

                // If resolving the URL throws, it stays empty, so only the ServerUrl comparison
                // below can match this entry.
                try
                {
                    serverUrl = m_multiServerConfigReader.GetServerUrl(serverId);
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(serverUrl) && serverUrl == storagerUrl)
                {
                    if (pair.Value == null)
                        return true;

                    return false;
                }
                if(pair.Value != null && pair.Value.ServerUrl == storagerUrl)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private bool IsStartupPeriodElapsed()
    {
        if (_isServiceAccessible)
            return true;

        // Compares against the tick count captured at type initialisation with a threshold of
        // 120000.
        if (TimeHelper.Elapsed(m_ArchiveInfoServiceConnectionStarted, 120000d))
        {
            _isServiceAccessible = true;
        }

        return _isServiceAccessible;
    }

    /// <summary>
    /// Environment.TickCount is read once per process, when the type is initialised, and is shared
    /// by all instances.
    /// </summary>
    private static readonly int m_ArchiveInfoServiceConnectionStarted = Environment.TickCount;

    private bool IsNewArchiveServiceAvailable(string storagerUrl, AuthInfo authInfo)
    {
        // This defaults the opposite way from IsUrlAvailable: interval support is assumed until
        // the startup period ends.
        if (!IsStartupPeriodElapsed())
            return true;

        if (m_multiServerConfigReader.ConfigExists)
        {
            var servers = m_ArchiveInfoService.GetServerAvailableArchiveTypes();

            foreach (KeyValuePair<Guid, ArchiveServerInfo> pair in servers)
            {
                Guid serverId = pair.Key;
                string serverUrl = string.Empty;

                try
                {
                    serverUrl = m_multiServerConfigReader.GetServerUrl(serverId);
                }
                catch (Exception)
                {
                }

                // A matching server whose info does not list LocalTimeIntervals does not return
                // here, so the loop goes on to later entries.
                if (!string.IsNullOrEmpty(serverUrl) && serverUrl == storagerUrl)
                {
                    if (pair.Value == null)
                        return false;
                
                    ArchiveServerInfo serverInfo = pair.Value;
                    if (serverInfo.AvailableArchiveTypes != null && serverInfo.AvailableArchiveTypes.Contains(ArchiveTypes.LocalTimeIntervals))
                        return true;
                }
            }
        }

        // Reached when no multi-server config exists or no matching server lists
        // LocalTimeIntervals.
        return false;
    }
}
