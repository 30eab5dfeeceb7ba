/*
 * Names the configuration section that a configManager.getConfig call requests.
 */
using Newtonsoft.Json;

public class ConfigQuery
{
    private string _name;

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        set => _name = value;
    }
}
