/*
 * Builds a monitoring snapshot from a CommonConfig and sends it to a monitoring endpoint. The
 * snapshot holds the servers selected for monitoring, each with its enabled cameras found through
 * channel bindings. Nothing is sent when the monitoring URL is empty. The target is either the
 * proxy's URLs or one URL rebuilt from the configured address. Sending tries the local URL first
 * unless the shared availability monitor has marked it unavailable, then falls back to the
 * external URL; the monitor is updated after a failed local send through a proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Monitoring;
using Gardalor.Network;
using Gardalor.Util;

internal class MonitoringInfoPusher : IMonitoringInfoPusher
{
    private readonly IMonitoringInfoSender _monitoringInfoSender;
    private readonly ServersUrlAvailabilityMonitor _serversUrlAvailabilityMonitor;

    private readonly Gardalor.IMcLogger _logger =
        ConfigStorageLoggers.ConfigStorageLogger;

    public MonitoringInfoPusher(
        ServersUrlAvailabilityMonitor serversUrlAvailabilityMonitor,
        IMonitoringInfoSender monitoringInfoSender)
    {
        _serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;
        _monitoringInfoSender = monitoringInfoSender;
    }

    public async Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig)
    {
        try
        {
            // Send failures are caught and logged inside, so a false result comes from the
            // preparation steps, such as URL handling, building the structure or logging.
            await PushMonitoringInfoInternalAsync(commonConfig);
            return true;
        }
        catch (Exception ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex,
                "Непредвиденная ошибка при отправке данных в мониторинг.");
            return false;
        }
    }

    private async Task PushMonitoringInfoInternalAsync(CommonConfig commonConfig)
    {
        var monitoringInfo = commonConfig.MonitoringInfo;
        // A null or empty URL skips the push entirely, and the caller still gets true.
        if (!string.IsNullOrEmpty(monitoringInfo.MonitoringUrl))
        {
            // Disabled monitoring still sends a push, but with an empty server list, so the
            // endpoint receives a structure with no servers.
            var serverForMonitoring = monitoringInfo.MonitoringIsEnabled
                ? monitoringInfo.ServerForMonitoring
                : new List<Guid>();

            var serverUrl = BuildMonitoringServerUrl(monitoringInfo.MonitoringUrl);
            // When the proxy is enabled, its local and external URLs are used instead of the
            // configured monitoring address.
            var monitoringServerUrls = monitoringInfo.ProxySettings.IsProxyServerEnabled
                ? monitoringInfo.ProxySettings.ProxyServerUrls
                : new ServerUrls(serverUrl);

            var monitoringStructureInfo = ConstructMonitoringStructureInfo(serverForMonitoring, commonConfig);
            LogMonitoringInfo(commonConfig);

            try
            {
                await SendMonitoringInfoAsync(monitoringServerUrls, monitoringStructureInfo, monitoringInfo);
            }
            catch (Exception ex)
            {
                ConfigStorageLoggers.LogExceptionInfo(ex,
                    $"Не удалось отправить данные на облако мониторинга, возможно, неправильно указан адрес: {monitoringServerUrls}");
            }
        }
    }

    private static string BuildMonitoringServerUrl(string url)
    {
        var netWorkProtocol = UrlHelper.GetNetworkProtocolFromUrl(url);

        var host = UrlHelper.GetHostFromUrl(url);
        // The URL is rebuilt from its parsed protocol, host and port; 8889 is passed to the port
        // lookup together with the URL.
        var port = UrlHelper.GetPortFromUrl(url, 8889);

        return UrlBuilder.BuildUrl(host, port,
            netWorkProtocol);
    }

    private static MonitoringStructureInfo ConstructMonitoringStructureInfo(List<Guid> serverIdsForMonitoring,
        CommonConfig commonConfig)
    {
        var serversForMonitoring = new List<MonitoringServerInfo>();
        // Ids that GetServer cannot resolve are filtered out below. A duplicated id yields two
        // server entries that share one camera list.
        var serverIdToAttachedCamerasMap = ConstructServerIdToAttachedCamerasMap(serverIdsForMonitoring, commonConfig);

        foreach (var server in serverIdsForMonitoring
                     .Select(commonConfig.GetServer)
                     .Where(server => server != null))
        {
            var camerasOfServer = ConstructMonitoringCamerasInfos(serverIdToAttachedCamerasMap[server.Id],
                commonConfig);
            var monitoringServerInfo =
                new MonitoringServerInfo(server.Name, server.GetServerUrl(), server.Id, camerasOfServer);
            serversForMonitoring.Add(monitoringServerInfo);
        }

        return new MonitoringStructureInfo(commonConfig.Id, serversForMonitoring);
    }

    private static Dictionary<Guid, List<Guid>> ConstructServerIdToAttachedCamerasMap(List<Guid> serverIds,
        CommonConfig commonConfig)
    {
        var serverIdToAttachedCamerasMap = new Dictionary<Guid, List<Guid>>();
        foreach (var serverId in serverIds)
        {
            // Pre-seeding gives selected servers without cameras an empty list, and it limits the
            // loop below to selected servers.
            serverIdToAttachedCamerasMap[serverId] = new List<Guid>();
        }

        // Bindings are keyed by camera id. For example, cameras A and B are bound to S1 and camera
        // C to S2; with only S1 selected the result is {S1: [A, B]}.
        foreach (var channelBindingPair in commonConfig.ChannelsBindings)
        {
            var cameraId = channelBindingPair.Key;
            var serverId = channelBindingPair.Value.ServerId;

            if (serverIdToAttachedCamerasMap.ContainsKey(serverId))
            {
                serverIdToAttachedCamerasMap[serverId].Add(cameraId);
            }
        }

        return serverIdToAttachedCamerasMap;
    }

    private static List<MonitoringCameraInfo> ConstructMonitoringCamerasInfos(IEnumerable<Guid> camerasIds,
        CommonConfig commonConfig)
    {
        return camerasIds
            .Select(cameraId => commonConfig.ChannelsConfig.GetChannel(cameraId))
            .Where(channel => !channel.IsDisabled)
            .Select(channel => new MonitoringCameraInfo(channel.Name, channel.Ip, channel.Id))
            .ToList();
    }

    private void LogMonitoringInfo(CommonConfig config)
    {
        var monitoringInfo = config.MonitoringInfo;

        var logText = $"Save servers monitoring info: isEnabled = {monitoringInfo.MonitoringIsEnabled}," +
                      $" url = {monitoringInfo.MonitoringUrl}";

        // The servers listed here follow the same enabled-or-empty choice as the push; servers
        // that cannot be resolved appear as "null".
        if (monitoringInfo.MonitoringIsEnabled)
        {
            foreach (var serverId in monitoringInfo.ServerForMonitoring)
            {
                var secServer = config.GetServer(serverId);
                var serverUrlStr = secServer == null ? "null" : secServer.GetServerUrl();

                logText += $", server: {serverUrlStr}";
            }
        }
        else
        {
            logText += ", servers: EMPTY";
        }

        _logger.LogInfo(logText);
    }

    private async Task SendMonitoringInfoAsync(ServerUrls urlsToSend,
        MonitoringStructureInfo monitoringStructureInfo, MonitoringInfo monitoringInfo)
    {
        // The flag stays false both when the local URL is skipped and when sending to it fails.
        var isLocalUrlSent = false;

        var localUrl = urlsToSend.LocalUrl;
        var externalUrl = urlsToSend.ExternalUrl;

        try
        {
            // A local URL marked unavailable is not attempted, so the send goes straight to the
            // external URL.
            if (!_serversUrlAvailabilityMonitor.IsUrlUnavailable(localUrl))
            {
                await _monitoringInfoSender.SendMonitoringInfoAsync(monitoringStructureInfo, monitoringInfo,
                    localUrl);
                isLocalUrlSent = true;
            }
        }
        catch (WebException)
        {
            // With no external fallback, the WebException propagates to the caller's catch, which
            // logs it.
            if (string.IsNullOrEmpty(externalUrl))
                throw;

            if (monitoringInfo.ProxySettings.IsProxyServerEnabled)
            {
                // The local URL is marked unavailable only in proxy mode, so later pushes through
                // the proxy skip it.
                _serversUrlAvailabilityMonitor.MarkUrlUnavailable(localUrl);
            }
        }

        // Only a WebException reaches this fallback. If the local URL was skipped and there is no
        // external URL, nothing is sent and nothing is logged.
        if (!isLocalUrlSent && !string.IsNullOrEmpty(externalUrl))
        {
            await _monitoringInfoSender.SendMonitoringInfoAsync(monitoringStructureInfo, monitoringInfo,
                externalUrl);
        }
    }
}
