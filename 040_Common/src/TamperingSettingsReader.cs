using System.Runtime.Serialization;

/// <summary>The settings bytes read with a binder, as the tampering settings' compatibility attribute reads them.</summary>
internal static class TamperingSettingsReader
{
    public static object Deserialize(byte[] data, SerializationBinder binder)
    {
        return BinarySerializer.Deserialize2(data, binder);
    }
}
