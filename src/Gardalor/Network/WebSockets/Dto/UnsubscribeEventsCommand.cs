/*
 * Client request to unsubscribe from events, with its UnsubscribeEventsParams under the JSON key
 * "parameters".
 */
using System;
using Gardalor.ClientServer.WebSockets;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    internal class UnsubscribeEventsCommand : BaseClientCommand
    {
        [JsonProperty("parameters")]
        public UnsubscribeEventsParams UnsubscribeEventsParams { get; set; }
    }
}
