/*
 * Carries the search condition passed to mediaFileFind.findFile, serialized under JSON keys that
 * match the property names exactly.
 */
using Newtonsoft.Json;

public class MediaFileQuery
{
    private long _channel;
    private string[] _dirs;
    private string[] _types;
    private string _order;
    private string _redundant;
    private object _events;
    private string[] _flags;
    private string _queryType;
    private string _startTime;
    private string _endTime;

    /// <summary>
    /// Camera channel to search; StartFileSearch always uses 0.
    /// </summary>
    [JsonProperty("Channel")]
    public long Channel
    {
        get => _channel;
        set => _channel = value;
    }

    /// <summary>
    /// Storage directories to search; StartFileSearch passes a single one.
    /// </summary>
    [JsonProperty("Dirs")]
    public string[] Dirs
    {
        get => _dirs;
        set => _dirs = value;
    }

    [JsonProperty("Types")]
    public string[] Types
    {
        get => _types;
        set => _types = value;
    }

    [JsonProperty("Order")]
    public string Order
    {
        get => _order;
        set => _order = value;
    }

    [JsonProperty("Redundant")]
    public string Redundant
    {
        get => _redundant;
        set => _redundant = value;
    }

    /// <summary>
    /// StartFileSearch never assigns Events, so it keeps its default of null.
    /// </summary>
    [JsonProperty("Events")]
    public object Events
    {
        get => _events;
        set => _events = value;
    }

    [JsonProperty("Flags")]
    public string[] Flags
    {
        get => _flags;
        set => _flags = value;
    }

    [JsonProperty("QueryType")]
    public string QueryType
    {
        get => _queryType;
        set => _queryType = value;
    }

    /// <summary>
    /// Kept as text so the caller fixes the format; StartFileSearch writes camera-local time as
    /// yyyy-MM-dd HH:mm:ss, with a time part such as 13:05:00.
    /// </summary>
    [JsonProperty("StartTime")]
    public string StartTime
    {
        get => _startTime;
        set => _startTime = value;
    }

    [JsonProperty("EndTime")]
    public string EndTime
    {
        get => _endTime;
        set => _endTime = value;
    }
}
