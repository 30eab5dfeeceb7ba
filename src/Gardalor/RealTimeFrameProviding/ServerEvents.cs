using System;
using Gardalor.Config;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Raised as a system event once the server has started.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerStartedEvent : RawEvent
    {
    }

    /// <summary>Raised as a system event when the server begins to stop.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerStoppingEvent : RawEvent
    {
    }

    /// <summary>Raised as a system event when the common configuration has changed; carries the new one.</summary>
    [Serializable]
    [GardalorSerializable]
    public class CmnConfigChangedEvent : RawEvent
    {
        public CmnConfigChangedEvent(CommonConfig config)
        {
            Config = config;
        }

        public CommonConfig Config { get; private set; }
    }

    /// <summary>
    /// A numbered server message raised as a system event (the licence check raises message 35 when the
    /// licence fails); each carries its own id.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerUcmMessageEvent : RawEvent
    {
        public ServerUcmMessageEvent(int messageNumber, Guid messageId)
        {
            MessageNumber = messageNumber;
            MessageId = messageId;
        }

        public int MessageNumber { get; private set; }

        public Guid MessageId { get; private set; }
    }

    /// <summary>Raised as a system event when a licence recheck finds the licence violated.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerFcmMessageEvent : RawEvent
    {
    }
}
