/*
 * Short user shape: id, group id and login have Order -2, so they are written before members
 * without an order, and the user type is written by enum name.
 */
using System;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    internal class RestUserDescription
    {
        [JsonProperty(Order = -2)]
        public Guid Id;

        [JsonProperty(Order = -2)]
        public Guid GroupId;

        [JsonProperty(Order = -2)]
        public string Login;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RestUserType? UserType;
    }
}
