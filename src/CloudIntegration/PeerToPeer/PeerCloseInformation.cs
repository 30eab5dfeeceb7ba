/*
 * Holds the status code that says why a peer connection closed. It is set once in the constructor,
 * exposed read-only, and marked for both .NET and Gardalor serialization.
 */
using System;
using Gardalor.CloudIntegration.PeerToPeer;

namespace CloudIntegration.PeerToPeer
{
    [Serializable]
    [GardalorSerializable]
    internal class PeerCloseInformation
    {
        private readonly PeerCloseStatusCode _peerCloseStatusCode;

        public PeerCloseInformation(PeerCloseStatusCode peerCloseStatusCode)
        {
            _peerCloseStatusCode = peerCloseStatusCode;
        }

        public PeerCloseStatusCode PeerCloseStatusCode
        {
            get { return _peerCloseStatusCode; }
        }
    }
}
