/*
 * JSON area list from the camera: a count and per-area settings.
 */
using Newtonsoft.Json;

internal class AreaListResponse
{
    [JsonProperty("Num")]
    public int AreaCount { get; set; }

    [JsonProperty("PolygonInfoList")]
    public DetectionSettings2[] AreaList { get; set; }
}
