/*
 * JSON shape of one channel's status, written as id, channel and status, with the status
 * serialized as its enum name rather than a number.
 */
using System;
using Newtonsoft.Json;
using Gardalor.ClientServer.DortevikHttpApi;

internal class ChannelStatusInfo
{

    [JsonProperty(PropertyName = "id")]
    public Guid ChannelId { get; set; }

    [JsonProperty(PropertyName = "channel")]
    public int ChannelNumber { get; set; }

    [JsonProperty(PropertyName = "status")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ChannelStatus Status { get; set; }
}
