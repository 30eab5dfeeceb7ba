/*
 * Sends channel commands to the servers that own their channels. Camera commands are the exception
 * and go to the IP device service. ProxyExecution groups the command's channel ids by owning
 * server into one command per server. ExecuterCommandForAllServers then hands each one to a
 * ServerCommandSender. Senders are cached process-wide per server id and credentials.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class ServerCommandRouter : CommandProcessor
{
	/// <summary>
	/// Static, so every router shares one sender, and so one batching thread, per server id and
	/// user name and password for the life of the process.
	/// </summary>
	private static readonly Dictionary<Tuple<Guid, string, string>, ServerCommandSender> SendersByServerAndAuth = new Dictionary<Tuple<Guid, string, string>, ServerCommandSender>();

	/// <summary>
	/// Guards SendersByServerAndAuth, since routers on different threads can create senders at the
	/// same time.
	/// </summary>
	private static readonly object SendersLock = new object();

	private readonly Gardalor.AuthInfo _authInfo;

	public ServerCommandRouter(Gardalor.AuthInfo authInfo)
	{
		this._authInfo = authInfo;
	}

	/// <summary>
	/// Camera commands are always sent asynchronously, whatever executeAsync says.
	/// </summary>
	public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
	{
		if (command is CameraCommand)
		{
			base.IpDeviceCommandsService.ExecuteCommandAsync(command as CameraCommand);
			return;
		}
		this.ProxyExecution(command, executeAsync);
	}

	/// <summary>
	/// Example: ids A, B, C, with A and C on server S1 and B on S2. S1 gets one command holding [A,
	/// C] and S2 one holding [B].
	/// </summary>
	protected void ProxyExecution(ChannelCommand command, bool executeAsync)
	{
		Dictionary<Guid, ChannelCommand> dictionary = new Dictionary<Guid, ChannelCommand>(command.ChannelIds.Count);
		// The value from _FyX67HlfTcCcssJ0sL8m7YCGDNg is passed as the line index when getting the
		// client config.
		int lineIndex = SecurityConfig._CtL6EUUgvXKW92IxCUTUCDLiDwK._FyX67HlfTcCcssJ0sL8m7YCGDNg();
		CommonConfig clientCommonConfig = SecurityConfig._CtL6EUUgvXKW92IxCUTUCDLiDwK.GetClientCommonConfig(this._authInfo, lineIndex);
		// A single channel sends the original command object unchanged. With zero channel ids the
		// loop adds nothing, so no server is called.
		if (command.ChannelIds.Count == 1)
		{
			SecServer secServer = SecurityConfig._CtL6EUUgvXKW92IxCUTUCDLiDwK.ServerForChannelResolver(command.ChannelId);
			dictionary.Add(secServer.Id, command);
		}
		else
		{
			for (int i = 0; i < command.ChannelIds.Count; i++)
			{
				Guid guid = command.ChannelIds[i];
				SecServer secServer2 = SecurityConfig._CtL6EUUgvXKW92IxCUTUCDLiDwK.ServerForChannelResolver(guid);
				ChannelCommand channelCommand;
				// The first channel for a server gets a command built from
				// _qX5c4vEpV1XHeYkLrB4r1swN3sD(command), with its ids reset to that channel. Later
				// channels for the same server are appended to it.
				if (!dictionary.TryGetValue(secServer2.Id, out channelCommand))
				{
					channelCommand = (ChannelCommand)SecurityConfig._qX5c4vEpV1XHeYkLrB4r1swN3sD(command);
					channelCommand.ChannelIds.Clear();
					channelCommand.ChannelIds.Add(guid);
					dictionary.Add(secServer2.Id, channelCommand);
				}
				else
				{
					channelCommand.ChannelIds.Add(guid);
				}
			}
		}
		this.ExecuterCommandForAllServers(dictionary, clientCommonConfig, executeAsync);
	}

	/// <summary>
	/// Servers missing from commonConfig are skipped without logging. The send runs outside the
	/// lock, so a slow server does not block other routers.
	/// </summary>
	private void ExecuterCommandForAllServers(Dictionary<Guid, ChannelCommand> serverIdToCmd, CommonConfig commonConfig, bool executeAsync)
	{
		foreach (KeyValuePair<Guid, ChannelCommand> keyValuePair in serverIdToCmd)
		{
			Guid key = keyValuePair.Key;
			ChannelCommand value = keyValuePair.Value;
			SecServer serverOrNull = commonConfig.GetServerOrNull(key);
			if (serverOrNull != null)
			{
				// Used only when a new sender is created; a cached sender keeps the URI it was
				// made with.
				string sourceUri = EndpointFormatter._nLBvYfb7V7BzC0nKVeI8JFJaUKi(serverOrNull.Ip, serverOrNull.Port);
				ServerCommandSender serverCommandSender;
				lock (ServerCommandRouter.SendersLock)
				{
					// AuthInfo compares by reference, so the key holds its user name and password.
					Tuple<Guid, string, string> senderKey = Tuple.Create(serverOrNull.Id, this._authInfo?.UserName, this._authInfo?.Password);
					if (!ServerCommandRouter.SendersByServerAndAuth.TryGetValue(senderKey, out serverCommandSender))
					{
						serverCommandSender = new ServerCommandSender(sourceUri, this._authInfo);
						ServerCommandRouter.SendersByServerAndAuth.Add(senderKey, serverCommandSender);
					}
				}
				if (executeAsync)
				{
					serverCommandSender.ExecuteCommandAsync(value);
				}
				else
				{
					serverCommandSender.ExecuteCommandSync(value);
				}
			}
		}
	}
}
