/*
 * Finds servers listed in the config's monitoring section that the monitoring service no longer
 * reports. It hashes the monitoring password with SHA-1 into lowercase hex and queries the service
 * over HTTP, passing the login and the hash in the query string. The returned server ids are
 * collected into a set, and every configured id missing from that set is returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.HashFunction;
using System.Net.Http;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;


using Gardalor.Base;
using Gardalor.Monitoring;
using Gardalor.Util;



using Gardalor.Config;

public static class MonitoringExtensions
{
	public static List<Guid> GetDeletedServersFromMonitoring(this CommonConfig config)
	{
		var deletedServers = new List<Guid>();
		var passwordHash = GetSha1PasswordHash(config.MonitoringInfo.MonitoringPass);

		var monitoringServers = GetMonitoringServers(config.MonitoringInfo.MonitoringUrl,
			config.MonitoringInfo.MonitoringUserName,
			passwordHash);
		// Null means the query failed; an empty list means every configured server was found.
		if (monitoringServers == null)
		{
			return null;
		}

		foreach (var server in config.MonitoringInfo.ServerForMonitoring)
		{
			if (!monitoringServers.Contains(server))
			{
				deletedServers.Add(server);
			}
		}
		return deletedServers;
	}

	/// <summary>
	/// получение SHA1 хеша параметра
	/// </summary>
	/// <param name="parameter">параметр для расчета</param>
	/// <returns>SHA1 хеш параметра</returns>
	private static string GetSha1PasswordHash(string parameter)
	{
		using (var sha1 = new SHA1Managed())
		{
			var bytes = Encoding.UTF8.GetBytes(parameter);
			var hashBytes = sha1.ComputeHash(bytes);
			// Each byte becomes two lowercase hex digits, so the 20-byte SHA-1 digest gives 40
			// characters.
			var hashHex = string.Join("", hashBytes.Select(b => b.ToString("x2")).ToArray());
			return hashHex;
		}
	}

	private static HashSet<Guid> GetMonitoringServers(string serverUrl, string login, string password)
	{
		try
		{
			using (var client = new HttpClient())
			{
				var uri = GetMonitoringUri(serverUrl, login, password);
				// The request and the body read are awaited synchronously through Result; any
				// failure, including a bad response body, is logged and turned into null.
				using (var response = client.GetAsync(uri))
				{
					var info = ResponseSerializer.Deserialize<MonitoringStructureInfo>(response.Result.Content.ReadAsStringAsync().Result);
					var monitoringServers = new HashSet<Guid>();
					foreach (var serverInfo in info.Servers)
					{
						monitoringServers.Add(serverInfo.ServerId);
					}
					return monitoringServers;
				}
			}
		}
		catch (Exception e)
		{
			ConfigStorageLoggers.ConfigStorageErrorLogger.LogException(e, "Ошибка при получении списка серверов мониторинга");
			return null;
		}
	}

	private static string GetMonitoringUri(string serverUrl, string login, string password)
	{
		var port = UrlHelper.GetPortFromUrl(serverUrl, 8889);
		var host = UrlHelper.GetHostFromUrl(serverUrl);
		// Adds an http scheme when the host string does not already contain one.
		if (!host.Contains("http://"))
		{
			host = "http://" + host;
		}
		return $"{host}:{port}/api/GetAllInfo?login={Uri.EscapeDataString(login)}&pass={Uri.EscapeDataString(password)}";
	}
}
