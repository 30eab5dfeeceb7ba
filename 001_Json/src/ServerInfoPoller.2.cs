/*
 * Polls a server's monitoring endpoint on a repeating schedule and hands each result to a sink.
 * The constructor builds a periodic runner with a 2000 ms delay, whose task factory is GetTask,
 * and Run starts that runner. Each task runs FetchServerInfo through a wrapper that logs any
 * exception. A fetch reads the config, takes the first server's port, downloads JSON and passes
 * the parsed object to the sink, or null when the download yields nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.Monitoring;
using Newtonsoft.Json;

class ServerInfoPoller
{
    private readonly GetMonitoringSettings _isMonitoring;
    private readonly ServerInfoSink _updateData;
    private PeriodicTaskRunner _repeater;
    
    private const string MONITORING_URL = "/serverinfo";
    private readonly int delayMilliseconds = 2000;
    
    public ServerInfoPoller(ServerInfoSink updateData, GetMonitoringSettings settings)
    {
        _repeater = new PeriodicTaskRunner(GetTask, delayMilliseconds);
        _isMonitoring = settings;
        _updateData = updateData;
    }

    public void Run()
    {
        _repeater.Start();
    }

    private Task GetTask()
    {
        // The task is started before it is returned, so the runner receives one that is already
        // running; LongRunning asks the scheduler for a dedicated thread.
        Task task = new Task(SafeReceiveData, TaskCreationOptions.LongRunning);
        task.Start();
        return task;
    }

    public void FetchServerInfo()
    {
        var config = _isMonitoring.GetConfig();
        // Disabled monitoring or an empty server list returns without calling the sink at all,
        // unlike a failed download.
        if (!GetMonitoringSettings.MonitoringEnableOnServer(config))
        {
            return;
        }
        var gardalorServer = config.Servers.FirstOrDefault();
        if (gardalorServer == null)
        {
            return;
        }
        
        var url = UrlBuilder.GetGardalorServerAddress(gardalorServer.Port);
        using (var client = new WebClient())
        {
            string json = string.Empty;
            try
            {
                json = client.DownloadString(url + MONITORING_URL);
            }
            catch (WebException e)
            {
                Logger.WriteToEventLog(e, "Непредвиденная ошибка при получении данных о сервере.");
            }
            // A WebException leaves json empty, so the sink gets null just as for an empty
            // response; other exceptions reach SafeReceiveData.
            if (string.IsNullOrEmpty(json))
            {
                _updateData.RecivedAndUpdate(null);
                return;
            }
            var receivedData = Deserializer.Parse<ServerMonitoringInfo>(json);
            _updateData.RecivedAndUpdate(receivedData);
        }
    }

    /// <summary>
    ///  Обертка для перехвата исключений.
    /// </summary>
    private void SafeReceiveData()
    {
        try
        {
            FetchServerInfo();
        }
        catch (Exception e)
        {
            Logger.WriteToEventLog(e, "Ошибка при получении информации с сервера.");
        }
    }
}
