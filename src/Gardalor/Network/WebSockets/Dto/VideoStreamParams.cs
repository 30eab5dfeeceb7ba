/*
 * Video stream choice: a free-form stream type string and a StreamFormat. StringEnumConverter
 * sends the StreamFormat as the enum member's name rather than its number.
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class VideoStreamParams
    {
        [Newtonsoft.Json.JsonProperty("streamType")]
        public string StreamType { get; set; }
        
        [Newtonsoft.Json.JsonProperty("streamFormat")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StreamFormat StreamFormat { get; set; }
    }
}
