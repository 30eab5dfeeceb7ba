/// <summary>
/// The archive's binary records start with a header that holds the record's size (an Int32, as
/// BinarySerializer's WriteHeader/ReadHeader pass it).
/// </summary>
internal static class SerializationHelper
{
    public static int GetHeaderSize()
    {
        return sizeof(int);
    }
}
