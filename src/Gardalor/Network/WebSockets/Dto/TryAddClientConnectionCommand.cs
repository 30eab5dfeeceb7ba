/*
 * Asks whether a user's client may be added as a connection on a given server; the constructor
 * sets all fields and the command type.
 */
using System;
using Gardalor.Config;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class TryAddClientConnectionCommand : BaseClientCommand
    {
        public TryAddClientConnectionCommand(Guid serverId, Guid clientId, User user)
        {
            // A new request id per command lets the response, which reuses it, be paired with this
            // request.
            RequestId = Guid.NewGuid();
            ServerId = serverId;
            ClientId = clientId;
            User = user;
            CommandType = CommandType.TryAddClientConnection;
        }

        public Guid ServerId { get; }
        public Guid ClientId { get; }
        public User User { get; }
    }
}
