/*
 * Event filter section of a device, where rows and total stay unparsed strings.
 */
using Newtonsoft.Json;

class EventFilter
{
    [JsonProperty("rows")]
    public string Rows { get; set; }

    [JsonProperty("total")]
    public string Total { get; set; }
}
