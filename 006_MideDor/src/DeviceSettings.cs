/// <summary>
/// Holds a device's address, enable flag, port, time zone and update period as plain get/set
/// properties, each mapped by Newtonsoft.Json to a JSON key of the same name; no value is checked
/// or converted when set.
/// </summary>
public class DeviceSettings
{
    string _address;
    bool _enable;
    int _port;
    int _timeZone;
    long _updatePeriod;
    
    [Newtonsoft.Json.JsonProperty("Address")]
    public string Address
    {
        get { return _address; }
        set { _address = value; }
    }

    [Newtonsoft.Json.JsonProperty("Enable")]
    public bool Enable
    {
        get { return _enable; }
        set { _enable = value; }
    }

    [Newtonsoft.Json.JsonProperty("Port")]
    public int Port
    {
        get { return _port; }
        set { _port = value; }
    }

    [Newtonsoft.Json.JsonProperty("TimeZone")]
    public int TimeZone
    {
        get { return _timeZone; }
        set { _timeZone = value; }
    }

    [Newtonsoft.Json.JsonProperty("UpdatePeriod")]
    public long UpdatePeriod
    {
        get { return _updatePeriod; }
        set { _updatePeriod = value; }
    }
}
