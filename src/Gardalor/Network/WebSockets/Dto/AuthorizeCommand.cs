/*
 * Client authorize command. Its AuthorizeParameters travel under the JSON key "parameters", next
 * to the fields inherited from BaseClientCommand.
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class AuthorizeCommand : BaseClientCommand
    {
        [Newtonsoft.Json.JsonProperty("parameters")]
        public AuthorizeParameters AuthorizeCommandParameters { get; set; }
    }
}
