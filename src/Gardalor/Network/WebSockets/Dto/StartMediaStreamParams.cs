/*
 * Everything a client sends to start a stream: the camera id plus nested display, video, sound and
 * archive settings, each under its own key. Any nested object missing from the JSON stays null
 * after deserialization. Readers must check for null before using it.
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class StartMediaStreamParams
    {
        [Newtonsoft.Json.JsonProperty("cameraId")]
        public Guid CameraId { get; set; }
        
        [Newtonsoft.Json.JsonProperty("displayParameters")]
        public DisplayParams DisplayParams { get; set; }
        
        [Newtonsoft.Json.JsonProperty("videoStreamParameters")]
        public VideoStreamParams VideoStreamParams { get; set; }
        
        [Newtonsoft.Json.JsonProperty("soundStreamParameters")]
        public SoundStreamParams SoundStreamParams { get; set; }
        
        [Newtonsoft.Json.JsonProperty("archiveParameters")]
        public ArchiveParams ArchiveParams { get; set; }
        
    }
}
