/// <summary>
/// The configuration's serialized form, the one its hash is taken of.
/// </summary>
public static class ConfigSerializer
{
    public static byte[] Serialize(object value)
    {
        return BinarySerializer.Serialize(value);
    }

    public static T Deserialize<T>(System.IO.Stream stream) where T : class
    {
        return (T)BinarySerializer.Deserialize5(stream);
    }
}
