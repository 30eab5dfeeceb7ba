/// <summary>
/// The configuration's serialized form, the one its hash is taken of.
/// </summary>
public static class ConfigSerializer
{
    public static byte[] Serialize(object value)
    {
        return BinarySerializer.Serialize(value);
    }
}
