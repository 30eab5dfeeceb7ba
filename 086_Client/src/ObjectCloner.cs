/// <summary>A deep copy of an object by serialization (013's BinarySerializer).</summary>
public static class ObjectCloner
{
    public static T Clone<T>(T value)
    {
        return BinarySerializer.DeepClone(value);
    }
}
