/*
 * JSON line definition: id, enabled flag, and start and end points in scaled coordinates.
 */
using Newtonsoft.Json;

internal class LineInfo
{
    [JsonProperty("ID")]
    public int Id { get; set; }

    [JsonProperty("Enabled")]
    public bool IsEnabled { get; set; }

    [JsonProperty("StartPoint")]
    public AreaPoint StartPoint { get; set; }

    [JsonProperty("EndPoint")]
    public AreaPoint EndPoint { get; set; }
}
