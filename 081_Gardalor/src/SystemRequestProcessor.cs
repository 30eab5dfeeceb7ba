/*
 * Supplies server status data. ServerInfoBuilder keeps one static ServerInfoEx: its fixed fields
 * are filled once, and its live fields are refreshed on every call. The latest-record time and
 * total archive size are refreshed only when GetPeriodSince fires for the 120-second period.
 * FaviconRequestProcessor answers favicon.ico without authentication and adds no behaviour of its
 * own. StatusRequestProcessor renders an HTML page with the server name, state, start time and
 * version.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Localization;

public static class ServerInfoBuilder
{
  /// <summary>
  /// Seconds; multiplied by 1000 below to match the millisecond period GetPeriodSince is given
  /// elsewhere.
  /// </summary>
  private const int UpdateTimeoutInSeconds = 120;

  /// <summary>
  /// Shared by all callers and returned as the same object, so every caller sees later updates made
  /// to it.
  /// </summary>
  private static ServerInfoEx _serverInfo;
  private static int _updateTimestamp;
  public static ServerInfo GetMinimalServerInfo(ISingleServerConfigReader serverConfigReader, ServerStatusService serverStatusService, IServerReserving serverReserving, PlatformServicesProvider platformServicesProvider)
  {
    // Version, edition, port, init time and server problem are captured on the first call only and
    // never refreshed afterwards.
    if (_serverInfo == null)
    {
      _serverInfo = new ServerInfoEx
        {
          ServerVersion = VersionInfo.GetCurrent().ToVersionString(),
          MacroscopEdition = GatewayResolverFactory.ServerSettings.MacroscopEdition,
          ServerPort = serverConfigReader.GetServerPort(),
          ServerInitTime = GatewayResolverFactory.GetServerInitTime(),
          ServerProblem = GatewayResolverFactory.GetServerProblem()
        };
    }

    _serverInfo.IsReplicationServer = GatewayResolverFactory.IsReplication();
    _serverInfo.IsReservedModeActivated = serverReserving.IsReservedModeActived;
    _serverInfo.UnavailableConfigSynchronization = !serverStatusService.IsEnabled;
    _serverInfo.SubSystemStates = GatewayResolverFactory.GetSubSystemStates();
    _serverInfo.IncorrectConfigProblem = GatewayResolverFactory.GetIncorrectConfigProblem();
    _serverInfo.HardDrivesSMART = GatewayResolverFactory.GetHardDrivesSMART();

    var serverState = GatewayResolverFactory.GetServerState();
    var config = serverConfigReader.TryGetSingleServerConfig().Config;
    var performanceServerInfo = PerformanceInfoConverter.GetPerformanceServerInfo(
      platformServicesProvider.GetMachineInfo().HardwareInfoSnapshot());

    _serverInfo.PerformServerInfo = performanceServerInfo;
    _serverInfo.ServerState = GatewayResolverFactory.GetServerStateState();
    _serverInfo.ConfigTimeStamp = config.TimeStamp;

    // Without a server state, the archive and saving-error fields keep the values from an earlier
    // call, or their defaults.
    if (serverState != null)
    {
      _serverInfo.ArchiveWriteBytesPerSecond = serverState.ArchiveWriteBytesPerSecond();
      _serverInfo.IsErrorInDbSaving = serverState.GetIsErrorInDbSaving();
      _serverInfo.IsErrorInFramesSaving = serverState.GetIsErrorInFramesSaving();
      _serverInfo.IsErrorInAllDrivesCorrupted = serverState.GetIsErrorInAllDrivesCorrupted();
      if (TimeHelper.GetPeriodSince(ref _updateTimestamp, UpdateTimeoutInSeconds * 1000))
      {
        // A missing latest record time is stored as DateTime.MinValue.
        _serverInfo.ServerLatestRecordTime = serverState.GetServerLatestRecordTime() ?? DateTime.MinValue;
        _serverInfo.TotalArchiveSizeInMb = serverState.GetTotalArchiveSizeInMb();
      }
    }

    return _serverInfo;
  }
}

/// <summary>
/// Запрос иконки сайта для браузера по адресу /favicon.ico
/// </summary> 
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "favicon.ico", RequestProcessorType = typeof(FaviconRequestProcessor))]
class FaviconRequestProcessor : RequestProcessorBase
{
  public FaviconRequestProcessor()
  {

  }
}
/// <summary>
/// Запрос страницы статуса/информации по серверу по адресу /status
/// </summary> 
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "status", RequestProcessorType = typeof(StatusRequestProcessor))]
class StatusRequestProcessor : RequestProcessorBase
{
  private readonly IGeneralConfigParamsReader _generalConfigParams;
  private readonly ServerStatesManager _serverStatesManager;
  public StatusRequestProcessor(IGeneralConfigParamsReader generalConfigParams, ServerStatesManager serverStatesManager)
  {
    _generalConfigParams = generalConfigParams;
    _serverStatesManager = serverStatesManager;
  }

  public override void ProcessRequest()
  {
    // The localized template is filled with four arguments in order: encoded name, localized
    // state, local init time and version.
    string htmlStatus = Strings.ServerLib.HtmlServerInfoResponse;
    string serverName = Strings.ServerLib.HtmlServerNotConfigured;
    // Without a configuration, the localized not-configured text is shown as the name.
    if(_generalConfigParams.ConfigExists)
    {
      serverName = _generalConfigParams.Name;
    }

    // Only the name is HTML-encoded before insertion.
    htmlStatus = string.Format(htmlStatus,
      System.Net.WebUtility.HtmlEncode(serverName),
      EnumLocalizer.Localize(_serverStatesManager.GetServerStateState()),
      GatewayResolverFactory.GetServerInitTime().ToLocalTime(),
      VersionInfo.GetCurrent().ToVersionString());

    OutputString(htmlStatus);
  }
}
