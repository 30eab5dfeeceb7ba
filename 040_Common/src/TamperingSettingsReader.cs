using System.Runtime.Serialization;

/// <summary>The settings bytes read with a binder, as the tampering settings' compatibility attribute reads them.</summary>
internal static class _BS92GRbS6NS7Aw8kNKpxd0YQ7bb
{
    public static object _HF4CkVqy3hjDm35YHQi6JxTRqWp(byte[] data, SerializationBinder binder)
    {
        return BinarySerializer.Deserialize2(data, binder);
    }
}
