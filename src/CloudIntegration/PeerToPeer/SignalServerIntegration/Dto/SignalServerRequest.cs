/*
 * Request read from the signal server: an id to copy into the reply, plus the client's peer
 * connection info.
 */
using System;
using Gardalor;

namespace CloudIntegration.PeerToPeer.SignalServerIntegration.Dto
{
    [Serializable]
    [GardalorSerializable]
    public class SignalServerRequest
    {
        public Guid RequestId { get; set; }

        public PeerClientConnectionInfoForServer InfoForServer { get; set; }
    }
}
