/*
 * Splits a channel command by the server that owns each channel and sends each part through a
 * ServerCommandSender shared per server and credentials. ProxyExecution builds a map from server
 * id to command, adding the reserving server for SwitchManualRecCommand.
 * ExecuterCommandForAllServers then resolves each server, gets or creates its sender under a lock,
 * and sends each part asynchronously or synchronously.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

public class ServerRoutingCommandProcessor : CommandProcessor
{
	/// <summary>
	/// Static, so one sender and its thread exist per server id and user name and password across
	/// all processor instances.
	/// </summary>
	private static readonly Dictionary<Tuple<Guid, string, string>, ServerCommandSender> _sendersByServer =
		new Dictionary<Tuple<Guid, string, string>, ServerCommandSender>();

	private static readonly object _sendersLock = new object();
	private readonly AuthInfo _authInfo;
	private readonly IServerForChannelResolver _serverForChannelResolver;

	public ServerRoutingCommandProcessor(AuthInfo authInfo, IServerForChannelResolver serverForChannelResolver)
	{
		_authInfo = authInfo;
		_serverForChannelResolver = serverForChannelResolver;
	}

	public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
	{
		// Camera commands skip server routing, and executeAsync is ignored for them.
		if (command is CameraCommand)
		{
			IpDeviceCommandsService.ExecuteCommandAsync(command as CameraCommand);
		}
		else
		{
			ProxyExecution(command, executeAsync);
		}
	}

	protected void ProxyExecution(ChannelCommand command, bool executeAsync)
	{
		var serverIdToCmd = new Dictionary<Guid, ChannelCommand>(command.ChannelIds.Count);
		// With a single channel, the caller's command object is sent as is, without cloning.
		if (command.ChannelIds.Count == 1)
		{
			var server = _serverForChannelResolver.FindServerByChannel(command.ChannelId);
			if (command is SwitchManualRecCommand)
			{
				var reserverServ = _serverForChannelResolver.FindReservingServerByChannel(command.ChannelId);
				if (reserverServ != null)
					serverIdToCmd.Add(reserverServ.Id, command);
			}

			serverIdToCmd.Add(server.Id, command);
		}
		else
		{
			// Each server gets its own deep clone holding only its channels, so the caller's
			// command is left untouched. For example, with channels A and B on S1 and C on S2, S1
			// receives [A, B] and S2 receives [C].
			for (var i = 0; i < command.ChannelIds.Count; i++)
			{
				var channel = command.ChannelIds[i];
				var server = _serverForChannelResolver.FindServerByChannel(channel);
				ChannelCommand cmdToServ;
				if (!serverIdToCmd.TryGetValue(server.Id, out cmdToServ))
				{
					cmdToServ = BinarySerializer.DeepClone<ChannelCommand>(command);
					cmdToServ.ChannelIds.Clear();
					cmdToServ.ChannelIds.Add(channel);
					serverIdToCmd.Add(server.Id, cmdToServ);
					if (command is SwitchManualRecCommand)
					{
						var reserverServ = _serverForChannelResolver.FindReservingServerByChannel(channel);
						if (reserverServ != null)
						{
							ChannelCommand reserveCmd;
							// If the reserving server already has an entry, even one made as
							// another channel's owner, the channel is added to that command.
							if (!serverIdToCmd.TryGetValue(reserverServ.Id, out reserveCmd))
							{
								reserveCmd = BinarySerializer.DeepClone<ChannelCommand>(command);
								reserveCmd.ChannelIds.Clear();
								serverIdToCmd.Add(reserverServ.Id, reserveCmd);
							}
							if (!reserveCmd.ChannelIds.Contains(channel))
								reserveCmd.ChannelIds.Add(channel);
						}
					}
				}
				else
				{
					cmdToServ.ChannelIds.Add(channel);
				}
			}
		}
		ExecuterCommandForAllServers(serverIdToCmd, executeAsync);
	}

	private void ExecuterCommandForAllServers(Dictionary<Guid, ChannelCommand> serverIdToCmd, bool executeAsync)
	{
		foreach (var kvp in serverIdToCmd)
		{
			var key = kvp.Key;
			var cmd = kvp.Value;
			// A server id that no longer resolves is skipped, so its part of the command is
			// dropped.
			var serv = _serverForChannelResolver.FindServer(key);
			if (serv != null)
			{
				var protocol = Gardalor.ClientServer.NetworkProtocolProvider.GetNetworkProtocol();
				var url = serv.GetServerUrls(protocol);
				ServerCommandSender processor;
				lock (_sendersLock)
				{
					// AuthInfo compares by reference, so the key holds its user name and password.
					var senderKey = Tuple.Create(serv.Id, _authInfo?.UserName, _authInfo?.Password);
					if (!_sendersByServer.TryGetValue(senderKey, out processor))
					{
						// Creating a sender starts its thread, so this happens once per key, and
						// the sender then stays in the static map.
						processor = new ServerCommandSender(url, _authInfo);
						_sendersByServer.Add(senderKey, processor);
					}
				}

				// Sending happens outside the lock, so a slow synchronous request does not hold up
				// other callers.
				if (executeAsync)
				{
					processor.ExecuteCommandAsync(cmd);
				}
				else
				{
					processor.ExecuteCommandSync(cmd);
				}
			}
		}
	}
}
