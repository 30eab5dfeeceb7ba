/*
 * Parameters attached to a log event; which keys appear depends on the event, and the monitor
 * reads UserId for card events and Name for authentication events.
 */
using Newtonsoft.Json;

class EventParams
{
    private long _accessPointId;
    private long _sessionId;
    private string _direction;
    private string _reader;
    private string _userId;
    private string _uuid;
    private bool _isValid;
    private string _name;

    [JsonProperty("ap")]
    public long AccessPointId { get { return _accessPointId; } set { _accessPointId = value; } }

    [JsonProperty("session")]
    public long SessionId { get { return _sessionId; } set { _sessionId = value; } }

    /// <summary>
    /// Ignore makes a JSON null leave the field at its default rather than assigning null, and
    /// absent keys keep their defaults too.
    /// </summary>
    [JsonProperty("direction", NullValueHandling = NullValueHandling.Ignore)]
    public string Direction { get { return _direction; } set { _direction = value; } }

    [JsonProperty("reader", NullValueHandling = NullValueHandling.Ignore)]
    public string Reader { get { return _reader; } set { _reader = value; } }

    [JsonProperty("uid", NullValueHandling = NullValueHandling.Ignore)]
    public string UserId { get { return _userId; } set { _userId = value; } }

    [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
    public string Uuid { get { return _uuid; } set { _uuid = value; } }

    /// <summary>
    /// For a bool the default is false, so a card event without this key is reported as Invalid.
    /// </summary>
    [JsonProperty("valid", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsValid { get { return _isValid; } set { _isValid = value; } }

    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get { return _name; } set { _name = value; } }
}
