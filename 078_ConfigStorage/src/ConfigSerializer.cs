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

    public static T Deserialize<T>(byte[] bytes) where T : class
    {
        return (T)BinarySerializer.Deserialize3(bytes);
    }

    public static object Deserialize(System.IO.Stream stream)
    {
        return BinarySerializer.Deserialize5(stream);
    }

    public static void Serialize(System.IO.Stream stream, object value)
    {
        BinarySerializer.Serialize(stream, value);
    }
}
