/*
 * Client audio settings: whether sound is on and which SoundStreamFormat to send. They use the
 * keys isSoundOn and soundFormat.
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class SoundStreamParams
    {
        [Newtonsoft.Json.JsonProperty("isSoundOn")]
        public bool IsSoundOn { get; set; }
        
        [Newtonsoft.Json.JsonProperty("soundFormat")]
        public SoundStreamFormat SoundFormat { get; set; }
    }
}
