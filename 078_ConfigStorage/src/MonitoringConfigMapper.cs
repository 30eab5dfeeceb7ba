/*
 * Converts monitoring settings between the stored config and their REST description, in both
 * directions. ToRestMonitoringInfo builds a new description from a MonitoringInfo, while
 * ModifyConfig writes a description back into config.MonitoringInfo in place. Proxy settings are
 * applied only when the description carries them, and a proxy server id is accepted only if config
 * knows that server.
 */
using System.Linq;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;

internal class MonitoringConfigMapper
{
    public RestMonitoringInfoDescription ToRestMonitoringInfo(MonitoringInfo monitoringInfo)
    {
        var restMonitoringProxySettings = new RestMonitoringProxySettings()
        {
            ProxyServerEnabled = monitoringInfo.ProxySettings.IsProxyServerEnabled,
            ProxyServerId = monitoringInfo.ProxySettings.ProxyServerId,
        };
        return new RestMonitoringInfoDescription
        {
            MonitoringEnabled = monitoringInfo.MonitoringIsEnabled,
            Password = monitoringInfo.MonitoringPass,
            MonitoringUrl = monitoringInfo.MonitoringUrl,
            ServerIds = monitoringInfo.ServerForMonitoring,
            MonitoringPushIntervalSeconds = (int)(monitoringInfo.MonitoringPushIntervalMs / 1000),
            MonitoringNewServerEnabled = monitoringInfo.MonitoringNewServerEnabled,
            ProxySettings = restMonitoringProxySettings
        };
    }

    public void ModifyConfig(CommonConfig config, RestMonitoringInfoDescription restMonitoringInfo)
    {
        var monitoringInfo = config.MonitoringInfo;

        monitoringInfo.MonitoringIsEnabled = restMonitoringInfo.MonitoringEnabled;
        monitoringInfo.MonitoringPass = restMonitoringInfo.Password;
        monitoringInfo.MonitoringUrl = restMonitoringInfo.MonitoringUrl;
        // Converts seconds back to milliseconds, so 30 becomes 30000.
        monitoringInfo.MonitoringPushIntervalMs = restMonitoringInfo.MonitoringPushIntervalSeconds * 1000;
        monitoringInfo.MonitoringNewServerEnabled = restMonitoringInfo.MonitoringNewServerEnabled;

        // When this is true the supplied ServerIds are ignored and replaced by the id of every
        // server currently in config; any other value stores ServerIds as given.
        if (restMonitoringInfo.IncludeAllServers == true)
        {
            var serverIds = config.Servers.Select(server => server.Id).ToList();
            monitoringInfo.ServerForMonitoring = serverIds;
        }
        else
            monitoringInfo.ServerForMonitoring = restMonitoringInfo.ServerIds;

        // A missing proxy block leaves the stored proxy settings unchanged, but the fields above
        // have already been written.
        if (restMonitoringInfo.ProxySettings == null) return;

        var restProxySettings = restMonitoringInfo.ProxySettings;
        var proxySettings = monitoringInfo.ProxySettings;
        proxySettings.IsProxyServerEnabled = restProxySettings.ProxyServerEnabled;
        // Disabling stores only the flag and keeps the previous ProxyServerId.
        if (restProxySettings.ProxyServerEnabled == false) return;

        // The exception comes after the other fields and the enabled flag have been changed, so
        // the config is left partly modified.
        if (config.GetServer(restProxySettings.ProxyServerId) == null)
        {
            throw new RestParsingException($"Server with id {restProxySettings.ProxyServerId} not found in config");
        }
        proxySettings.ProxyServerId = restProxySettings.ProxyServerId;
    }
}
