/*
 * Client request to subscribe to events, with its SubscribeEventsParams under the JSON key
 * "parameters".
 */
using System;
using Gardalor.ClientServer.WebSockets;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    internal class SubscribeEventsCommand : BaseClientCommand
    {
        [JsonProperty("parameters")]
        public SubscribeEventsParams SubscribeEventsParams { get; set; }
    }
}
