/*
 * Client request to start a media stream, with its StartMediaStreamParams under the JSON key
 * "parameters".
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class StartMediaStreamCommand : BaseClientCommand
    {
        [Newtonsoft.Json.JsonProperty("parameters")]
        public StartMediaStreamParams StartMediaStreamParams { get; set; }
    }
}
