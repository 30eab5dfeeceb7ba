/*
 * Records the monitoring flag and URL from a config, logs a summary, and uploads a snapshot of the
 * monitored servers and their enabled channels to a cloud endpoint on a background task. The
 * snapshot is sent with the user name and the lowercase hex SHA-1 of the password. Upload failures
 * are retried every two seconds. Retries stop once a later PushMonitoringInfo call turns
 * monitoring off or changes the URL, which the loop detects through the two shared fields. When
 * monitoring is off but a URL is set, a snapshot with no servers is still sent.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Monitoring;
using Gardalor.Network;
using Gardalor.Util;
using Newtonsoft.Json;
using SylaFen.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

public class MonitoringInfoPublisher
{
    private readonly DisabledFeaturesInfo m_ProxySettingsHolder;

    /// <summary>
    /// Written by PushMonitoringInfo on the caller's thread and read by retry loops running on
    /// thread-pool tasks through CheckChangeUrlOrChangeEnabledStatus.
    /// </summary>
    private volatile bool m_monitoringIsEnabled;
    private string m_monitoringUrl;

    private readonly Gardalor.IMcLogger m_logger = LoggerHub.ConfigStorageLogger;

    public MonitoringInfoPublisher(DisabledFeaturesInfo pr)
    {
        m_ProxySettingsHolder = pr;
    }

    public void PushMonitoringInfo(CommonConfig config)
    {
        // Returns before the fields are updated, so the stored flag and URL keep their previous
        // values and any running retry loop keeps its old view.
        if (m_ProxySettingsHolder.IsMonitoringDisabled())
            return;
        
        var message = $"Сохраняем информацию о мониторинге серверов: isEnabled: {config.MonitoringInfo.MonitoringIsEnabled}," +
                    $" url: {config.MonitoringInfo.MonitoringUrl}";

        // Both fields are stored before any send starts. A retry loop still running from an
        // earlier push compares against these new values and stops if monitoring is now off or the
        // URL differs.
        m_monitoringIsEnabled = config.MonitoringInfo.MonitoringIsEnabled;
        m_monitoringUrl = config.MonitoringInfo.MonitoringUrl;

        if (m_monitoringIsEnabled)
        {
            foreach (var server in config.MonitoringInfo.ServerForMonitoring)
            {
                // Monitored IDs with no matching server are left out of the log message.
                var serverObj = config.Servers.FirstOrDefault(x => x.Id == server);
                if (serverObj != null)
                    message += $", server: {serverObj.GetServerUrl()}";
            }

            if (!string.IsNullOrEmpty(config.MonitoringInfo.MonitoringUrl))
            {
                // The call does not wait for the upload, so PushMonitoringInfo returns and logs
                // before the post completes.
                SendMonitoringServersInfoAsync(config.MonitoringInfo.ServerForMonitoring, m_monitoringUrl, config);
            }
        }
        else
        {
            message += ", servers: EMPTY";

            if (!string.IsNullOrEmpty(config.MonitoringInfo.MonitoringUrl))
            {
                // An empty list makes the uploaded snapshot carry the config ID with zero servers.
                SendMonitoringServersInfoAsync(new List<Guid>(), m_monitoringUrl, config);
            }
        }

        m_logger.LogInfo(message);
    }

    private void SendMonitoringServersInfoAsync(List<Guid> servers, string serverUrl, CommonConfig config)
    {
        // Nothing awaits this task, so every exception is caught and logged inside it.
        Task.Run(async () =>
        {
            try
            {
                var mServers = new List<MonitoringServerInfo>();
                foreach (var server in servers)
                {
                    var currentServer = config.Servers.FirstOrDefault(x => x.Id == server);
                    if (currentServer != null)
                    {
                        var cameras = new List<MonitoringCameraInfo>();
                        foreach (var channelBinding in config.ChannelsBindings)
                        {
                            // A channel becomes a camera only when it is bound to this server and
                            // not disabled. For example, three bindings to the server with one
                            // disabled channel yield two cameras.
                            if (channelBinding.Value.ServerId == currentServer.Id)
                            {
                                var channel = config.ChannelsConfig.GetChannel(channelBinding.Key);
                                if (!channel.IsDisabled)
                                {
                                    cameras.Add(new MonitoringCameraInfo(channel.Name, channel.Ip, channel.Id));
                                }
                            }
                        }
                        mServers.Add(new MonitoringServerInfo(currentServer.Name, currentServer.GetServerUrl(), 
                            currentServer.Id, cameras));
                    }
                }

                var monitoringInfo = new MonitoringStructureInfo(config.Id, mServers);

                string hash;
                using (SHA1Managed sha1 = new SHA1Managed())
                {
                    var pass = Encoding.UTF8.GetBytes(config.MonitoringInfo.MonitoringPass);
                    var result = sha1.ComputeHash(pass);
                    // SHA-1 gives 20 bytes, each formatted as two lowercase hex digits, so the
                    // result is a 40-character string.
                    hash = string.Join("", result.Select(b => b.ToString("x2")).ToArray());
                }

                await SaveMonitoringInfoToCloud(monitoringInfo, serverUrl, 
                    config.MonitoringInfo.MonitoringUserName, hash);
            }
            catch (Exception e)
            {
                ErrorLogger.LogExceptionWithMessage(e, "Непредвиденная ошибка при получении данных о сервере.");
            }
        });
    }

    private async Task SaveMonitoringInfoToCloud(MonitoringStructureInfo monitoringInfo, string url, string logic, string pass)
    {
        // The loop ends only after a successful post or when CheckChangeUrlOrChangeEnabledStatus
        // reports a change.
        while (true)
        {
            var monitoringInfoJson = JsonConvert.SerializeObject(
                new SerializedDataWithAuth<MonitoringStructureInfo>(logic, pass, monitoringInfo));

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    var host = UrlHelper.GetHostFromUrl(url);

                    // 8889 is passed to the helper as the default port.
                    int port = UrlHelper.GetPortFromUrl(url, 8889);

                    var httpUrl = UrlBuilder.BuildUrl(host, port, NetworkProtocol.Http);

                    StringContent content = new StringContent(monitoringInfoJson, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync($"{httpUrl}/api/SaveMonitoringServers", content).ConfigureAwait(false))
                    {
                        // A non-success status throws here, so it takes the same logging and retry
                        // path as a network error.
                        response.EnsureSuccessStatusCode();
                    }
                    return;
                }
                catch (Exception e)
                {
                    LoggerHub.LogExceptionWithMessage(e,
                        $"Не удалось отправить данные на облако мониторинга, возможно, неправильно указан адрес: {url}");

                    // Compares the URL this loop was started with against the current field value.
                    if (CheckChangeUrlOrChangeEnabledStatus(url))
                        return;

                    await Task.Delay(2000);
                }
            }
        }
    }

    private bool CheckChangeUrlOrChangeEnabledStatus(string url)
    {
        var isNotChangeUrl = url.Equals(m_monitoringUrl);
        // Returns true when monitoring is now disabled or the URL has changed. For example, if the
        // loop was started with "a" and the field now holds "b", the check returns true and the
        // loop stops.
        return !m_monitoringIsEnabled | !isNotChangeUrl;
    }
}
