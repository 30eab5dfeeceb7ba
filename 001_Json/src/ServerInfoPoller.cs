/*
 * Polls the local server for monitoring data and stores the result in a shared MonitoringState.
 * Start runs a PeriodicTask built with a 2000 ms interval. Each cycle starts a long-running task
 * that calls FetchServerInfo and logs any exception. FetchServerInfo reads the current config and
 * returns early if monitoring is disabled or no server is configured. Otherwise it downloads from
 * localhost at the first server's port plus "/serverinfo". An empty or failed response stores
 * null; any other response is deserialized and stored.
 */
using System;
using System.Linq;
using Gardalor.Config;
using Gardalor.Monitoring;

internal class ServerInfoPoller
{
    /// <summary>
    /// Адрес, который нужно обработать сервером для получения доп. информации.
    /// </summary>
    private const string ServerInformationHandlerUrl = "/serverinfo";
    /// <summary>
    /// Интервал считывания информации о сервере.
    /// </summary>
    private readonly int _pollingIntervalMs = 2000;

    /// <summary>
    /// Провайдер получения текущей конфигурации.
    /// </summary>
    private readonly ConfigCache _configProvider;

    private readonly PeriodicTask _periodicTask;
    private readonly MonitoringState _client;

    public ServerInfoPoller(MonitoringState client, ConfigCache configProvider)
    {
        _periodicTask = new PeriodicTask(PollingCycleStarting, _pollingIntervalMs);
        _configProvider = configProvider;
        _client = client;
    }

    public void Start()
    {
        _periodicTask.StartAsync();
    }


    private System.Threading.Tasks.Task PollingCycleStarting()
    {
        // LongRunning hints the scheduler to give this blocking download its own thread. The task
        // is started before it is returned.
        var task = new System.Threading.Tasks.Task(ThreadWorker, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        task.Start();

        return task;
    }

    public void FetchServerInfo()
    {
        CommonConfig currentConfiguration = _configProvider.GetConfig();

        if (!ConfigCache.MonitoringEnableOnServer(currentConfiguration))
            return;

        // Only the first configured server is polled.
        SecServer server = currentConfiguration.Servers.FirstOrDefault();

        if (server == null)
            return;

        string url = Gardalor.ClientServer.UrlBuilder.Localhost(server.Port);

        using (var webClient = new System.Net.WebClient())
        {
            var serverResponse = string.Empty;

            try
            {
                serverResponse = webClient.DownloadString(url + ServerInformationHandlerUrl);
            }
            catch (System.Net.WebException webException)
            {
                ErrorLogger.LogException(webException, "Непредвиденная ошибка при получении данных о сервере.");
            }

            if (string.IsNullOrEmpty(serverResponse))
            {
                // Stores null so the state does not keep the previous poll's data after a failed
                // request.
                _client.SetServerInfo(null);

                return;
            }

            // A deserialization exception skips the call to SetServerInfo and propagates to
            // ThreadWorker's handler, so the previous value stays in place.
            ServerMonitoringInfo serverInfo = ResponseSerializer.Deserialize<ServerMonitoringInfo>(serverResponse);

            _client.SetServerInfo(serverInfo);
        }
    }

	private void ThreadWorker()
    {
		try
        {
            FetchServerInfo();

        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, "Ошибка при получении информации с сервера.");
        }
    }

}
