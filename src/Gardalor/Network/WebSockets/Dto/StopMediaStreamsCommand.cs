/*
 * Client request to stop media streams, with its StopMediaStreamParams under the JSON key
 * "parameters".
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class StopMediaStreamsCommand : BaseClientCommand
    {
        [Newtonsoft.Json.JsonProperty("parameters")]
        public StopMediaStreamParams StopMediaStreamParams { get; set; }
    }
}
