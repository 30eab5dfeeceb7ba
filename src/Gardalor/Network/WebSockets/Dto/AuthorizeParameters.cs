/*
 * Carries an authorization request's credentials, client id and client type under the JSON names
 * credentials, clientId and clientType.
 */
using System;
using Gardalor.ClientServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    public class AuthorizeParameters
    {
        [JsonProperty("credentials")]
        public AuthInfo AuthInfo { get; set; }
        [JsonProperty("clientId")]
        public Guid ClientId { get; set; }
        /// <summary>
        /// If clientType is missing from incoming JSON, Populate fills in Service; the enum is
        /// written as its name.
        /// </summary>
        [JsonProperty("clientType", DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(ClientType.Service)]
        public ClientType ClientType { get; set; }
    }
}
