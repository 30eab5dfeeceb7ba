/*
 * Holds the device settings found under a config reply's "table" key.
 */
using Newtonsoft.Json;

public class ConfigResponse
{
    private DeviceSettings _table;

    [JsonProperty("table")]
    public DeviceSettings table
    {
        get => _table;
        set => _table = value;
    }
}
