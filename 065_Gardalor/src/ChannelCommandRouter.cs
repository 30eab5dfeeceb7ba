/*
 * Routes channel commands to the servers that own their channels. Camera commands go straight to
 * the IP device service. Any other command is split per server, each part holding only that
 * server's channel ids, and handed to a ChannelCommandSender. Senders live in a static dictionary
 * shared by all router instances and keyed by server id and credentials, so every router using the
 * same server and login feeds the same sender.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

public class ChannelCommandRouter : CommandProcessor
{
    private readonly AuthInfo _authInfo;
    private readonly IServerForChannelResolver _serverForChannelResolver;
    /// <summary>
    /// Static so all router instances share one sender, and thus one batching thread, per server
    /// id and user name and password.
    /// </summary>
    private static readonly Dictionary<Tuple<Guid, string, string>, ChannelCommandSender> _senders = 
        new Dictionary<Tuple<Guid, string, string>, ChannelCommandSender>();
    private static readonly object _sendersLock = new object();

    public ChannelCommandRouter(AuthInfo authInfo, IServerForChannelResolver serverForChannelResolver)
    {
        _authInfo = authInfo;
        _serverForChannelResolver = serverForChannelResolver;
    }

    public override void ExecCommand(ChannelCommand command, bool executeAsync = true)
    {
        // Camera commands skip the per-server split and ignore executeAsync; they always go
        // through the asynchronous device service call.
        if (command is CameraCommand)
        {
            IpDeviceCommandsService.ExecuteCommandAsync(command as CameraCommand);
            return;
        }
        ProxyExecution(command, executeAsync);
    }

    /// <summary>
    /// With one channel the command is forwarded unchanged, without a copy. With several, each
    /// server gets its own deep clone whose ChannelIds are rebuilt in input order, and the caller's
    /// command is left untouched. Example: channels A and B on server S1 and C on S2 give two
    /// commands, S1 with [A, B] and S2 with [C]. An empty ChannelIds list takes the loop branch,
    /// adds nothing and so sends nothing.
    /// </summary>
    protected void ProxyExecution(ChannelCommand command, bool executeAsync)
    {
        var channelIdsPerServer = new Dictionary<Guid, ChannelCommand>(command.ChannelIds.Count);
        if (command.ChannelIds.Count == 1)
        {
            SecServer secServer = _serverForChannelResolver.FindServerByChannel(command.ChannelId);
            channelIdsPerServer.Add(secServer.Id, command);
        }
        else
        {
            for (int i = 0; i < command.ChannelIds.Count; i++)
            {
                Guid channelId = command.ChannelIds[i];
                SecServer secServer = _serverForChannelResolver.FindServerByChannel(channelId);
                ChannelCommand channelCommand;
                if (!channelIdsPerServer.TryGetValue(secServer.Id, out channelCommand))
                {
                    // Cloning before clearing keeps the command's other fields and leaves the
                    // original's channel list intact.
                    channelCommand = BinarySerializer.DeepClone<ChannelCommand>(command);
                    channelCommand.ChannelIds.Clear();
                    channelCommand.ChannelIds.Add(channelId);
                    channelIdsPerServer.Add(secServer.Id, channelCommand);
                }
                else
                {
                    channelCommand.ChannelIds.Add(channelId);
                }
            }
        }

        ExecuterCommandForAllServers(channelIdsPerServer, executeAsync);
    }

    private void ExecuterCommandForAllServers(Dictionary<Guid, ChannelCommand> serverIdToCmd, bool executeAsync)
    {
        foreach (KeyValuePair<Guid, ChannelCommand> kvp in serverIdToCmd)
        {
            Guid serverId = kvp.Key;
            ChannelCommand channelCommand = kvp.Value;
            // A server id that no longer resolves is skipped without any error.
            SecServer server = _serverForChannelResolver.FindServer(serverId);
            if (server != null)
            {
                string channelCommandAddress = ClientSession.GetServerAddress(server.Ip, server.Port);
                ChannelCommandSender clientCommandSender;
                // Creating a sender starts a background thread, so the lock makes sure routers
                // racing on the same key create only one. Sending happens outside the lock.
                lock (_sendersLock)
                {
                    // AuthInfo compares by reference, so the key holds its user name and password.
                    var senderKey = Tuple.Create(server.Id, _authInfo?.UserName, _authInfo?.Password);
                    if (!_senders.TryGetValue(senderKey, out clientCommandSender))
                    {
                        // The address is fixed when the sender is created, and later calls with
                        // the same key reuse that sender and its address.
                        clientCommandSender = new ChannelCommandSender(channelCommandAddress, _authInfo);
                        _senders.Add(senderKey, clientCommandSender);
                    }
                }

                if (executeAsync)
                {
                    clientCommandSender.ExecuteCommandAsync(channelCommand);
                }
                else
                {
                    clientCommandSender.ExecuteCommandSync(channelCommand);
                }
            }
        }
    }
}
