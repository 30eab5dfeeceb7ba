/*
 * Client command reporting the client connections a server currently holds; the constructor sets
 * every field, so no instance exists half-filled.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class ForceAddClientConnectionsCommand : BaseClientCommand
    {
        public ForceAddClientConnectionsCommand(Guid serverId, List<RemoteConnectionInfo> currentClientConnections)
        {
            // Each command gets a new request id, which a response can echo to pair with it.
            RequestId = Guid.NewGuid();
            ServerId = serverId;
            // The caller's list is stored by reference, so later changes to it show here.
            CurrentClientConnections = currentClientConnections;
            CommandType = CommandType.ForceAddClientConnections;
        }

        public Guid ServerId { get; }
        public List<RemoteConnectionInfo> CurrentClientConnections { get; }
    }
}
