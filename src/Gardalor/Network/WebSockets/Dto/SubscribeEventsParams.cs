/*
 * Event subscription settings: the camera to watch and the EventFormat for the events it delivers.
 */
using System;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    internal class SubscribeEventsParams
    {
        [JsonProperty("cameraId")]
        public Guid CameraId { get; set; }

        [JsonProperty("eventFormat")]
        public EventFormat EventFormat { get; set; }
    }
}
