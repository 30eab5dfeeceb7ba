/*
 * Holds the one boolean sent back for a try-add command: the registry's TryAddClientConnection
 * result.
 */
using System;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class TryAddClientConnectionResponse
    {
        public TryAddClientConnectionResponse(bool isAddedClientConnection)
        {
            IsAddedClientConnection = isAddedClientConnection;
        }

        public bool IsAddedClientConnection { get; set; }
    }
}
