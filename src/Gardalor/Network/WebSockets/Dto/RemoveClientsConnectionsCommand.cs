/*
 * Client command naming a server's expired client connections for removal; like the force-add
 * command, it is built in one step with a new request id and fixed command type.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class RemoveClientsConnectionsCommand : BaseClientCommand
    {
        public RemoveClientsConnectionsCommand(Guid serverId, List<RemoteConnectionInfo> expiredClientConnections)
        {
            RequestId = Guid.NewGuid();
            ServerId = serverId;
            ExpiredClientConnections = expiredClientConnections;
            CommandType = CommandType.RemoveClientsConnections;
        }

        /// <summary>
        /// Both values are get-only and set once by the constructor.
        /// </summary>
        public Guid ServerId { get; }
        public List<RemoteConnectionInfo> ExpiredClientConnections { get; }
    }
}
