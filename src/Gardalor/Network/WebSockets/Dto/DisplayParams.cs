/*
 * Client display settings in JSON: the frame rate, the width, the height and whether the view is
 * full screen. They are read from the keys fps, width, height and isFullScreen.
 */
using System;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class DisplayParams
    {
        [Newtonsoft.Json.JsonProperty("fps")]
        public int Fps { get; set; }
        
        [Newtonsoft.Json.JsonProperty("width")]
        public int Width { get; set; }
        
        [Newtonsoft.Json.JsonProperty("height")]
        public int Height { get; set; }
        
        [Newtonsoft.Json.JsonProperty("isFullScreen")]
        public bool IsFullScreen { get; set; }
    }
}
