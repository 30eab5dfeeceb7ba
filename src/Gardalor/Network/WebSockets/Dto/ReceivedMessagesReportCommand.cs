/*
 * Client report of the data it has received. Its ReceivedMessagesReportParams travel under the
 * JSON key "parameters".
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
	[Serializable]
    [GardalorSerializable]
	internal class ReceivedMessagesReportCommand : BaseClientCommand
    {
        [Newtonsoft.Json.JsonProperty("parameters")]
        public ReceivedMessagesReportParams ReceivedMessagesReportParams { get; set; }
    }
}
