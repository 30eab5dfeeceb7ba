using System;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// A client's command (JSON text): its request id and its command; the command's own classes add their
    /// parameters.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class BaseClientCommand
    {
        [JsonProperty("requestId")]
        public Guid RequestId { get; set; }

        [JsonProperty("commandType")]
        public CommandType CommandType { get; set; }
    }
}
