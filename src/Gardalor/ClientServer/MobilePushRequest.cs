using System;
using Gardalor.MobilePush;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Passes stored push notifications on to another server of the system (ServerId), which sends them to its own
    /// devices (MobilePushRequestProcessor).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MobilePushRequest : CommandRequest
    {
        public MobilePushRequest(string serverUrl, Guid serverId, AuthInfo authInfo, MobilePushRunnableMessage[] messagesToSend)
            : base(serverUrl, authInfo)
        {
            ServerId = serverId;
            MessagesToSend = messagesToSend;
        }

        public Guid ServerId { get; private set; }

        public MobilePushRunnableMessage[] MessagesToSend { get; private set; }
    }
}
