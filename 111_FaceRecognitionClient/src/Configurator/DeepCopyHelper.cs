/// <summary>
/// The face clients' copy of a channel's settings through their XML form: 085's ConfigCopier, for the object's own type.
/// </summary>
internal static class DeepCopyHelper
{
    public static object DeepyCopyByXml(object source)
    {
        return source == null ? null : (object)ConfigCopier.Copy((dynamic)source);
    }
}
