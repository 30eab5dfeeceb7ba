/*
 * Parses and builds big-endian binary packets that share a 4-byte header: byte 0 packs a 2-bit
 * version, a 1-bit padding flag and a 5-bit count, byte 1 is a type code, and bytes 2-3 hold a
 * 16-bit length. Each subclass constructor first lets RtpPacket decode that header at startPos,
 * then reads its own body from startPos + 4 and overwrites PayloadKind with its fixed type code.
 * SeekIndexPacket and DescriptorPacket also build outgoing packets of the same layout, where the
 * length counts 32-bit words after the header. StreamChannel2 only holds per-channel codec
 * settings and callbacks.
 */
using System;

public abstract class RtpPacket
{
    public byte Version;
    public byte Padding;
    public byte PayloadFlags;
    public byte PayloadKind;
    public int Length;

    public RtpPacket(byte[] buff, int startPos, int endPos)
    {
        // Masks split byte 0, e.g. 0x81 gives Version 2, Padding 0, PayloadFlags 1.
        Version = (byte)((buff[startPos] & 0xc0) >> 6);
        Padding = (byte)((buff[startPos] & 0x20) >> 5);
        PayloadFlags = (byte)(buff[startPos] & 0x1f);
        PayloadKind = buff[startPos + 1]; 
        // Big-endian 16-bit value, e.g. bytes 0x00 0x07 give 7; the builders below size their
        // buffers as Length * 4 + 4 bytes.
        Length = buff[startPos + 2] << 8 | buff[startPos + 3];
    }

    /// <summary>
    /// Static and writable, so a change affects every user of the value.
    /// </summary>
    public static int HeaderSize = 4;
}

/// <summary>
/// Fixed 24-byte big-endian record; offsets 8 and 9 are not read, and DataSize is only 24 bits,
/// e.g. 0x00 0x01 0x00 gives 256.
/// </summary>
public class TrackIndexEntry //24 байта
{
    public int StartTime;
    public byte Flags;
    public int DataSize;
    public int SampleCount;
    public int FirstSample;
    public int LastSample;
    public int Checksum;

    public TrackIndexEntry(byte[] buff, int startPos)
    {
        // A first byte of 0x80 or more shifts into the sign bit and yields a negative int.
        StartTime = (buff[startPos] << 24 | buff[startPos + 1] << 16 | buff[startPos + 2] << 8 | buff[startPos + 3]);
        Flags = buff[startPos + 4];
        DataSize = buff[startPos + 5] << 16 | buff[startPos + 6] << 8 | buff[startPos + 7];
        SampleCount = buff[startPos + 10] << 8 | buff[startPos + 11];
        FirstSample = buff[startPos + 12] << 24 | buff[startPos + 13] << 16 | buff[startPos + 14] << 8 | buff[startPos + 15];
        LastSample = buff[startPos + 16] << 24 | buff[startPos + 17] << 16 | buff[startPos + 18] << 8 | buff[startPos + 19];
        Checksum = buff[startPos + 20] << 24 | buff[startPos + 21] << 16 | buff[startPos + 22] << 8 | buff[startPos + 23];
    }
}

public class NamedDataBlock
{
    public int SSRC;
    public byte MajorVersion;
    public byte NameLength;
    public string Name;

    /// <summary>
    /// Layout: 4-byte SSRC, version byte, name length byte, then the UTF-8 name starting at offset
    /// 6.
    /// </summary>
    public NamedDataBlock(byte[] buff, int startPos)
    {
        SSRC = buff[startPos] << 24 | buff[startPos + 1] << 16 | buff[startPos + 2] << 8 | buff[startPos + 3];
        MajorVersion = buff[startPos + 4];
        NameLength = buff[startPos + 5];
        // Clamps the name to the bytes actually present, e.g. NameLength 10 with 6 bytes left
        // reads 6; if offset 6 lies past the end the count becomes 0 rather than negative.
        int nameCount = Math.Max(0, Math.Min((int)NameLength, buff.Length - (startPos + 6)));
        Name = System.Text.Encoding.UTF8.GetString(buff, startPos + 6, nameCount);
    }
}

public class IndexPacket : RtpPacket
{
    public int SSRC;
    public long Duration;
    public int FirstIndex;
    public int LastIndex;
    public int Reserved;
    public TrackIndexEntry[] Blocks;

    public IndexPacket(byte[] buff, int startPos, int endPos)
        : base(buff, startPos, endPos)
    {
        // Replaces whatever type code byte 1 carried with 200.
        PayloadKind = 200;
        SSRC = buff[startPos + 4] << 24 | buff[startPos + 5] << 16 | buff[startPos + 6] << 8 | buff[startPos + 7];
        // The array is sized from the header count, but this constructor leaves its entries null.
        Blocks = new TrackIndexEntry[this.PayloadFlags];
    }
}

public class SeekIndexPacket : RtpPacket
{
    public Int32 SSRC;
    public TrackIndexEntry[] Blocks;

    public SeekIndexPacket(byte[] buff, int startPos, int endPos)
        : base(buff, startPos, endPos)
    {
        PayloadKind = IndexTypeCode;
        SSRC = buff[startPos + 4] << 24 | buff[startPos + 5] << 16 | buff[startPos + 6] << 8 | buff[startPos + 7];
        Blocks = new TrackIndexEntry[this.PayloadFlags];
        int cur = startPos + 8;
        // Reads at most the header count and at most the whole 24-byte records left, e.g. count 3,
        // a 60-byte buffer and startPos 0 give (60 - 8) / 24 = 2 entries, and Blocks[2] stays
        // null.
        int blockCount = Math.Min((int)this.PayloadFlags, Math.Max(0, (buff.Length - cur) / 24));
        for (int i = 0; i < blockCount; i++)
        {
            Blocks[i] = new TrackIndexEntry(buff, cur);
            cur += 24;
        }
    }

    /// <summary>
    /// Builds a 32-byte packet: header, then seven 4-byte big-endian fields at offsets 4 to 28,
    /// where offset 12 holds fractionLost and offsets 13-15 the low 24 bits of packetsLost.
    /// </summary>
    public static byte[] CreateSenderReportPacket(uint SenderSSRC, uint timeStamp, byte fractionLost, int packetsLost, uint hightestSeq, uint Jitter, uint timeStampLast, uint tsInterval)
    {
        byte Version = 2;
        byte Padding = 0;
        byte Extension = 1;
        int length = 7;
        byte[] data =new byte[length * 4+4];

        // & binds tighter than |, so this yields 0x80 | 0x01 = 0x81.
        data[0] = (byte)(Version << 6 | Padding << 5 | Extension & 0x1f);
        data[1] = IndexTypeCode;
        data[2] = (byte)((length & 0xff00) >> 8);
        data[3] = (byte)(length & 0xff);

        //begin report part
        data[4] = (byte)(SenderSSRC >> 24);
        data[5] = (byte)((SenderSSRC & 0x00ff0000) >> 16);
        data[6] = (byte)((SenderSSRC & 0x0000ff00) >> 8);
        data[7] = (byte)(SenderSSRC & 0x000000ff);

        data[8] = (byte)(timeStamp >> 24);
        data[9] = (byte)((timeStamp & 0x00ff0000) >> 16);
        data[10] = (byte)((timeStamp & 0x0000ff00) >> 8);
        data[11] = (byte)(timeStamp & 0x000000ff);

        data[12] = fractionLost;

        // Only the low 24 bits are kept, so -1 is written as FF FF FF.
        data[13] = (byte)((packetsLost & 0x00ff0000) >> 16);
        data[14] = (byte)((packetsLost & 0x0000ff00) >> 8);
        data[15] = (byte)(packetsLost & 0x000000ff);

        data[16] = (byte)(hightestSeq >> 24);
        data[17] = (byte)((hightestSeq & 0x00ff0000) >> 16);
        data[18] = (byte)((hightestSeq & 0x0000ff00) >> 8);
        data[19] = (byte)(hightestSeq & 0x000000ff);


        data[20] = (byte)(Jitter >> 24);
        data[21] = (byte)((Jitter & 0x00ff0000) >> 16);
        data[22] = (byte)((Jitter & 0x0000ff00) >> 8);
        data[23] = (byte)(Jitter & 0x000000ff);

        data[24] = (byte)(timeStampLast >> 24);
        data[25] = (byte)((timeStampLast & 0x00ff0000) >> 16);
        data[26] = (byte)((timeStampLast & 0x0000ff00) >> 8);
        data[27] = (byte)(timeStampLast & 0x000000ff);

        data[28] = (byte)(tsInterval >> 24);
        data[29] = (byte)((tsInterval & 0x00ff0000) >> 16);
        data[30] = (byte)((tsInterval & 0x0000ff00) >> 8);
        data[31] = (byte)(tsInterval & 0x000000ff);
        //end report part

        return data;
    }

    /// <summary>
    /// Shared by the parser and the builder, so changing it changes both.
    /// </summary>
    public static byte IndexTypeCode = 201;
}

public class DescriptorPacket : RtpPacket
{
    public NamedDataBlock Descriptor;

    public DescriptorPacket(byte[] buff, int startPos, int endPos)
        : base(buff, startPos, endPos)
    {
        PayloadKind = DescriptorTypeCode;
        Descriptor = new NamedDataBlock(buff, startPos + 4);
    }

    /// <summary>
    /// Produces a 20-byte packet (4 * 4 + 4) with the name at offset 10, so at most 10 name bytes
    /// fit and unused bytes stay zero.
    /// </summary>
    public static byte[] CreateDescriptionPacket(uint ssrc, byte majorVersion, byte nameLength, string name)
    {
        byte Version = 2;
        byte Padding = 0;
        byte Extension = 1;
        int length = 4;
        byte[] data = new byte[length * 4 + 4];

        data[0] = (byte)(Version << 6 | Padding << 5 | Extension & 0x1f);
        data[1] = DescriptorTypeCode;
        data[2] = (byte)((length & 0xff00) >> 8);
        data[3] = (byte)(length & 0xff);

        data[4] = (byte)(ssrc >> 24);
        data[5] = (byte)((ssrc & 0x00ff0000) >> 16);
        data[6] = (byte)((ssrc & 0x0000ff00) >> 8);
        data[7] = (byte)(ssrc & 0x000000ff);

        data[8] = majorVersion;
        data[9] = nameLength;

        // A null name throws on ToCharArray.
        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(name.ToCharArray(), 0, name.Length);
        int count = Math.Min((int)nameLength, nameBytes.Length);
        int cur = 10;
        // E.g. nameLength 20 and a 13-byte name give 13, then the 10 free bytes cut it to 10,
        // while data[9] still reports 20.
        count = Math.Min(count, Math.Min(nameBytes.Length, data.Length - cur));
        for (int i = 0; i < count; i++)
        {
            data[cur] = nameBytes[i];
            cur++;
        }

        return data;
    }

    public static byte DescriptorTypeCode = 202;
}

/// <summary>
/// The constructor does not set ChannelId, so it stays 0 until assigned; IsActive starts true.
/// </summary>
public class StreamChannel2
{
    public ushort ChannelId;
    public byte CodecId;
    public byte Format;
    public int SampleRate;
    public byte[] Payload;
    public bool IsKeyFrame;
    public Action<byte[], bool> FrameCallback;
    public Action<byte[]> ControlCallback;
    public bool IsActive = true;

    public StreamChannel2(byte codecId, byte format, int sampleRate, byte[] payload, bool isKeyFrame, Action<byte[], bool> frameCallback, Action<byte[]> controlCallback)
    {
        CodecId = codecId;
        Format = format;
        SampleRate = sampleRate;
        Payload = payload;
        IsKeyFrame = isKeyFrame;
        FrameCallback = frameCallback;
        ControlCallback = controlCallback;
    }
}
