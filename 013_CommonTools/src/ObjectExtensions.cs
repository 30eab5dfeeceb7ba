/// <summary>
/// Gives any value a DeepClone call that delegates entirely to BinarySerializer.DeepClone.
/// </summary>
public static class ObjectExtensions
{
    public static T DeepClone<T>(this T source)
    {
        return BinarySerializer.DeepClone<T>(source);
    }
}
