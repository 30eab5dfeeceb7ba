/*
 * Archive playback settings sent by a client in JSON: the direction, the speed and the UTC start
 * time.
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class ArchiveParams
    {
        [Newtonsoft.Json.JsonProperty("isForward")]
        public bool IsForward { get; set; }

        [Newtonsoft.Json.JsonProperty("speed")]
        public float Speed { get; set; }
        
        [Newtonsoft.Json.JsonProperty("startTimeUtc")]
        public DateTime StartTimeUtc { get; set; }
    }
}
