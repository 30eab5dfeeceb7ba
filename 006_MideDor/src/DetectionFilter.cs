/*
 * JSON object-size filter: an enabled flag, an integer type, and maximum and minimum object sizes.
 */
using Newtonsoft.Json;

internal class DetectionFilter
{
    [JsonProperty("Enabled")]
    public bool IsEnabled { get; set; }

    [JsonProperty("Type")]
    public int Type { get; set; }

    [JsonProperty("ObjectMaxSize")]
    public SizeInfo MaxObjectSize { get; set; }

    [JsonProperty("ObjectMinSize")]
    public SizeInfo ObjectMinSize { get; set; }
}
