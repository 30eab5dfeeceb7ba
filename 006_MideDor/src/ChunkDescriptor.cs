/// <summary>
/// Reads one 24-byte big-endian record starting at offset: a 4-byte Id, a Flag byte, a 3-byte Size,
/// a 2-byte Count from bytes 10–11 (bytes 8–9 are not read), then Timestamp, Start and End as
/// 4-byte values. There is no bounds check, so the caller must supply 24 readable bytes.
/// </summary>
public class ChunkDescriptor
{
    public int Id;
    public byte Flag;
    public int Size;
    public int Count;
    public int Timestamp;
    public int Start;
    public int End;
    public ChunkDescriptor(byte[] buffer, int offset)
    {
        Id = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        Flag = buffer[offset + 4];
        Size = buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
        Count = buffer[offset + 10] << 8 | buffer[offset + 11];
        Timestamp = buffer[offset + 12] << 24 | buffer[offset + 13] << 16 | buffer[offset + 14] << 8 | buffer[offset + 15];
        Start = buffer[offset + 16] << 24 | buffer[offset + 17] << 16 | buffer[offset + 18] << 8 | buffer[offset + 19];
        End = buffer[offset + 20] << 24 | buffer[offset + 21] << 16 | buffer[offset + 22] << 8 | buffer[offset + 23];
    }
}
