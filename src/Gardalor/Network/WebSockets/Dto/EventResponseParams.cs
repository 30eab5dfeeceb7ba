/*
 * Success parameters that deliver an event to a client. They hold the event's name and its
 * EventDtoBase body under the keys eventName and event.
 */
using System;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Events.Dto;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    public class EventResponseParams : SuccessParams
    {
        [JsonProperty("eventName")]
        public string EventName { get; set; }

        [JsonProperty("event")]
        public EventDtoBase Event { get; set; }
    }
}
