/*
 * Holds a door list from JSON: "total" as text plus the Door rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal class DoorListResponse
{
    [JsonProperty("total")]
    public string Total { get; set; }
    [JsonProperty("rows")]
    public List<Door> Rows { get; set; }
}
