/*
 * Records, per client id and user name, a deadline for each remote connection and purges the ones
 * that expire. UpdateClientName sets or refreshes a deadline and, on its first call, starts a
 * background loop. Every minute the loop removes overdue entries under the shared lock, then
 * reports them through ExpiredConnectionsRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Util.TaskUtility;

class ExpiredConnectionCleaner : IClientNameUpdater
{
	private readonly Dictionary<Guid, Dictionary<string, DateTime>> _clientConnections = new Dictionary<Guid, Dictionary<string, DateTime>>();
	private readonly object _syncLock = new object();
	private bool _mustRun;

	private const int IterationDelay = 60_000;
	/// <summary>
	/// An entry expires six minutes after its last update; with one-minute passes it is removed 360
	/// to 420 seconds after that update.
	/// </summary>
	private const int ConnectionLifeTimoutInMilliseconds = 360_000;

	public event Action<List<RemoteConnectionInfo>> ExpiredConnectionsRemoved;

	public void UpdateClientName(Guid clientId, string userName)
	{
		lock (_syncLock)
		{
			// The flag is set under the lock, so only the first call launches the loop. It is
			// never cleared, so the loop keeps running afterwards.
			if (!_mustRun)
			{
				_mustRun = true;
				TaskLauncher.LaunchTask(CheckConnections, "Exception during task execution");
			}

			if (!_clientConnections.ContainsKey(clientId))
			{
				_clientConnections[clientId] = new Dictionary<string, DateTime>();
			}
			_clientConnections[clientId][userName] = DateTime.UtcNow.AddMilliseconds(ConnectionLifeTimoutInMilliseconds);
		}
	}

	private async Task CheckConnections()
	{
		while (true)
		{
			await Task.Delay(IterationDelay);
			try
			{
				var deadConnections = new List<RemoteConnectionInfo>();
				lock (_syncLock)
				{
					foreach (var clientConnections in _clientConnections)
					{
						var clientId = clientConnections.Key;
						var connections = clientConnections.Value;
						var deadConnectionsFromClient =
							(from userNameExpirationTime in connections
								where userNameExpirationTime.Value < DateTime.UtcNow
								select userNameExpirationTime)
								.Select(x => new RemoteConnectionInfo(clientId, x.Key))
								.ToList();
						deadConnections.AddRange(deadConnectionsFromClient);
					}

					// A pass where nothing expired raises no event and goes back to waiting.
					if (deadConnections.Count == 0)
					{
						continue;
					}

					// Entries are removed only after enumeration ends, because changing a
					// Dictionary while enumerating it throws. Client entries left empty are
					// dropped.
					foreach (var connection in deadConnections)
					{
						var userConnections = _clientConnections[connection.ClientId];
						userConnections.Remove(connection.UserName);
						if (userConnections.Count == 0)
						{
							_clientConnections.Remove(connection.ClientId);
						}
					}
				}
				// Raised outside the lock, so slow handlers do not block UpdateClientName.
				ExpiredConnectionsRemoved?.Invoke(deadConnections);
			}
			catch (Exception ex)
			{
				// The error is logged and the loop continues with the next pass.
				LoggerFactory.LogErrorWithMessage(ex, "Ошибка при удалении устаревших клиентских соединений");
			}
		}
	}
}
