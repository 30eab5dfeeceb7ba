/*
 * Reply sent to the signal server with the request's id and this server's external and internal
 * peer addresses.
 */
using System;
using Gardalor;
using Gardalor.CloudIntegration.DataTransferObjects;

namespace CloudIntegration.PeerToPeer.SignalServerIntegration.Dto
{
    [Serializable]
    [GardalorSerializable]
    public class SignalServerResponse
    {
        public Guid RequestId { get; set; }

        public PeerServerConnectionInfo ServerInfo { get; set; }
    }
}
