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

    public static void WriteHeader(byte[] buffer, ref int position, int value)
    {
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, buffer, position, sizeof(int));
        position += sizeof(int);
    }

    public static void ReadHeader(byte[] buffer, ref int position, ref int value)
    {
        value = System.BitConverter.ToInt32(buffer, position);
        position += sizeof(int);
    }
}
