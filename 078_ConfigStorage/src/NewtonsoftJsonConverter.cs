/*
 * Implements IJsonConverter with Json.NET using a single settings object. Its StringEnumConverter
 * writes enums as their names and reads them back from names, in both serialization and
 * deserialization.
 */
using Gardalor;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

internal class NewtonsoftJsonConverter : IJsonConverter
{
    private readonly JsonSerializerSettings _settings;

    public NewtonsoftJsonConverter()
    {
        _settings = new JsonSerializerSettings();
        var converter = new StringEnumConverter();
        _settings.Converters.Add(converter);
    }

    public T DeserializeObj<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, _settings);
    }

    public string SerializeObj(object obj)
    {
        return JsonConvert.SerializeObject(obj, _settings);
    }
}
