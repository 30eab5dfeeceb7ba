/*
 * JSON line-crossing configuration: a line count and the line definitions.
 */
using Newtonsoft.Json;

internal class LineCrossingConfig
{
    [JsonProperty("Num")]
    public int LinesCount { get; set; }

    [JsonProperty("LineInfoList")]
    public LineInfo[] LineInfoList { get; set; }
}
