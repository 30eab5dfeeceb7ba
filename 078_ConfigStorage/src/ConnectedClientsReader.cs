using System;
using System.Collections.Generic;
using Gardalor.ClientServer;
using Gardalor.Config;
using System.Linq;

internal sealed class ConnectedClientInfo2
{
	private readonly string _ipAddress;
	private readonly string _clientDescription;
	private readonly string _userName;
	private readonly Guid _infoChannelId;
	private readonly Guid _monitorId;
	
	public ConnectedClientInfo2(string ipAddress, string clientDescription, string userName, Guid infoChannelId, Guid monitorId, User user)
	{
		_ipAddress = ipAddress;
		_clientDescription = clientDescription;
		_userName = userName;
		_infoChannelId = infoChannelId;
		_monitorId = monitorId;
		User = user;
	}

	/// <summary>
	/// Возвращает IP адрес клиента
	/// </summary>
	public string IpAddress => _ipAddress;

	/// <summary>
	/// Возвращает информацию о клиентской машине
	/// </summary>
	public string Description => _clientDescription;

	/// <summary>
	/// Возвращает пользователя который сейчас залогинен
	/// </summary>
	public string UserName => _userName;

	/// <summary>
	/// Возвращает id клиента (инфоканала) по которому можно выполнить действие
	/// </summary>
	public Guid InfoChannelId => _infoChannelId;

	/// <summary>
	/// Возвращает id монитора
	/// </summary>
	public Guid MonitorId => _monitorId;

	public User User { get; }
}

internal class ConnectedClientsReader
{
	private readonly IConfigService _serverProvidingService;

	public ConnectedClientsReader(IConfigService serverProvidingService)
	{
		// Null is rejected here because loopback resolution reads both the server id and the
		// config through this service.
		if (serverProvidingService == null) throw new ArgumentNullException(nameof(serverProvidingService));
		_serverProvidingService = serverProvidingService;
	}

	public IEnumerable<ConnectedClientInfo2> GetConnectedClients()
	{
		// The list is materialized once, so the registry is enumerated a single time per call.
		var workers = GetInfoChannelRequestProcessors().ToList();

		var models = new List<ConnectedClientInfo2>();
		foreach (var worker in workers)
		{
			var clientData = worker?.ClientData;
			if (clientData == null)
				continue;

			//не внесены в инфоканал
			var monitorId = System.Guid.Empty;
			if (clientData.MonitorId == monitorId)
				continue;

			//transform loopback address to the server address if it exists
			var ipAddress = ResolveLoopbackAddress(clientData.IpAddress);
			// The double cast compiles for any type. It throws InvalidCastException at run time if
			// an info-channel processor is not a ClientChannel.
			var channel = (ClientChannel)(object)worker;
			var model = new ConnectedClientInfo2(ipAddress, clientData.Description, channel.UserName, channel.ProcssorId, clientData.MonitorId, worker.User);
			models.Add(model);
		}
		return models;
	}
	
	private static IEnumerable<RequestProcessor<InfoChannelRequest>> GetInfoChannelRequestProcessors()
	{
		// OfType drops channels whose processor is null or handles another request type.
		return ChannelRegistry.GetChannels()
			.Select(worker => worker.Value.GetRequestProcessorOrNull())
			.OfType<RequestProcessor<InfoChannelRequest>>();
	}

	private string ResolveLoopbackAddress(string ipAddress)
	{
		if (ipAddress != "127.0.0.1")
			return ipAddress;

		var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
		// If no server with this id is in the config, the loopback address is returned as is.
		if (!TryGetServerAddress(serverId, out var serverIp, out var serverPort))
			return ipAddress;

		return serverIp;
	}

	private CommonConfig GetConfigFromBackup()
	{
		return _serverProvidingService.Config.GetConfig();
	}

	private bool TryGetServerAddress(Guid serverId, out string ip, out int port)
	{
		// The out parameters are assigned first because they must be set on every path, including
		// the not-found return.
		ip = string.Empty;
		port = 0;
		var server = GetConfigFromBackup().GetServerOrNull(serverId);
		if (server == null)
			return false;

		ip = server.Ip;
		port = server.Port;
		return true;
	}
}
