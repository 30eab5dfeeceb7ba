/*
 * The amount of data the client reports receiving, in kilobytes, under the key
 * "kilobytesReceived".
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
	[Serializable]
    [GardalorSerializable]
	internal class ReceivedMessagesReportParams
	{
		[Newtonsoft.Json.JsonProperty("kilobytesReceived")]
		public int KilobytesReceived { get; set; }
	}
}
