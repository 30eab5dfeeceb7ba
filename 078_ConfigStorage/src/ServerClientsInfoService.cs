/*
 * Runs a background loop that, every 2 or 10 seconds, asks each connected client for its monitor
 * info, adds the mobile and Mac player connections and the server id, and pushes the serialized
 * result to the config service through AddPartialInfoData. Start launches the loop on the thread
 * pool and keeps one cancellation token source, so a later Start stops the earlier loop. Each
 * round starts one long-running task per client and waits for all of them, collecting answers in a
 * concurrent bag. Failures are logged per client, per round and per send, so the loop keeps
 * running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.ConfigProviding;

// ReSharper disable once CheckNamespace
internal class ServerClientsInfoService
{
	/// <summary>
	/// Pause between rounds when the single-server config asks for increased update intervals;
	/// otherwise MS_DELAY is used.
	/// </summary>
	private const int MS_DELAY_INCREASED = 10_000;
	private const int MS_DELAY = 2000;


	private readonly IConfigService _serverProvidingService;
	private readonly IConfigSynchronizer _sessionServer;
	private readonly IBlockHistory _clientListManager;
	private readonly int _msUpdateInterval;
	private CancellationTokenSource _cancellationTokenSource;

	public ServerClientsInfoService(
		IConfigService serverProvidingService,
		IConfigSynchronizer sessionServer,
		IBlockHistory clientListManager)
	{
		// Required at once, because the constructor reads the interval setting from it below.
		if (serverProvidingService == null)
			throw new ArgumentNullException(nameof(serverProvidingService));
		_serverProvidingService = serverProvidingService;
		_sessionServer = sessionServer;
		_clientListManager = clientListManager;

		// With no single-server config, either a null result or a null Config, the 2000 ms default
		// is chosen.
		var commonConfig = serverProvidingService.SingleServerConfigReader.TryGetSingleServerConfig()?.Config;
		_msUpdateInterval = commonConfig != null && commonConfig.NeedUseIncreasedUpdateIntervals
								? MS_DELAY_INCREASED
								: MS_DELAY;
	}


	public void Start()
	{
		// One reader per Start, shared by every round of that loop.
		var clientSource = new ConnectedClientsReader(_serverProvidingService);

		// Cancelling the previous source makes an earlier loop end at its next delay, after its
		// current round at the latest.
		_cancellationTokenSource?.Cancel();
		_cancellationTokenSource = new CancellationTokenSource();
		var cancellationToken = _cancellationTokenSource.Token;

		// ReSharper disable once MethodSupportsCancellation
		Task.Run(() => SendData(clientSource, cancellationToken));
	}

	/// <summary>
	/// The token is checked only before each round and during the delay, so a round in progress is
	/// never interrupted; cancellation ends the loop through the outer empty catch.
	/// </summary>
	private async Task SendData(
		ConnectedClientsReader clientSource,
		CancellationToken cancellationToken)
	{
		try
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					await CollectAndSendData(clientSource).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					// Rethrown so cancellation is not logged as an error and reaches the outer
					// catch.
					throw;
				}
				catch (Exception e)
				{
					ConfigStorageLoggers.LogExceptionInfo(e, "Ошибка при отправке данных о клиенте на ЕХК");
				}

				// The wait follows every round, whether it succeeded or failed; cancelling during
				// it throws OperationCanceledException and ends the loop.
				await Task.Delay(_msUpdateInterval, cancellationToken).ConfigureAwait(false);
			}
		}
		catch (OperationCanceledException)
		{
		}
	}

	/// <summary>
	/// Runs one round on a dedicated long-running task and returns it for SendData to await; every
	/// exception inside is caught and logged, so the returned task completes normally.
	/// </summary>
	private Task CollectAndSendData(ConnectedClientsReader clientSource)
	{
		var task = new Task(
			() =>
			{
				try
				{
					var monitorsIds = clientSource.GetConnectedClients().ToList();
					var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();

					var serviceClientInfos = new ConcurrentBag<RemoteClientInfo>();
					// One slot per client; with zero clients the array is empty, WaitAll returns
					// at once and the message carries an empty list.
					var tasks = new Task[monitorsIds.Count];
					var k = 0;

					foreach (var info in monitorsIds)
					{
						var clientInfo = GetClientInfoAsync(info, serviceClientInfos);
						tasks[k] = clientInfo;
						k++;
					}

					// Blocks this worker until every per-client task ends; SendClientInfo catches
					// its own errors, so clients that gave no answer are simply absent from the
					// bag.
					Task.WaitAll(tasks);

					// Mobile and Mac player clients are not queried; they are taken from the
					// client list and sent as plain connection info.
					var clientsWithoutMonitor = GetClientsInfoWithoutMonitor();
					var message = ResponseSerializer.Serialize(
						new ServerRemoteClientsInfo(serverId, serviceClientInfos.ToList(), clientsWithoutMonitor)
					);
					try
					{
						// Only a ConfigStorageException is logged here; any other error from the
						// send falls to the outer catch.
						_serverProvidingService.ServerClientsInfoService.GetService().AddPartialInfoData(message, serverId);
					}
					catch (ConfigStorageException e)
					{
						ConfigStorageLoggers.LogExceptionInfo(e, "Ошибка при отправке данных о клиенте на ЕХК");
					}
				}
				catch (Exception e)
				{
					ConfigStorageLoggers.LogExceptionInfo(
						e,
						"ServerClientsInfoService. Error while collect and send info about all clients");
				}
			},
			TaskCreationOptions.LongRunning);
		task.Start();
		return task;
	}



	private List<RemoteConnectionInfo> GetClientsInfoWithoutMonitor()
		=> _clientListManager
			.GetConnectedClients()
			.Where(
				clientInfo => clientInfo.ClientType == ClientType.MobileClient ||
							  clientInfo.ClientType == ClientType.MacPlayer)
			.ToList();

	/// <summary>
	/// Gives each client its own long-running task, so a slow client does not hold up the queries
	/// to the others.
	/// </summary>
	private Task GetClientInfoAsync(
		ConnectedClientInfo2 clientInfo,
		ConcurrentBag<RemoteClientInfo> serviceClientInfos)
	{
		var task = new Task(
			() => SendClientInfo(clientInfo, serviceClientInfos),
			TaskCreationOptions.LongRunning);
		task.Start();
		return task;
	}

	private void SendClientInfo(
		ConnectedClientInfo2 clientInfo,
		ConcurrentBag<RemoteClientInfo> serviceClientInfos)
	{
		try
		{
			var processor = new GetMonitorInfoProcessor
			{
				MonitorId = clientInfo.MonitorId
			};

			var clientSideProcessor = new RemoteClientCommandDispatcher(_serverProvidingService, _sessionServer);
			ClientMonitorInfo result = null;

			try
			{
				// Any failure here, including an InvalidCastException for an answer of another
				// type, leaves result null and the client is skipped.
				result = (ClientMonitorInfo)clientSideProcessor.ExecuteOnClientSide(processor);
			}
			catch (Exception ex)
			{
				ConfigStorageLoggers.LogExceptionInfo(ex, $"error get clients info (ExecuteForCurrentServer) {processor.ClientIp}");
			}

			if (result == null)
				return;

			var userRights = new RemoteClientUserRights();
			var userName = clientInfo.UserName;
			var connectionInfo =
				new RemoteConnectionInfo(clientInfo.IpAddress, clientInfo.Description, userName, clientInfo.InfoChannelId,
					clientInfo.MonitorId);

			// Without a user, the rights keep their defaults and DisplayName stays unset.
			if (clientInfo.User != null)
			{
				userRights.MessengerCanReceiveMessages = clientInfo.User.Group.MessengerCanReceiveMessages;
				connectionInfo.DisplayName = clientInfo.User.DisplayName;
			}

			var remoteClientInfo = new RemoteClientInfo(
				result.ActiveGridMode,
				result.MonitoringGridInfo,
				connectionInfo,
				userRights);

			// Written from many tasks at once, hence the ConcurrentBag; the order of entries
			// follows no rule.
			serviceClientInfos.Add(remoteClientInfo);
		}
		catch (Exception ex)
		{
			ConfigStorageLoggers.LogExceptionInfo(
				ex,
				$"error while processing client; ip = {clientInfo.IpAddress}, " +
				$"monitorId = {clientInfo.MonitorId}, userName = {clientInfo.UserName}");
		}
	}
}
