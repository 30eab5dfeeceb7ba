/*
 * JSON width and height, used for DetectionFilter's object size limits.
 */
using Newtonsoft.Json;

internal class SizeInfo
{
    [JsonProperty("Width")]
    public int Width { get; set; }

    [JsonProperty("Height")]
    public int Height { get; set; }
}
