/*
 * Wraps ErrorParams under the JSON key "error" to form an error payload.
 */
using System;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class ErrorResponse
    {
        [Newtonsoft.Json.JsonProperty("error")]
        public ErrorParams ErrorParams { get; set; }
    }
}
