using Newtonsoft.Json;

/// <summary>
/// The JSON text that servers send one another (clients' info, the monitoring's answers).
/// </summary>
public static partial class ResponseSerializer
{
    public static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    public static T Deserialize<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }
}
