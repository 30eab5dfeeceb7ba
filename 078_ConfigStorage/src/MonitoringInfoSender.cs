/*
 * Sends a monitoring structure as JSON in one HTTP POST, wrapped together with the monitoring user
 * name and a SHA-1 hex hash of the monitoring password instead of the password itself. The send
 * method hashes the password first and serializes the wrapper. It then picks the endpoint path by
 * the proxy setting and joins it to the given base URL.
 */
using System;
using System.Net.Http;
using Gardalor.Config;
using Gardalor.Monitoring;
using System.Threading.Tasks;
using Gardalor.Util;
using Newtonsoft.Json;
using SylaFen.Json;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal class MonitoringInfoSender : IMonitoringInfoSender
{
    /// <summary>
    /// The direct path carries an api/ prefix that the proxy path below lacks.
    /// </summary>
    private const string SendMonitoringApi = "api/SaveMonitoringServers";
    private const string ProxySendMonitoringApi = "SaveMonitoringServers";

    public async Task SendMonitoringInfoAsync(MonitoringStructureInfo monitoringStructureInfo, MonitoringInfo monitoringInfo, string urlToSend)
    {
        var monitorInfoPassHash = GetPassHash(monitoringInfo);
        var monitoringServers = JsonConvert.SerializeObject(new SerializedDataWithAuth<MonitoringStructureInfo>(monitoringInfo.MonitoringUserName,
                                                                                                                monitorInfoPassHash,
                                                                                                                monitoringStructureInfo));

        var apiMethodName = monitoringInfo.ProxySettings.IsProxyServerEnabled 
                            ? ProxySendMonitoringApi 
                            : SendMonitoringApi;

        var urlReplacement = UrlHelper.CombineUrl(urlToSend, apiMethodName);
        
        using (var client = new HttpClient())
        {
            using (var content = new StringContent(monitoringServers, Encoding.UTF8, "application/json"))
            {
                await client.PostAsync(urlReplacement, content).ConfigureAwait(false);
            }
        }
    }

    private static string GetPassHash(MonitoringInfo monitoringInfo)
    {
        using (var sha1 = new SHA1Managed())
        {
            byte[] bytes = Encoding.UTF8.GetBytes(monitoringInfo.MonitoringPass);
            var result = sha1.ComputeHash(bytes);
            // Each hash byte becomes two lowercase hex digits, e.g. 0x0A gives 0a, so the 20-byte
            // SHA-1 digest yields 40 characters.
            return string.Join("", result.Select(b => b.ToString("x2")).ToArray());
        }
    }
}
