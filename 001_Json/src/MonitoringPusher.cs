/*
 * Posts a JSON snapshot of the monitoring data to the monitoring URL named in the config, on a
 * timer. Each tick re-reads the config and stops early when monitoring is disabled or no URL is
 * set. It keeps the timer interval in line with the configured value, never below 2000 ms, and
 * hashes the password. It then builds a WorkstationInfo from MonitoringState for the first
 * configured server and posts it to the SaveMonitoringInfo endpoint. Failures before the send are
 * logged by StartMonitoringLoop, and failures during the send are logged inside
 * PushMonitoringInfoAsync.
 */
using SylaFen.Json;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Gardalor.Util;

class MonitoringPusher
{
    readonly PeriodicTask _pushTask;
    readonly MonitoringState _state;
    readonly ConfigCache _configCache;
    int _pushIntervalMs;

    public MonitoringPusher(MonitoringState info, ConfigCache host)
    {
        this._state = info;
        this._configCache = host;
        var conf = _configCache.GetConfig();
        // The interval is clamped to at least 2000 ms: a configured value of 500 gives 2000.
        this._pushIntervalMs = Math.Max(conf.MonitoringInfo.MonitoringPushIntervalMs, 2000);
        this._pushTask = new PeriodicTask(StartMonitoringLoop, _pushIntervalMs);
    }

    public void Start()
    {
        this._pushTask.StartAsync();
    }

    async Task StartMonitoringLoop()
    {
        try
        {
            await Task.Run(() => this.PushMonitoringInfoAsync());
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, string.Format("Ошибка при отправки данных в мониторинг."));
        }
    }

    public async Task PushMonitoringInfoAsync()
    {
        SerializedDataWithAuth<WorkstationInfo> data = null;
        string u = null;
        var c = _configCache.GetConfig();

        if (ConfigCache.MonitoringEnableOnServer(c))
        {
            // A configured value below 2000 never equals the clamped field, so 2000 is set again
            // on every tick. Any other change takes effect from the next interval.
            if (c.MonitoringInfo.MonitoringPushIntervalMs != this._pushIntervalMs)
            {
                this._pushIntervalMs = Math.Max(c.MonitoringInfo.MonitoringPushIntervalMs, 2000);
                this._pushTask.IntervalMs = this._pushIntervalMs;
            }

            u = c.MonitoringInfo.MonitoringUrl;

            if (!string.IsNullOrEmpty(u))
            {
                string userName;
                string pass;
                // First() throws if Servers is empty; the exception reaches the logging catch in
                // StartMonitoringLoop.
                var sw = c.Servers.First();
                string server = string.Format("{0}:{1}", sw.Ip, sw.Port);

                userName = c.MonitoringInfo.MonitoringUserName;
                pass = c.MonitoringInfo.MonitoringPass;

                using (var sha = new SHA1Managed())
                {
                    // GetBytes throws on a null password, which is also only logged by
                    // StartMonitoringLoop.
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(pass));
                    // The SHA-1 digest is written as lowercase hex, two characters per byte,
                    // giving 40 characters.
                    pass = string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
                }

                var workstation = _state.BuildWorkstationInfo(sw.Id, sw.Name, server);
                data = new SerializedDataWithAuth<WorkstationInfo>(userName, pass, workstation);
            }
        }

        // A null here means monitoring is disabled or the URL is empty, and nothing is sent.
        if (data == null)
        {
            return;
        }

        try
        {
            string url = Gardalor.ClientServer.UrlBuilder.BuildUrl(UrlHelper.GetHostFromUrl(u), UrlHelper.GetPortFromUrl(u, 8889), Gardalor.Network.NetworkProtocol.Http);

            if (DebugFlags.VerboseLogging) {
                Console.WriteLine(string.Format("{0}    __  send data at: {1}", DateTime.Now, url));
            }
            var requestData = JsonConvert.SerializeObject(data);

            // IMPORTANT SEND METRIC AS MEDIA TYPE OF JSON
            using (var client = new HttpClient())
            {
                var c1 = new StringContent(
                    string.Format("{0}", requestData),
                    Encoding.UTF8,
                    "application/json");

                // The response is not inspected, so only exceptions show up in the log.
                await client.PostAsync(string.Format("{0}/api/SaveMonitoringInfo", url), c1).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, string.Format("Ошибка при отправке данных мониторинга на {0}.", u));
        }
    }        
}
