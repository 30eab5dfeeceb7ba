/*
 * View profile for REST: id, name, a grid type written by enum name, and channel positions that
 * each pair a grid cell index with a channel id.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    internal class RestViewProfile
    {
        public Guid Id;
        public string Name;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public GridTypes GridType;
        public List<RestViewProfileItem> ChannelsPositions;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestViewProfileItem
    {
        public int GridIndex;
        public Guid ChannelId;
    }
}
