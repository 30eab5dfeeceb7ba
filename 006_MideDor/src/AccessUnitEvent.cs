/*
 * Holds one event record from the device log pull reply, mapped from JSON by Newtonsoft.Json
 * attributes; the event monitor compares UtcTime and EventType across events and reads Params.
 */
using Newtonsoft.Json;

class AccessUnitEvent
{
    private long _id;
    private long _timeZoneShift;
    private long _utcTime;
    private long _upTime;
    private string _eventType;
    private EventParams _params;

    [JsonProperty("id")]
    public long Id { get { return _id; } set { _id = value; } }

    [JsonProperty("tzShift")]
    public long TimeZoneShift { get { return _timeZoneShift; } set { _timeZoneShift = value; } }

    /// <summary>
    /// Read as Unix seconds and converted to a UTC date when the event is logged.
    /// </summary>
    [JsonProperty("utcTime")]
    public long UtcTime { get { return _utcTime; } set { _utcTime = value; } }

    [JsonProperty("upTime")]
    public long UpTime { get { return _upTime; } set { _upTime = value; } }

    [JsonProperty("event")]
    public string EventType { get { return _eventType; } set { _eventType = value; } }

    [JsonProperty("params")]
    public EventParams Params { get { return _params; } set { _params = value; } }
}
