using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for the server's replication state (ReplicationInfoRequestProcessor); with
    /// EnableManualReplication set, the server's manual replication flag is set first.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ReplicationInfoRequest : ServerRequest
    {
        public ReplicationInfoRequest(string serverUrl, AuthInfo authInfo, bool? enableManualReplication = null)
            : base(serverUrl, authInfo)
        {
            EnableManualReplication = enableManualReplication;
        }

        public bool? EnableManualReplication { get; private set; }
    }
}
