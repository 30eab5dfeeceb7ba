using Newtonsoft.Json;

/// <summary>Settings given as JSON text (the crowd counter's settings imported from outside) read into their object.</summary>
internal static class ObjectLoader
{
    public static T DeserializeSettingsFromJson<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }
}
