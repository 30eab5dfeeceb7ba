/*
 * Full user shape that adds a blocked flag and a comment to the description; NewPassword and
 * AccountName are left out of the JSON entirely when null.
 */
using System;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    internal class RestUser : RestUserDescription
    {
        public bool? UserBlocked;
        public string Comment;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NewPassword;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AccountName;
    }
}
