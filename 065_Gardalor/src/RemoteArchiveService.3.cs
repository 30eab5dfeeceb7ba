/*
 * Builds the list of archive endpoints a channel's fragments are loaded from, using the client's
 * common configuration and the archive servers known to ArchiveInfoService. The channel's server
 * gives a device endpoint, plus screenshot and cache endpoints when the server offers screenshots
 * or device sync is enabled. Bound replication and reserving servers add their own entries. Cloud
 * archive bindings with resolvable URLs replace all of that. Until 120 seconds after the type's
 * static fields are set, servers are assumed to support screenshots and no URL is reported as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;

internal class RemoteArchiveService:
  Gardalor.IService,
  IEventRouter
{
  /// <summary>
  /// Set once the startup delay has passed, so later calls skip the tick check; it is static and
  /// shared by all instances.
  /// </summary>
  private static bool _startupDelayPassed;

  private readonly ArchiveInfoService _archiveInfoService;

  private readonly ConfigProvider2 _configProvider;

  /// <summary>
  /// These are priority values passed as the fourth ArchiveEndpoint argument: device cache -10,
  /// primary 0, replication 20, reserving 30. Screenshot endpoints use 5, 25 and 35, five above
  /// their server's entry.
  /// </summary>
  public const int DeviceSyncPriority = -10;

  public const int PrimaryPriority = 0;

  public const int ReplicationPriority = 20;

  public const int ReservingPriority = 30;

  public const int DefaultWindowSeconds = 120;

  public const int DefaultPriority = 15;

  private static Gardalor.IMcLogger _logger;
  private const string LoggerName = "RemoteArchives";
  /// <summary>
  /// The logger is created on first access and reused after that.
  /// </summary>
  public static Gardalor.IMcLogger Logger { get => _logger ?? (_logger = ErrorLogger.GetLogger(LoggerName)); }

  public RemoteArchiveService(ArchiveInfoService archiveInfoService, ConfigProvider2 configProvider)
  {
    _archiveInfoService = archiveInfoService;
    _configProvider = configProvider;
  }

  public List<ArchiveEndpoint> GetFragmentsForChannel(Guid channelId, AuthInfo authInfo)
  {
    // A missing config, channel or channel server yields an empty list.
    CommonConfig config =
      _configProvider.GetClientCommonConfig(authInfo, _configProvider.GetConnectionSettings());
    List<ArchiveEndpoint> archiveList = new List<ArchiveEndpoint>();
    if (config == null)
    {
      return archiveList;
    }
    SecChannel channel = config.ChannelsConfig.GetChannel(channelId);
    if (channel == null)
    {
      return archiveList;
    }
    SecServer serverByChannel = config.GetServerByChannel(channelId);
    if (serverByChannel == null)
    {
      return archiveList;
    }

    Guid replicationServerId = Guid.Empty;
    Guid reservedServerId = Guid.Empty;
    ChannelBindings channelBindings;
    if (config.ChannelsBindings.TryGetValue(channelId, out channelBindings) && channelBindings != null)
    {
      // When cloud bindings resolve to at least one URL, only cloud endpoints are returned and the
      // server, replication and reserving entries are skipped. If none resolve, the normal list
      // below is built.
      if (channelBindings.ArchiveInfoInCloud.Any())
      {
        List<string> cloudServerUrls = GetCloudServerUrls(channelId, channelBindings, config);
        if (cloudServerUrls.Any())
        {
          foreach (string cloudUrl in cloudServerUrls)
          {
            ArchiveEndpoint archiveInfo = new ArchiveEndpoint(cloudUrl, ArchiveTypes.Device, authInfo, 0, DefaultWindowSeconds);
            archiveList.Add(archiveInfo);
          }
          return archiveList;
        }
      }
      // These ids stay empty when the channel has no bindings, which skips both the replication
      // and the reserving sections.
      replicationServerId = channelBindings.ReplicationServerId;
      reservedServerId = channelBindings.ReservedServerId;
    }

    bool deviceArchiveSynchronizationEnabled =
      DeviceSyncPolicy.DeviceArchiveSynchronizationEnabled(channel);
    string serverUrl = EndpointFormatter.FormatUrl(serverByChannel.Ip, serverByChannel.Port);
    archiveList.Add(new ArchiveEndpoint(serverUrl, ArchiveTypes.Device, authInfo, 0, DefaultWindowSeconds));

    // During the startup delay this is true, so a screenshot endpoint is added without checking
    // the server's archive types.
    if (SupportsScreenshots(serverUrl, authInfo))
    {
      archiveList.Add(new ArchiveEndpoint(serverUrl, ArchiveTypes.JpegScreenshot, authInfo, 5, DefaultPriority));
    }
    if (deviceArchiveSynchronizationEnabled)
    {
      archiveList.Add(new ArchiveEndpoint(serverUrl, ArchiveTypes.Cache, authInfo, DeviceSyncPriority, DefaultPriority));
    }

    if (replicationServerId != Guid.Empty)
    {
      SecServer serverByImitatorId = config.GetReplicationServerByChannel(channelId);
      if (serverByImitatorId != null)
      {
        string replicationUrl =
          EndpointFormatter.FormatUrl(serverByImitatorId.Ip, serverByImitatorId.Port);
        archiveList.Add(new ArchiveEndpoint(replicationUrl, ArchiveTypes.Device, authInfo, ReplicationPriority, DefaultWindowSeconds));

        if (SupportsScreenshots(replicationUrl, authInfo))
        {
          archiveList.Add(new ArchiveEndpoint(replicationUrl, ArchiveTypes.JpegScreenshot, authInfo, 25, DefaultPriority));
        }
      }
    }

    if (reservedServerId != Guid.Empty)
    {
      SecServer server = config.GetReservingServerByChannel(channelId);
      if (server != null)
      {
        string reservedUrl =
          EndpointFormatter.FormatUrl(server.Ip, server.Port);
        // The reserving server is reached through its MoveCache archive type rather than a device
        // archive.
        archiveList.Add(new ArchiveEndpoint(reservedUrl, ArchiveTypes.MoveCache, authInfo, ReservingPriority, DefaultPriority));

        if (SupportsScreenshots(reservedUrl, authInfo))
        {
          archiveList.Add(new ArchiveEndpoint(reservedUrl, ArchiveTypes.JpegScreenshot, authInfo, 35, DefaultPriority));
        }
      }
    }
    return archiveList;
  }

  public bool IsNewServerUrl(string url, AuthInfo authInfo)
  {
    // During the startup delay no URL counts as new.
    if (!IsStartupDelayElapsed())
    {
      return false;
    }
    CommonConfig commonConfig =
      _configProvider.GetClientCommonConfig(authInfo, _configProvider.GetConnectionSettings());
    if (commonConfig != null)
    {
      foreach (KeyValuePair<Guid, ArchiveServerInfo> archiveServerInfo in _archiveInfoService.GetArchiveServers())
      {
        Guid key = archiveServerInfo.Key;
        string configuredUrl = commonConfig.GetServerUrl(key);

        // The first known server whose configured URL matches decides: the URL is new only when
        // that server has no archive info yet. A server whose reported URL matches makes it not
        // new. A URL that matches nothing, or a missing config, counts as new.
        if (!string.IsNullOrEmpty(configuredUrl) && configuredUrl == url)
        {
          if (archiveServerInfo.Value == null)
          {
            return true;
          }
          return false;
        }

        if (archiveServerInfo.Value != null && archiveServerInfo.Value.ServerUrl == url)
        {
          return false;
        }
      }
    }
    return true;
  }

  private static bool IsStartupDelayElapsed()
  {
    if (_startupDelayPassed)
    {
      return true;
    }
    // The 120000 ms span is measured from StartTickCount, which is read when the type's static
    // fields are initialized.
    if (SecurityConfig.HasElapsedSince(RemoteArchiveService.StartTickCount, 120000.0))
    {
      _startupDelayPassed = true;
    }
    return _startupDelayPassed;
  }

  private static List<string> GetCloudServerUrls(Guid channelId, Gardalor.Config.ChannelBindings bindings, CommonConfig appConfig)
  {
    // Only intervals that are ordered, end after DateTime.MinValue, belong to this channel and
    // name a server are kept. Server ids are deduplicated before lookup, so two ids sharing one
    // URL still give two entries, and ids with no configured URL are dropped.
    return (from info in bindings.ArchiveInfoInCloud
            where
                info.beginningPoint <= info.endingPoint &&
                info.endingPoint > DateTime.MinValue &&
                info.channelId == channelId &&
                info.serverId != Guid.Empty
            select info.serverId).Distinct().Select(appConfig.GetServerUrl).Where((string s) => !string.IsNullOrEmpty(s)).ToList();
  }

  private bool SupportsScreenshots(string url, AuthInfo authInfo)
  {
    if (!IsStartupDelayElapsed())
    {
      return true;
    }
    CommonConfig commonConfig =
      _configProvider.GetClientCommonConfig(authInfo, _configProvider.GetConnectionSettings());
    if (commonConfig != null)
    {
      foreach (KeyValuePair<Guid, ArchiveServerInfo> archiveServerInfo in _archiveInfoService.GetArchiveServers())
      {
        Guid key = archiveServerInfo.Key;
        string configuredUrl = commonConfig.GetServerUrl(key);
        // A matched server without JpegScreenshot does not end the search; the loop goes on to
        // other servers with the same configured URL. A matched server with no info returns false
        // at once.
        if (!string.IsNullOrEmpty(configuredUrl) && configuredUrl == url)
        {
          if (archiveServerInfo.Value == null)
          {
            return false;
          }

          ArchiveServerInfo value = archiveServerInfo.Value;
          if (value.AvailableArchiveTypes != null && value.AvailableArchiveTypes.Contains(ArchiveTypes.JpegScreenshot))
          {
            return true;
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Read once, at type initialization, as the reference point for the startup delay.
  /// </summary>
  private static readonly int StartTickCount = Environment.TickCount;
}
