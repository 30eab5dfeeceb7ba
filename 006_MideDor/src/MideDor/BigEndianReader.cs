using System;

/// <summary>
/// Reads and writes the 4-byte packet lengths the camera protocols send highest byte first.
/// </summary>
public class BigEndianReader
{
    static readonly BigEndianReader SharedReader = new BigEndianReader();

    /// <summary>The one reader the drivers share (BigEndianReader.Instance(); it holds no state).</summary>
    public static BigEndianReader Instance()
    {
        return SharedReader;
    }

    /// <summary>The 32-bit field held in the four bytes from offset, highest byte first.</summary>
    public uint ReadUInt32(byte[] buffer, int offset)
    {
        return (uint)ReadInt32(buffer, offset);
    }

    /// <summary>The signed 32-bit field held in the four bytes from offset, highest byte first.</summary>
    public int ReadInt32(byte[] buffer, int offset)
    {
        return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
    }

    /// <summary>The length held in the four bytes from offset, highest byte first.</summary>
    public int ReadLength(byte[] buffer, int offset)
    {
        if (buffer == null)
            throw new ArgumentNullException("buffer");
        if (offset < 0 || offset + 4 > buffer.Length)
            throw new ArgumentOutOfRangeException("offset");
        return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
    }

    /// <summary>The 16-bit field held in the two bytes from offset, highest byte first.</summary>
    public ushort ReadUInt16(byte[] buffer, int offset)
    {
        return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
    }

    /// <summary>The 32-bit field held in the four bytes from offset, lowest byte first (the headers' ids).</summary>
    public uint GetLittleEndianUInt32(byte[] buffer, int offset)
    {
        return (uint)(buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24));
    }

    /// <summary>The 32-bit length field from offset, in the reader's byte order (the Beward BDR-6V
    /// packet header's GetUint32).</summary>
    public virtual int GetUint32(byte[] buffer, int offset)
    {
        return ReadInt32(buffer, offset);
    }

    /// <summary>The four bytes that send the length, highest byte first.</summary>
    public byte[] GetLengthBytes(int length)
    {
        return new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
    }

    /// <summary>The four bytes of value, highest byte first, in a buffer of the given memory manager (the archive's packed times).</summary>
    public Gardalor.IReferencedBytes ToReferencedBytes(int value, Gardalor.IBytesMemoryManager manager)
    {
        var bytes = manager.CreateReferencedBytes(4);
        for (int i = 0; i < 4; i++)
            bytes[i] = (byte)(value >> (24 - 8 * i));
        return bytes;
    }
}

/// <summary>The reader of a packet's payload length, as the headers hold it.</summary>
public class PayloadLengthReader : BigEndianReader
{
}

/// <summary>The reader of a length field sent lowest byte first (the Beward BDR-8V packet header, whose
/// length byte order is the other one than the BDR-6V's PayloadLengthReader).</summary>
public class LittleEndianLengthReader : BigEndianReader
{
    public override int GetUint32(byte[] buffer, int offset)
    {
        return (int)GetLittleEndianUInt32(buffer, offset);
    }
}
