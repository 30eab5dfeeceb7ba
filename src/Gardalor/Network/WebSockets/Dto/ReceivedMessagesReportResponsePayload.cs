/*
 * Reply payload to a received-messages report, carrying a ConnectionOverloadStatus under
 * "connectionOverloadStatus". The only constructor needs the status. Newtonsoft.Json therefore
 * fills it through the parameter whose name matches that key.
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
	[Serializable]
    [GardalorSerializable]
	internal class ReceivedMessagesReportResponsePayload
    {
        public ReceivedMessagesReportResponsePayload(ConnectionOverloadStatus connectionOverloadStatus)
        {
            ConnectionOverloadStatus = connectionOverloadStatus;
        }

        [Newtonsoft.Json.JsonProperty("connectionOverloadStatus")]
        public ConnectionOverloadStatus ConnectionOverloadStatus { get; set; }
    }
}
