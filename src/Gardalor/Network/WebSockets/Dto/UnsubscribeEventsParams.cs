/*
 * The property is named RequestId but is read from the JSON key "requestIdToUnsubscribe".
 */
using System;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    internal class UnsubscribeEventsParams
    {
        [JsonProperty("requestIdToUnsubscribe")]
        public Guid RequestId { get; set; }
    }
}
