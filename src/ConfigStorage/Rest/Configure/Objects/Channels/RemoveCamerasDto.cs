/*
 * Request body listing camera ids to remove; Json.NET fails deserialization when CamerasIds is
 * missing or null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.Channels
{
    [Serializable]
    [GardalorSerializable]
    public class RemoveCamerasDto
    {
        [JsonProperty(Required = Required.Always)]
        public List<Guid> CamerasIds { get; set; }
    }
}
