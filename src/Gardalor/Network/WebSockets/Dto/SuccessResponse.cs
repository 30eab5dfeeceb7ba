/*
 * Wraps SuccessParams under the JSON key "success". ResponseHelperService serializes it into
 * success payloads.
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class SuccessResponse
    {        
        [Newtonsoft.Json.JsonProperty("success")]
        public SuccessParams SuccessParams { get; set; }
    }
}
