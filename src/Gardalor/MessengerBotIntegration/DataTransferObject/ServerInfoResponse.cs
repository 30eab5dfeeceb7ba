using System;
using System.Collections.Generic;
using Gardalor.ClientServer;

namespace Gardalor.MessengerBotIntegration.DataTransferObject
{
    /// <summary>
    /// A server's diagnostic info as the smart assistant is sent it (ServerDiagnosticInfoRequest): its state and its
    /// channels, how many are broken and which.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerInfoResponse
    {
        public Guid ServerId { get; set; }
        public Guid RequestId { get; set; }

        public ServerInfo ServerInfo { get; set; }

        public ChannelsInfo ChannelsInfo { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class ChannelsInfo
    {
        public int TotalChannelsCount { get; set; }

        public int BrokenChannelsCount { get; set; }

        public List<string> BrokenChannelsName { get; set; }
    }
}
