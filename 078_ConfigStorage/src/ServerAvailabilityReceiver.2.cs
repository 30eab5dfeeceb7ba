/*
 * Polls the availability of servers whose channels the current server reserves, and feeds each
 * result to ReservingChannelLauncher. Refresh loads the config on a long-running task, falling
 * back to the backup copy, and rebuilds the watched lists with every server starting as
 * Unavailable. The constructor builds a DynamicDataAutoCollector with this receiver and a 1000 ms
 * interval, and its DataUpdated event drives OnDataUpdated. ReceiveData queries a server over HTTP
 * and stores the status. OnDataUpdated reads that stored status and passes it, with the current
 * config, to the launcher. The three collections share _syncRoot, while _config is swapped as a
 * whole reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.DynamicDataCollecting;
using Gardalor.Network;
using Gardalor.Util;

// ReSharper disable once CheckNamespace
internal class ServerAvailabilityReceiver : IDynamicDataReceiver<Box<AvailabilityStatus>>
{
	/// <summary>
	/// Timeout for the single request made in fast-reservation mode.
	/// </summary>
	private const int FastRequestTimeoutMs = 1000;

	/// <summary>
	/// In normal mode, failed checks are repeated until 60 s have passed.
	/// </summary>
	private const int WaitAvailabilityTimeoutMs = 60000;

	private readonly IStorageService _storageService;

	private readonly ReservingChannelLauncher _reservingChannelLauncher;

	private const int CollectIntervalMs = 1000;

	private readonly IConfigStorageService _configStorageService;

	/// <summary>
	/// Replaced as a whole by Refresh, so readers copy the reference once before using it.
	/// </summary>
	private CommonConfig _config;

	private readonly Guid _currentServerId;

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<Guid> WatchedServerIds => _watchedServerIds;

	private readonly IMcLogger _logger = LoggerHub.ConfigStorageServerLogger;

	private readonly Dictionary<Guid, AvailabilityStatus> _serverStatuses = new Dictionary<Guid, AvailabilityStatus>();

	private readonly List<Guid> _watchedServerIds = new List<Guid>();

	private readonly List<SecServer> _watchingServers = new List<SecServer>();

	private readonly object _syncRoot = new object();

	public ServerAvailabilityReceiver(IStorageService storageLocationService, ISingleServerConfigReader singleServerConfigReader, ReservingChannelLauncher reservingChannelLauncher, IConfigStorageService backuper)
	{
		_currentServerId = singleServerConfigReader.TryGetServerId();
		_storageService = storageLocationService;
		_reservingChannelLauncher = reservingChannelLauncher;
		_configStorageService = backuper;
		// The collector is not stored. The event subscription is the only link this receiver keeps
		// to it.
		new DynamicDataAutoCollector<Box<AvailabilityStatus>>(this, CollectIntervalMs).DataUpdated += OnDataUpdated;
	}

	public Box<AvailabilityStatus> ReceiveData(Guid serverId)
	{
		SecServer secServer;
		lock (_syncRoot)
		{
			// Only the lookup runs under the lock. The network calls run outside it, so a long
			// wait does not block Refresh or OnDataUpdated.
			secServer = _watchingServers.FirstOrDefault((SecServer server) => server.Id == serverId);
		}
		if (secServer == null)
		{
			// A server that is not watched yields null, and no status is stored for it.
			return null;
		}
		if (secServer.UseFastReservation)
		{
			var serverRequest = new ServerIsAvailableRequest(secServer.GetServerUrls(NetworkProtocol.Http))
			{
				TimeoutMs = FastRequestTimeoutMs
			};
			var reply = ServerExecutor.TryExecute(serverRequest) as ServerIsAvailableInfo;
			// Available when a reply arrives and either names this server's id or reports
			// IsActive. No reply, or a reply of another type, means Unavailable.
			var availabilityStatus = ((reply != null && (reply.ServerId == secServer.Id || reply.IsActive)) ? AvailabilityStatus.Available : AvailabilityStatus.Unavailable);
			lock (_syncRoot)
			{
				_serverStatuses[secServer.Id] = availabilityStatus;
			}
			return new Box<AvailabilityStatus>(availabilityStatus);
		}
		// Normal mode returns only on success. Failed requests are repeated with no pause, so a
		// server that stays down keeps the loop busy for the full 60 s before the final check
		// below decides.
		var tickCount = Environment.TickCount;
		while (!TimeHelper.IsElapsed(tickCount, WaitAvailabilityTimeoutMs))
		{
			var retryRequest = new ServerIsAvailableRequest(secServer.GetServerUrls(NetworkProtocol.Http));
			var retryReply = ServerExecutor.TryExecute(retryRequest) as ServerIsAvailableInfo;
			if (retryReply != null && (retryReply.ServerId == secServer.Id || retryReply.IsActive))
			{
				lock (_syncRoot)
				{
					_serverStatuses[secServer.Id] = AvailabilityStatus.Available;
				}
				return new Box<AvailabilityStatus>(AvailabilityStatus.Available);
			}
		}
		// One last attempt after the timeout sets the stored status either way.
		var finalRequest = new ServerIsAvailableRequest(secServer.GetServerUrls(NetworkProtocol.Http));
		var finalReply = ServerExecutor.TryExecute(finalRequest) as ServerIsAvailableInfo;
		var finalStatus = ((finalReply != null && (finalReply.ServerId == secServer.Id || finalReply.IsActive)) ? AvailabilityStatus.Available : AvailabilityStatus.Unavailable);
		lock (_syncRoot)
		{
			_serverStatuses[secServer.Id] = finalStatus;
		}
		return new Box<AvailabilityStatus>(finalStatus);
	}

	public void Refresh()
	{
		// Runs on its own long-running task so the caller is not blocked by loading the config
		// from storage.
		Task.Factory.StartNew(delegate
		{
			try
			{
				_config = _storageService.LoadStorageSettings().ReceiveConfig();
			}
			catch (Exception exception)
			{
				LoggerHub.LogExceptionWithMessage(exception, "Ошибка при получении конфигурации с хранилища, пытаемся взять конфигурацию из бекапа");
				_config = _configStorageService.GetConfig();
			}
			// A separate try means a failure while rebuilding the lists is logged on its own and
			// does not undo the config that was loaded.
			try
			{
				UpdateWatchingServers();
			}
			catch (Exception e)
			{
				ErrorLogger.LogExceptionWithMessage(e, "ЕХК: Ошибка при обновлении списка серверов для резервирования.");
			}
		}, TaskCreationOptions.LongRunning);
	}

	private void OnDataUpdated(Guid serverId)
	{
		AvailabilityStatus availabilityStatus;
		lock (_syncRoot)
		{
			// A server with no stored status is ignored, for example one dropped by a concurrent
			// rebuild.
			if (!_serverStatuses.TryGetValue(serverId, out availabilityStatus))
			{
				return;
			}
		}
		// A local copy keeps one config for the whole call even if Refresh swaps it meanwhile.
		var config = _config;
		if (config != null)
		{
			_reservingChannelLauncher.LaunchReservingIfNeed(serverId, availabilityStatus, config, _currentServerId);
		}
	}

	private void UpdateWatchingServers()
	{
		if (_config == null)
		{
			return;
		}
		// The lists are cleared and refilled under separate locks. In between, ReceiveData returns
		// null for every server.
		lock (_syncRoot)
		{
			_watchedServerIds.Clear();
			_serverStatuses.Clear();
			_watchingServers.Clear();
		}
		var reservedChannels = _config.GetServerReservedChannels(_currentServerId);
		lock (_syncRoot)
		{
			foreach (var server in _config.Servers)
			{
				// A server is watched only if at least one of its channels is in the current
				// server's reserved list.
				if (!_config.GetServerChannels(server.Id).Any((SecChannel secChannel) => reservedChannels.Contains(secChannel)))
				{
					continue;
				}
				_logger.LogInfo($"Добавили сервер для отслеживания резервирования. имя: {server.Name}, id: {server.Id}.");
				_watchedServerIds.Add(server.Id);
				_watchingServers.Add(server);
				// Dictionary.Add throws if the config lists the same server id twice. Refresh
				// catches and logs that exception, and the remaining servers are not added.
				_serverStatuses.Add(server.Id, AvailabilityStatus.Unavailable);
			}
		}
	}
}
