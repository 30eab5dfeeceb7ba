/*
 * Finds configured monitoring server IDs that the cloud no longer reports. It fetches the cloud's
 * server list over HTTP GET, sending the login and the lowercase hex SHA-1 of the password in the
 * query string. It blocks on the response and collects the returned server IDs into a set. A null
 * result means the fetch or parse failed, while an empty list means no configured server is
 * missing.
 */
using Gardalor.Config;
using Gardalor.Monitoring;
using Gardalor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

public static class MonitoringServersExtensions
{
    /// <summary>
    /// Возвращает серверы мониторинга из конфигурации, которых уже нет на облаке.
    /// При ошибке получения списка с облака возвращает null.
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    public static List<Guid> GetDeletedServersFromMonitoring(this CommonConfig config)
    {
        var result = new List<Guid>();
        var passwordHash = GetHashSha1(config.MonitoringInfo.MonitoringPass);
        var serverIdsFromCloud = GetAllServersId(config.MonitoringInfo.MonitoringUrl,
            config.MonitoringInfo.MonitoringUserName, passwordHash);

        // Returning null instead of an empty list lets callers tell a failed request apart from
        // "nothing deleted".
        if (serverIdsFromCloud == null)
        {
            return null;
        }

        // For example, configured IDs {A, B, C} with cloud IDs {A, C} give [B]. A duplicated
        // configured ID would be added once per occurrence.
        foreach (var serverId in config.MonitoringInfo.ServerForMonitoring)
        {
            if (!serverIdsFromCloud.Contains(serverId))
            {
                result.Add(serverId);
            }
        }

        return result;
    }

    private static HashSet<Guid> GetAllServersId(string url, string logic, string pass)
    {
        try
        {
            using (var client = new HttpClient())
            {
                var link = BuildGetServersLink(url, logic, pass);
                // Reading .Result blocks the calling thread until the response arrives. The status
                // code is not checked, so the body is parsed regardless of status.
                using (var t = client.GetAsync(link))
                {
                    var monitoringInfo = InfoSerializer.FromJson<MonitoringStructureInfo>(t.Result.Content.ReadAsStringAsync().Result);
                    var result = new HashSet<Guid>();
                    foreach (var server in monitoringInfo.Servers)
                    {
                        result.Add(server.ServerId);
                    }

                    return result;
                }
            }
        }
        catch (Exception e)
        {
            LoggerHub.ConfigStorageErrorLogger.LogException(e, "Ошибка при получении списка серверов мониторинга");
        }

        return null;
    }

    private static string BuildGetServersLink(string url, string logic, string pass)
    {
        var port = UrlHelper.GetPortFromUrl(url, 8889);
        string host = UrlHelper.GetHostFromUrl(url);

        if (!host.Contains("http://"))
        {
            host = "http://" + host;
        }

        // Escaping keeps characters in the login or hash from breaking the query string.
        return $"{host}:{port}/api/GetAllInfo?login={Uri.EscapeDataString(logic)}&pass={Uri.EscapeDataString(pass)}";
    }

    /// <summary>
    /// Uses the same lowercase hex SHA-1 encoding as MonitoringInfoPublisher, so both requests send
    /// the same 40-character value.
    /// </summary>
    private static string GetHashSha1(string input)
    {
        using (SHA1Managed sha1 = new SHA1Managed())
        {

            var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
            return string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
        }
    }
}
