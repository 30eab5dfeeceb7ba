/*
 * Wraps a door group collection, parsed as a RoomPage, together with the response status.
 */
using Newtonsoft.Json;

class DoorGroupResponse
{
    [JsonProperty("DoorGroupCollection")]
    public RoomPage DoorGroups { get; set; }

    [JsonProperty("Response")]
    public ResponseStatus Response { get; set; }
}
