/*
 * Parses and builds big-endian RTP and RTCP-style packets, and feeds MPEG-4 frames from an RTP
 * frame parser into a frame-provider base class. Mpeg4FrameProvider6 wires the parser's frame
 * callback to its constructor; each Start resets the parser and begins fresh stream identities.
 * Header classes read fixed byte layouts from a caller's buffer at a given offset. The static
 * builders produce packets in the same layouts the parsers read. PacketFramer prefixes a payload
 * with a four-byte header, and PendingFrame and FlagSet are plain state holders.
 */
using System;
using System.Linq;

using System.Text;

using System.IO.Ports;

using System.Threading;

using System.Drawing;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames;



public abstract class Mpeg4FrameProvider6 : FrameProviderBase3
{
    protected RtpFrameParser _frameParser = new RtpFrameParser();
    public Mpeg4FrameProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Every frame the parser completes reaches OnFrameReceived, so the parser must not be
        // replaced without re-hooking this callback.
        _frameParser.FrameReceived = OnFrameReceived;
    }

    /// <summary>
    /// Each start resets the parser and issues new GUIDs with zeroed timestamps for both the video
    /// and metadata streams, so a restart never continues the previous stream identity; it returns
    /// true unconditionally.
    /// </summary>
    protected override bool Start(CancellationToken token)
    {
        _frameParser.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }

    protected void OnFrameReceived(RawMPEG4Frame frame)
    {
        // The raw frame is handed to the static PublishRawFrame first, then to base processing, in
        // that order.
        FrameProviderBase3.PublishRawFrame(frame);
        base.ProcessFrame(frame);
    }
}
public abstract class RtpPacketHeader5
{
    public byte Version;
    public byte Padding;
    public byte ItemCount;
    public byte PayloadType;
    public int SequenceNumber;
    public RtpPacketHeader5(byte[] buffer, int offset, int length)
    {
        // First byte: top two bits give Version, bit 0x20 gives Padding, low five bits give
        // ItemCount (0 to 31).
        Version = (byte)(buffer[offset] >> 6);
        Padding = (byte)((buffer[offset] & 0x20) >> 5);
        ItemCount = (byte)(buffer[offset] & 0x1F);
        PayloadType = buffer[(offset + 1)];
        // Bytes 2 and 3 form a big-endian 16-bit value; no length check happens here, so the
        // buffer must hold four bytes at offset.
        SequenceNumber = (buffer[(offset + 2)] << 8 | buffer[(offset + 3)]);
    }
    /// <summary>
    /// Static and writable, so assigning it changes the value for every user.
    /// </summary>
    public static int HeaderSize = 4;
}

public class RtcpSdesIdentitySubheader
{
    public int Timestamp;
    public byte Flags;
    public int Size;
    public int Index;
    public int Offset;
    public int Checksum;
    public int Digest;
    public RtcpSdesIdentitySubheader(byte[] buffer, int offset)
    {
        // Reads 24 bytes from offset without bounds checks; fields built with a 24-bit shift
        // become negative when their first byte is 0x80 or more.
        Timestamp = (buffer[offset] << 24 | buffer[(offset + 1)] << 16 | buffer[(offset + 2)] << 8 | buffer[(offset + 3)]);
        Flags = buffer[(offset + 4)];
        Size = (buffer[(offset + 5)] << 16 | buffer[(offset + 6)] << 8 | buffer[(offset + 7)]);
        // Bytes 8 and 9 are skipped. BuildControlPacket writes index as four bytes at these
        // positions, so only its low 16 bits survive: index 0x00010005 reads back as Index 5.
        Index = (buffer[(offset + 10)] << 8 | buffer[(offset + 11)]);
        Offset = (buffer[(offset + 12)] << 24 | buffer[(offset + 13)] << 16 | buffer[(offset + 14)] << 8 | buffer[(offset + 15)]);
        Checksum = (buffer[(offset + 16)] << 24 | buffer[(offset + 17)] << 16 | buffer[(offset + 18)] << 8 | buffer[(offset + 19)]);
        Digest = (buffer[(offset + 20)] << 24 | buffer[(offset + 21)] << 16 | buffer[(offset + 22)] << 8 | buffer[(offset + 23)]);
    }
}

public class NamedEntry
{
    public int Identifier;
    public byte Kind;
    public byte NameLength;
    public string Name;
    public NamedEntry(byte[] buffer, int offset)
    {
        Identifier = (buffer[offset] << 24 | buffer[(offset + 1)] << 16 | buffer[(offset + 2)] << 8 | buffer[(offset + 3)]);
        Kind = buffer[(offset + 4)];
        NameLength = buffer[(offset + 5)];
        // Name takes exactly NameLength bytes after the six-byte prefix; GetString throws if that
        // runs past the buffer end.
        Name = System.Text.Encoding.UTF8.GetString(buffer, (offset + 6), NameLength);
    }
}

public class ExtendedSegmentPacket : RtpPacketHeader5
{
    public int StartTime;
    public long Ticks;
    public int LeftOffset;
    public int TopOffset;
    public int RightOffset;
    public RtcpSdesIdentitySubheader[] Segments;
    public ExtendedSegmentPacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        // The payload type parsed by the base constructor is replaced with 200 whatever the buffer
        // held.
        PayloadType = 200;
        // The base constructor has already read the first four bytes before this check runs; only
        // eight bytes are required here.
        if (buffer == null || offset < 0 || length < 8 || offset + length > buffer.Length)
        {
            throw new Exception("Не могу разобрать РТКП пакет (т.к. длина пакета некорректна)");
        }
        StartTime = (buffer[(offset + 4)] << 24 | buffer[(offset + 5)] << 16 | buffer[(offset + 6)] << 8 | buffer[(offset + 7)]);
        // The array has ItemCount slots, but no entries are parsed into it, so they stay null.
        Segments = new RtcpSdesIdentitySubheader[ItemCount];
    }
}

public class SegmentPacket : RtpPacketHeader5
{
    public int BaseTime;
    public RtcpSdesIdentitySubheader[] Segments;
    public SegmentPacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        // Overwrites the parsed type byte with TypeCode.
        PayloadType = TypeCode;
        // Each item needs 24 bytes after the eight-byte prefix: ItemCount 2 requires at least 56
        // bytes.
        if (buffer == null || offset < 0 || length < 8 + ItemCount * 24 || offset + length > buffer.Length)
        {
            throw new Exception("Не могу разобрать РТКП пакет (т.к. длина пакета некорректна)");
        }
        BaseTime = (buffer[(offset + 4)] << 24 | buffer[(offset + 5)] << 16 | buffer[(offset + 6)] << 8 | buffer[(offset + 7)]);
        Segments = new RtcpSdesIdentitySubheader[ItemCount];
        // Subheaders follow back to back from byte 8, matching the layout BuildControlPacket
        // writes.
        int position = offset + 8;
        for (int i = 0; i < ItemCount; i++)
        {
            Segments[i] = new RtcpSdesIdentitySubheader(buffer, position);
            position += 24;
        }
    }
    /// <summary>
    /// Builds one 32-byte packet with a single item; bytes 4 to 7 carry ssrc, which SegmentPacket
    /// reads back as BaseTime, and bytes 8 to 31 match one RtcpSdesIdentitySubheader.
    /// </summary>
    public static byte[] BuildControlPacket(uint ssrc, uint timestamp, byte flags, int size, uint index, uint segmentOffset, uint checksum, uint digest)
    {
        byte version = 2;
        byte padding = 0;
        byte itemCount = 1;
        int wordCount = 7;
        // Seven words plus the four-byte header: 7 * 4 + 4 = 32 bytes.
        byte[] packet = new byte[wordCount * 4 + 4];
        packet[0] = (byte)(version << 6 | padding << 5 | itemCount & 31);
        packet[1] = TypeCode;
        packet[2] = (byte)((wordCount & 0xFF00) >> 8);
        packet[3] = (byte)(wordCount & 0xFF);
        WriteUInt32(packet, 4, ssrc);
        WriteUInt32(packet, 8, timestamp);
        packet[12] = flags;
        // Only the low 24 bits of size are stored.
        packet[13] = (byte)((size & 0xFF0000) >> 16);
        packet[14] = (byte)((size & 0xFF00) >> 8);
        packet[15] = (byte)(size & 0xFF);
        WriteUInt32(packet, 16, index);
        WriteUInt32(packet, 20, segmentOffset);
        WriteUInt32(packet, 24, checksum);
        WriteUInt32(packet, 28, digest);
        return packet;
    }
    private static void WriteUInt32(byte[] buffer, int position, uint value)
    {
        // Writes value most significant byte first.
        buffer[position] = (byte)(value >> 24);
        buffer[position + 1] = (byte)((value >> 16) & 0xFF);
        buffer[position + 2] = (byte)((value >> 8) & 0xFF);
        buffer[position + 3] = (byte)(value & 0xFF);
    }
    /// <summary>
    /// Static and writable; the builder and parser both read it at call time.
    /// </summary>
    public static byte TypeCode = 201;
}

public class NameRequestPacket2 : RtpPacketHeader5
{
    public NamedEntry Entry;

    public NameRequestPacket2(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        PayloadType = RequestTypeCode;
    }
    /// <summary>
    /// Produces a 20-byte packet (4 * 4 + 4) whose byte layout matches NamedEntry from byte 4 on.
    /// </summary>
    public static byte[] BuildNameRequest(uint identifier, byte kind, byte nameLength, string name)
    {
        byte version = 2;
        byte padding = 0;
        byte itemCount = 1;
        int wordCount = 4;
        byte[] packet = new byte[(wordCount * 4 + 4)];
        packet[0] = (byte)(version << 6 | padding << 5 | itemCount & 31);
        packet[1] = RequestTypeCode;
        packet[2] = (byte)((wordCount & 0xFF00) >> 8);
        packet[3] = (byte)(wordCount & 0xFF);
        packet[4] = (byte)(identifier >> 24);
        packet[5] = (byte)((identifier >> 16) & 0xFF);
        packet[6] = (byte)((identifier >> 8) & 0xFF);
        packet[7] = (byte)(identifier & 0xFF);
        packet[8] = kind;
        packet[9] = nameLength;
        // A null name throws here.
        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(name.ToCharArray(), 0, name.Length);
        // Copies at most ten name bytes, the room left after byte 10; byte 9 carries nameLength as
        // passed, independent of how many bytes are copied, and unused tail bytes stay zero.
        int count = Math.Min(Math.Min((int)nameLength, nameBytes.Length), packet.Length - 10);
        int position = 10;
        for (int i = 0; i < count; i++)
        {
            packet[(position)] = nameBytes[(i)];
            position++;
        }
        return packet;
    }
    public static byte RequestTypeCode = 202;
}

public class PendingFrame
{
    public ushort id;
    public int width;
    public int height;
    public int timestamp;
    public byte[] data;
    public bool isKeyFrame;
    public Action<byte[], bool> onData;
    public Action<byte[]> onComplete;
    /// <summary>
    /// Enabled by default; id is not set by the constructor and starts at 0.
    /// </summary>
    public bool isEnabled = true;

    public PendingFrame(int width, int height, int timestamp, byte[] data, bool isKeyFrame, Action<byte[], bool> onData, Action<byte[]> onComplete)
    {
        this.width = width;
        this.height = height;
        this.timestamp = timestamp;
        this.data = data;
        this.isKeyFrame = isKeyFrame;
        this.onData = onData;
        this.onComplete = onComplete;
    }
}

/// <summary>
/// Parses a fixed RTP header plus CSRC list, optional extension and padding, and records where the
/// payload sits inside the shared buffer.
/// </summary>
public class RtpPacket15
{
    public readonly bool hasPadding;

    public readonly bool hasExtension;
    public readonly byte csrcCount;
    public bool marker;
    public readonly ushort sequenceNumber;
    public readonly uint timestamp;
    public readonly uint ssrc;
    public readonly uint[] csrcs;
    public readonly byte paddingLength;
    public readonly byte[] rawData;
    public readonly int payloadOffset;
    public readonly int payloadLength;
    public readonly int extensionStart;
    public readonly int extensionLength;
    public readonly byte[] extensionData;
    public bool isParsed;

    /// <summary>
    /// These initial values hold only until the constructor overwrites them from the buffer.
    /// </summary>
    public readonly byte version = 2;
    public readonly byte payloadType = 0x60;
    public readonly int headerSize = 12;
    public RtpPacket15(byte[] buffer, int offset, int length)
    {
        // The caller's array is kept by reference, and payloadOffset and extensionStart index into
        // it directly.
        rawData = buffer;
        if (rawData == null ||
            offset < 0 ||
            length < 12 ||
            offset + length > rawData.Length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        version = (byte)(rawData[(offset)] >> 6);
        if ((rawData[(offset)] & 32) == 32)
        {
            hasPadding = true;
        }
        if (hasPadding)
        {
            // Padding length comes from the last byte of the packet.
            paddingLength = rawData[(offset + length - 1)];
        }
        if ((rawData[(offset)] & 16) == 16)
        {
            hasExtension = true;
        }

        csrcCount = (byte)(rawData[(offset)] & 15);
        // Each CSRC adds four bytes: csrcCount 2 gives a 20-byte fixed header.
        headerSize = 12 + csrcCount * 4;
        if (hasExtension)
        {
            if (length < headerSize + 4)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            // The extension length field counts 32-bit words, so it is multiplied by 4.
            extensionLength = (rawData[(offset + headerSize + 2)] << 8 | rawData[(offset + headerSize + 3)]) * 4;
            // extensionStart includes offset and points past the four-byte extension header.
            extensionStart = offset + headerSize + 4;
            headerSize += 4 + extensionLength;
        }
        // This also guarantees the CSRC words read below lie inside the packet.
        if (length < headerSize + paddingLength)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        if (rawData[(offset + 1)] >> 7 == 1)
        {
            marker = true;
        }
        payloadType = (byte)(rawData[(offset + 1)] & 127);
        sequenceNumber = (ushort)(rawData[(offset + 2)] << 8 | rawData[(offset + 3)]);
        timestamp = ((uint)rawData[(offset + 4)] << 24 | (uint)rawData[(offset + 5)] << 16 |
                        (uint)rawData[(offset + 6)] << 8 | rawData[(offset + 7)]);

        ssrc = ((uint)rawData[(offset + 8)] << 24 | (uint)rawData[(offset + 9)] << 16 |
            (uint)rawData[(offset + 10)] << 8 | rawData[(offset + 11)]);

        csrcs = new uint[csrcCount];
        for (int i = 0; i < csrcCount; ++i)
        {
            int position = offset + 12 + 4 * i;
            csrcs[(i)] = ((uint)rawData[(position)] << 24 | (uint)rawData[(position + 1)] << 16 |
            (uint)rawData[(position + 2)] << 8 | rawData[(position + 3)]);
        }
        // Example: two CSRCs and a three-word extension give headerSize 12 + 8 + 4 + 12 = 36; with
        // length 100 and padding 4, payloadLength is 60.
        payloadOffset = offset + headerSize;
        payloadLength = length - headerSize - paddingLength;
        isParsed = false;
    }
}

public class PacketFramer
{
    public static byte[] WrapWithHeader(byte[] payload)
    {
        // An empty payload is returned as the same array, without a header.
        if (payload.Length < 1)
        {
            return payload;
        }
        byte[] framed = new byte[(payload.Length + 4)];
        framed[0] = 0x24;
        framed[1] = 0x1;
        // Length is stored big-endian in two bytes, so only its low 16 bits are kept: a 300-byte
        // payload gives 0x01, 0x2C and a 304-byte result.
        framed[2] = (byte)(payload.Length >> 8);
        framed[3] = (byte)(payload.Length);
        System.Buffer.BlockCopy(payload, 0, framed, 4, payload.Length);
        return framed;
    }
}

public struct FlagSet
{
    public bool IsActive;
    public bool IsComplete;
    public bool IsPending;

    /// <summary>
    /// FlagSet is a struct, so Reset on a copy leaves the original's flags unchanged.
    /// </summary>
    public void Reset()
    {
        IsActive = false;
        IsComplete = false;
        IsPending = false;
    }
}
