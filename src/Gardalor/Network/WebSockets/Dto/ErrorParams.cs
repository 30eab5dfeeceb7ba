/*
 * Body of an error reply, holding a text message and an ErrorReason under "message" and "reason".
 * GetErrorPayload in ResponseHelperService fills it.
 */
using System;
using Gardalor;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class ErrorParams
    {
        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }
        
        [Newtonsoft.Json.JsonProperty("reason")]
        public ErrorReason Reason { get; set; }
    }
}
