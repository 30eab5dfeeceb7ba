namespace Gardalor
{
    /// <summary>The JSON serializer the host gives its plug-ins (IPluginHost.GetJsonConverter).</summary>
    public interface IJsonConverter
    {
        T DeserializeObj<T>(string json);

        string SerializeObj(object obj);
    }
}
