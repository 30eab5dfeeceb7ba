using System;

/// <summary>
/// Common fields for one binary media chunk; subclasses fill them from a byte buffer starting at a
/// given index.
/// </summary>
public abstract class ChunkBase
{
    public int Timestamp;
    public byte[] ChunkHeader;
    public int DataSize;
    public int Options;
    public Basic.Data.ByteDataChunk Payload;
}

public class MPD : ChunkBase
{
    public const int PayloadOffset = 48;

    public static readonly int VideoFourCcValue = 1162103126;
    public static byte[] VideoFourCcBytes = { (byte)'V', (byte)'I', (byte)'D', (byte)'E' };

    public MPD(byte[] data, int startIndex, int size)
    {
        // Little-endian 32-bit read of the first four bytes; a high byte of 0x80 or more gives a
        // negative value.
        Timestamp = data[startIndex] | (data[startIndex + 1] << 8 | (data[startIndex + 2] << 16) | (data[startIndex + 3] << 24));
        ChunkHeader = new byte[4];
        System.Buffer.BlockCopy(data, startIndex, ChunkHeader, 0, 4);

        // Payload length is little-endian at offset 8; a negative or too-large value is rejected
        // before slicing.
        DataSize = data[startIndex + 8] | (data[startIndex + 9] << 8 | (data[startIndex + 10] << 16) | (data[startIndex + 11] << 24));
        // Bounds check keeps the payload inside the buffer: with a 100-byte buffer and startIndex
        // 10, DataSize may be at most 100 - 10 - 48 = 42.
        if (DataSize < 0 || DataSize > data.Length - startIndex - PayloadOffset)
        {
            throw new ArgumentOutOfRangeException("data");
        }
        // The payload wraps the caller's array at offset 48 and is not checked against the size
        // argument.
        Payload = new Basic.Data.ByteDataChunk(data, startIndex + PayloadOffset, DataSize);
    }
}


public class AudioChunk : ChunkBase
{
    public const int PayloadOffset = 36;

    /// <summary>
    /// Equals the bytes 'A','U','D','I' read as a little-endian int, matching AudioFourCcBytes.
    /// </summary>
    public static readonly int AudioFourCcValue = 1229215041;
    public static byte[] AudioFourCcBytes = { (byte)'A', (byte)'U', (byte)'D', (byte)'I' };

    public byte CodecId; //A711          9
                         //U711          10
                         //726           12

    public AudioChunk(byte[] data, int startIndex, int size)
    {
        Timestamp = data[startIndex] | (data[startIndex + 1] << 8 | (data[startIndex + 2] << 16) | (data[startIndex + 3] << 24));
        ChunkHeader = new byte[4];
        System.Buffer.BlockCopy(data, startIndex, ChunkHeader, 0, 4);

        // The codec tag sits at offset 16; if no tag matches, CodecId stays 0.
        byte[] fourCC = new byte[4];
        System.Buffer.BlockCopy(data, startIndex + 16, fourCC, 0, 4);
        var soundFullText = System.Text.Encoding.UTF8.GetString(fourCC);

        if (soundFullText.Contains("A711"))
        {
            CodecId = 9;
        }
        else if (soundFullText.Contains("U711"))
        {
            CodecId = 10;
        }
        else if (soundFullText.Contains("726"))
        {
            CodecId = 12;
        }

        DataSize = data[startIndex + 8] | (data[startIndex + 9] << 8 | (data[startIndex + 10] << 16) | (data[startIndex + 11] << 24));
        // Same bounds rule as video, but the payload starts at 36, so 100 - 10 - 36 = 54 bytes at
        // most in that example.
        if (DataSize < 0 || DataSize > data.Length - startIndex - PayloadOffset)
        {
            throw new ArgumentOutOfRangeException("data");
        }
        Payload = new Basic.Data.ByteDataChunk(data, startIndex + PayloadOffset, DataSize);
    }

}


public class ControlChunk : ChunkBase
{
    public const int ChunkSize = 40;
    public const int PayloadOffset = 8 + 16;

    public static readonly int ControlFourCcValue = 1280463939;
    public static byte[] ControlFourCcBytes = { (byte)'C', (byte)'T', (byte)'R', (byte)'L' };

    public ControlChunk(byte[] data, int startIndex)
    {
        Timestamp = data[startIndex] | (data[startIndex + 1] << 8 | (data[startIndex + 2] << 16) | (data[startIndex + 3] << 24));
        ChunkHeader = new byte[4];
        System.Buffer.BlockCopy(data, startIndex, ChunkHeader, 0, 4);

        // Control payloads are always 16 bytes at offset 24, and the buffer length is not checked
        // here.
        DataSize = 16;
        Payload = new Basic.Data.ByteDataChunk(data, startIndex + PayloadOffset, DataSize);
    }
}
