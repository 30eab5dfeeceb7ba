/*
 * Turns a camera's RTSP session into published video and sound frames, and reads and writes small
 * packets that share a four-byte header. SanyoRtspStream picks the RTSP stream type from the
 * connection settings, opens the client, and routes each callback to a handler. Video payloads go
 * through the H.264 depacketizer inherited from H264StreamProvider, which calls back with whole
 * frames. Audio payloads become codec-specific sound frames. The packet classes decode big-endian
 * fields from byte buffers, and two static builders write the matching index and descriptor
 * layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.Config;
using Gardalor;
using Basic.Deprecated;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using Base=Gardalor.Frames;

#region Base classes
/// <summary>
/// RTSP-backed H.264 provider. Connect must succeed before SubscribeFrames, because RtspClient is
/// only assigned in Connect and cleared again in Disconnect.
/// </summary>
public abstract class SanyoRtspStream : H264StreamProvider
{
    /// <summary>
    /// Passed to the RTSP client as its transport choice; it defaults to false, so UDP is used
    /// unless a derived class sets it.
    /// </summary>
    protected bool UseTcpTransport;
    protected RtspClientBase16 RtspClient;
    /// <summary>
    /// These four flags all default to true and are handed unchanged to the RTSP client constructor
    /// in Connect, so a derived class must change them before Connect runs.
    /// </summary>
    protected bool RequestKeyFrames = true;
    protected bool SendKeepAlive = true;
    protected bool ReportStatistics = true;
    protected bool ResendOnLoss = true;
    /// <summary>
    /// One decoder is kept per stream and reused for every G.711 u-law payload, sized by the
    /// granularity of RawG711UFrame.
    /// </summary>
    protected G711Decoder G711Converter =
        new G711Decoder(RawG711UFrame.Granularity());

    public SanyoRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    /// <summary>
    /// Builds the stream type from two settings. For example, sound on with camera motion detection
    /// enabled gives VideoaAndAudioAndMetadata, and sound off with it disabled gives VideoOnly.
    /// Returns the client's own connect result, or false when anything throws.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        var streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streamType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamType = RtspStreamType.VideoOnly;
        }

        if(conParams.IsCamMDEnabled)
        {
            if(streamType == RtspStreamType.VideoAndAudio)
            {
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                streamType = RtspStreamType.VideoAndMetadata;
            }
        }

        // Called first so the depacketizer is reset and a fresh StreamId and zeroed FrameTimestamp
        // exist before any packet can arrive; its return value is not used.
        base.Connect(token);
        try
        {
            // A new client is created on every connect, so no session state carries over from an
            // earlier connection.
            RtspClient = new RtspSource3(conParams.Login, conParams.Password, streamType,
                host, port, Path2,
                conParams.IsNarrow, SendKeepAlive, UseTcpTransport,
                RequestKeyFrames, ResendOnLoss,
                ReportStatistics, conParams.IsIpv6Enabled);
            return RtspClient.Connect();
        }
        catch(Exception ex)
        {
            // Failures are logged with the full exception text and become a false return instead
            // of propagating.
            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (RtspClient != null)
            {
                RtspClient.Disconnect();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Hands all four handlers to the client, which keeps streaming until the token is cancelled.
    /// </summary>
    protected override void SubscribeFrames(CancellationToken token)
    {
        RtspClient.StartStreaming(OnVideoData,
            OnAudioData, OnRawDataDump,
            OnEventData, token);
    }

    /// <summary>
    /// A single RTP payload may carry several NAL units joined by H.264 start codes, so it is split
    /// before depacketizing.
    /// </summary>
    protected virtual void OnVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0) return;

        // The split uses the start-code bytes for H.264. If no fragment comes back, the payload is
        // dropped without touching the depacketizer.
        List<byte[]> fragments = FragmentAssembler.SplitOnDelimiter(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (fragments.Count > 0)
        {
            // All fragments except the last are passed with marker false, so the depacketizer
            // never ends an access unit in the middle of a payload.
            for (int i = 0; i < fragments.Count - 1; i++)
            {
                Packetizer.ProcessNalUnit(fragments[i], 0, fragments[i].Length, false,
                    StreamId, ref FrameTimestamp);
            }
            // Only the last NAL unit carries the RTP marker bit. FrameTimestamp is passed by
            // reference so the depacketizer can update the shared timestamp.
            Packetizer.ProcessNalUnit(fragments[fragments.Count - 1], 0, fragments[fragments.Count - 1].Length, marker, StreamId, ref FrameTimestamp);

        }
    }

    /// <summary>
    /// The codec is chosen from the session's AudioFormatInfo, which holds a four-byte name length
    /// read with BitConverter, then that many UTF-8 name bytes, then ASCII format parameters in the
    /// bytes that remain.
    /// </summary>
    protected virtual void OnAudioData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0) return;
        // BitConverter follows the platform byte order, so the length prefix is read in the host's
        // endianness.
        Int32 nameSize = BitConverter.ToInt32(RtspClient.Session.AudioFormatInfo, 0);
        string name = System.Text.Encoding.UTF8.GetString(RtspClient.Session.AudioFormatInfo, 4, nameSize).Trim();
        RawSoundFrame frame = null;

        // Name matching is case-insensitive against the enum names.
        if (string.Compare(name, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string format = Encoding.ASCII.GetString(RtspClient.Session.AudioFormatInfo, (4 + nameSize), RtspClient.Session.AudioFormatInfo.Length - 4 - nameSize);
            // The config field is read as hex. For example, config=1408 yields 0x1408, which is
            // 5128. Int32.Parse throws if config or any of the three length fields below cannot be
            // parsed, so the AAC branch needs all four.
            int conf = Int32.Parse(ParameterParser.GetFieldValue(format, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelength = Int32.Parse(ParameterParser.GetFieldValue(format, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexlength = Int32.Parse(ParameterParser.GetFieldValue(format, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalength = Int32.Parse(ParameterParser.GetFieldValue(format, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // Bitrate is optional; TryParse leaves it at 0 when the field is absent or not a
            // number.
            Int32.TryParse(ParameterParser.GetFieldValue(format, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), conf, indexdeltalength, indexlength, sizelength, bitrate);
        }

        else if (String.Compare(name, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // G.711 u-law is decoded to PCM first, and a null result from the decoder drops the
            // payload.
            byte[] wavFrame = G711Converter.Decode(data);
            if (wavFrame == null) return;
            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(wavFrame));
        }

        else if (String.Compare(name, EncodingFormats.G726.ToString(), true) == 0)
        {
            string br = Encoding.ASCII.GetString(RtspClient.Session.AudioFormatInfo, (4 + nameSize), RtspClient.Session.AudioFormatInfo.Length - 4 - nameSize);
            // The parameter text is taken as kilobits per second. For example, "32" becomes 32000,
            // and the G.726 frame is built with little-endian bit order.
            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), (Int32.Parse(br) * 1000), GBitOrder.LittleEndian);
        }

        else if (String.Compare(name, EncodingFormats.GSM.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // Each frame goes to the shared static publisher first and then to this provider's sound
        // event.
        FrameProviderBase3.PublishRawFrame(frame);
        base.RaiseSoundFrame(frame);
    }

    protected virtual void OnRawDataDump(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0) return;
        string message = "";
        for (int i = 0; i < data.Length; i++)
        {
            message = message + " " + data[i].ToString("x2");
        }
    }

    protected virtual void OnEventData(byte[] data)
    {
        if (data != null && data.Length > 0)
        {
        }
    }
}

/// <summary>
/// Owns one H.264 depacketizer per provider and forwards every frame it completes. Connect here
/// does no network work; it only resets the per-connection state.
/// </summary>
public abstract class H264StreamProvider : FrameProviderBase3
{
    /// <summary>
    /// Created with the provider and never replaced, so the handler wired in the constructor stays
    /// valid across reconnects.
    /// </summary>
    protected H264Depacketizer3 Packetizer = new H264Depacketizer3();

    public H264StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The depacketizer reports each finished frame through this delegate, which is what links
        // NAL input to published frames.
        Packetizer.OnFrameReady =
            new H264Depacketizer3.FrameReadyHandler(HandleH264Frame);
    }

    /// <summary>
    /// Clears partial NAL data and starts new stream and metadata identities with timestamps at
    /// zero. It always returns true.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        Packetizer.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }


    /// <summary>
    /// Publishes through the shared static publisher before raising the provider's own video event,
    /// the same order used for sound.
    /// </summary>
    protected void HandleH264Frame(RawH264Frame frame)
    {
        FrameProviderBase3.PublishRawFrame((RawFrame)frame);
        base.RaiseVideoFrame(frame);
    }
}

/// <summary>
/// MJPEG counterpart of H264StreamProvider. The assembler is built from the provider's
/// ReferencedBytesFactory, so it can only be created in the constructor, after the base is set up.
/// </summary>
public abstract class MjpegStreamProvider5 : FrameProviderBase3
{
    protected MjpegFrameAssembler Packetizer;

    public MjpegStreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Packetizer = new MjpegFrameAssembler(ReferencedBytesFactory);
        Packetizer.FrameReady =
            new MjpegFrameAssembler.MjpegFrameHandler(HandleMjpegFrame);
    }

    /// <summary>
    /// Starts new stream and metadata ids with zeroed timestamps and reports success. Unlike the
    /// H.264 and MPEG-4 providers, it does not reset its assembler here.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }


    protected void HandleMjpegFrame(RawMJPEGFrame frame)
    {
        FrameProviderBase3.PublishRawFrame((RawFrame)frame);
        base.RaiseVideoFrame(frame);
    }
}

/// <summary>
/// MPEG-4 counterpart of H264StreamProvider. Its parser delivers complete frames to
/// HandleMpeg4Frame.
/// </summary>
public abstract class Mpeg4StreamProvider4 : FrameProviderBase3
{
    protected Mpeg4FrameParser Parser = new Mpeg4FrameParser();

    public Mpeg4StreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Parser.FrameReceived =
            new Mpeg4FrameParser.FrameHandler(HandleMpeg4Frame);
    }

    /// <summary>
    /// Resets the parser, then starts new stream identities with timestamps at zero; it always
    /// returns true.
    /// </summary>
    protected override bool Connect(CancellationToken token)
    {
        Parser.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }


    protected void HandleMpeg4Frame(RawMPEG4Frame frame)
    {
        FrameProviderBase3.PublishRawFrame((RawFrame)frame);
        base.RaiseVideoFrame(frame);
    }
}
#endregion


/// <summary>
/// Decodes the common four-byte header: two version bits, one padding bit, a five-bit entry count,
/// a full payload-type byte and a big-endian 16-bit length.
/// </summary>
public abstract class RtpFixedHeader
{
    public byte Version;
    public byte Padding;
    public byte EntryCount;
    public byte PayloadType;
    public int DataLength;

    public RtpFixedHeader(byte[] buffer, int offset, int length)
    {
        // Needs at least HeaderSize bytes from offset, otherwise an ArgumentException names the
        // buffer.
        if (buffer == null || offset < 0 || buffer.Length - offset < HeaderSize)
            throw new ArgumentException("Buffer is too short for the packet header.", "buffer");
        // For example, a first byte of 0x81 gives Version 2, Padding 0 and EntryCount 1.
        Version = (byte)(buffer[offset] >> 6);
        Padding = (byte)((buffer[offset] & 0x20) >> 5);
        EntryCount = (byte)(buffer[offset] & 0x1f);
        PayloadType = buffer[offset + 1];
        // DataLength is whatever the header says. The builders below store the count of 32-bit
        // words after the header, such as 7 for a 32-byte index packet.
        DataLength = (buffer[offset + 2] << 8 | buffer[offset + 3]);
    }

    /// <summary>
    /// Being a public static field rather than a constant, any change to it alters the length check
    /// for every header parsed afterwards.
    /// </summary>
    public static int HeaderSize = 4;
}

/// <summary>
/// One 24-byte, big-endian index record. Four-byte fields whose top bit is set come out negative,
/// because they are shifted into a signed int.
/// </summary>
public class FrameIndexEntry
{
    public int Timestamp;
    public byte Flags;
    public int Offset;
    public int Index;
    public int Position;
    public int Duration;
    public int Checksum;

    /// <summary>
    /// Rejects a null buffer, a negative offset, or fewer than 24 bytes from offset.
    /// </summary>
    public FrameIndexEntry(byte[] buffer, int offset)
    {
        if (buffer == null || offset < 0 || buffer.Length - offset < 24)
            throw new ArgumentException("Buffer is too short for the index entry.", "buffer");
        Timestamp = (buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        Flags = buffer[offset + 4];
        // Offset is a three-byte field at entry bytes 5 to 7, so it holds values up to 0xFFFFFF.
        Offset = (buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7]);
        // Only the low two bytes of the four-byte field at entry bytes 8 to 11 are read, so any
        // index written above 65535 loses its high bits when parsed.
        Index = (buffer[offset + 10] << 8 | buffer[offset + 11]);
        Position = (buffer[offset + 12] << 24 | buffer[offset + 13] << 16 | buffer[offset + 14] << 8 | buffer[offset + 15]);
        Duration = (buffer[offset + 16] << 24 | buffer[offset + 17] << 16 | buffer[offset + 18] << 8 | buffer[offset + 19]);
        Checksum = (buffer[offset + 20] << 24 | buffer[offset + 21] << 16 | buffer[offset + 22] << 8 | buffer[offset + 23]);
    }
}

/// <summary>
/// A four-byte id, a kind byte, a length byte and then that many UTF-8 text bytes; the text is
/// therefore at most 255 bytes.
/// </summary>
public class NamedBlock
{
    public int Id;
    public byte Kind;
    public byte TextLength;
    public string Text;

    public NamedBlock(byte[] buffer, int offset)
    {
        if (buffer == null || offset < 0 || buffer.Length - offset < 6)
            throw new ArgumentException("Buffer is too short for the block header.", "buffer");
        Id = (buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        Kind = buffer[offset + 4];
        TextLength = buffer[offset + 5];
        // The second check confirms the declared text fits in the buffer before decoding, so a
        // short buffer throws instead of reading past its end.
        if (buffer.Length - offset - 6 < TextLength)
            throw new ArgumentException("Buffer is too short for the block text.", "buffer");
        Text = Encoding.UTF8.GetString(buffer, offset + 6, TextLength);
    }
}

public class SeekIndexPacket : RtpFixedHeader
{
    public int Id;

    public long TimeBase;

    public int FirstIndex;
    public int Reserved;
    public int LastIndex;
    public FrameIndexEntry[] Entries;

    public SeekIndexPacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        PayloadType = 200;
        if (buffer.Length - offset < 8)
            throw new ArgumentException("Buffer is too short for the packet.", "buffer");
        // The id is the big-endian word right after the four-byte header.
        Id = (buffer[offset + 0 + 4] << 24 | buffer[offset + 0 + 5] << 16 | buffer[offset + 0 + 6] << 8 | buffer[offset + 0 + 7]);
        Entries = new FrameIndexEntry[(int)EntryCount];
    }
}

/// <summary>
/// Index packet: header, a four-byte id, then EntryCount records of 24 bytes each.
/// </summary>
public class IndexTablePacket : RtpFixedHeader
{
    public int Id;
    public FrameIndexEntry[] Entries;

    public IndexTablePacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        // The payload type is set to 201 whatever byte the buffer held.
        PayloadType = IndexPayloadType;
        if (buffer.Length - offset < 8)
            throw new ArgumentException("Buffer is too short for the packet.", "buffer");
        Id = (buffer[offset + 0 + 4] << 24 | buffer[offset + 0 + 5] << 16 | buffer[offset + 0 + 6] << 8 | buffer[offset + 0 + 7]);
        int i = offset + 4 + 4;
        // Only whole records that fit are read. A 32-byte packet from BuildIndexPacket gives i
        // equal to 8 and (32 minus 8) divided by 24 equal to 1, so exactly one entry is parsed
        // even if EntryCount claims more.
        int count = Math.Min((int)EntryCount, (buffer.Length - i) / (6 * 4));
        Entries = new FrameIndexEntry[count];
        for (int j = 0; j < count; j++)
        {
            Entries[j] = new FrameIndexEntry(buffer, i);
            i += 6 * 4;
        }
    }

    /// <summary>
    /// Writes one header and one index record, matching what the IndexTablePacket constructor
    /// reads.
    /// </summary>
    public static byte[] BuildIndexPacket(uint id, uint timestamp, byte flags, int offset, uint index, uint position, uint duration, uint checksum)
    {
        byte version = 2;
        byte padding = 0;
        byte count = 1;
        int length = 1 + 1 + 5;
        // Seven words after the header give 7 times 4 plus 4, which is 32 bytes: header 0 to 3, id
        // 4 to 7, and the record 8 to 31.
        byte[] packet = new byte[length * 4 + 4];
        // With version 2, padding 0 and count 1, this byte is 0x81.
        packet[0] = (byte)(version << 6 | padding << 5 | count & 0x1f);
        packet[1] = IndexPayloadType;
        packet[2] = (byte)((length & 0xff00) >> 8);
        packet[3] = (byte)(length & 0x00ff);
        packet[4] = (byte)(id >> 24);
        packet[5] = (byte)((id & 0x00ff0000) >> 16);
        packet[6] = (byte)((id & 0x0000ff00) >> 8);
        packet[7] = (byte)((id & 0x000000ff));
        packet[8] = (byte)(timestamp >> 24);
        packet[9] = (byte)((timestamp & 0x00ff0000) >> 16);
        packet[10] = (byte)((timestamp & 0x0000ff00) >> 8);
        packet[11] = (byte)((timestamp & 0x000000ff));
        packet[12] = flags;
        // Only the low 24 bits of offset are written, matching the three-byte field the parser
        // reads.
        packet[13] = (byte)((offset & 0x00ff0000) >> 16);
        packet[14] = (byte)((offset & 0x0000ff00) >> 8);
        packet[15] = (byte)((offset & 0x000000ff));
        // All four bytes of index are written here, although the parser reads back only the low
        // two.
        packet[16] = (byte)(index >> 24);
        packet[17] = (byte)((index & 0x00ff0000) >> 16);
        packet[18] = (byte)((index & 0x0000ff00) >> 8);
        packet[19] = (byte)((index & 0x000000ff));
        packet[20] = (byte)(position >> 24);
        packet[21] = (byte)((position & 0x00ff0000) >> 16);
        packet[22] = (byte)((position & 0x0000ff00) >> 8);
        packet[23] = (byte)((position & 0x000000ff));
        packet[24] = (byte)(duration >> 24);
        packet[25] = (byte)((duration & 0x00ff0000) >> 16);
        packet[26] = (byte)((duration & 0x0000ff00) >> 8);
        packet[27] = (byte)((duration & 0x000000ff));
        packet[28] = (byte)(checksum >> 24);
        packet[29] = (byte)((checksum & 0x00ff0000) >> 16);
        packet[30] = (byte)((checksum & 0x0000ff00) >> 8);
        packet[31] = (byte)((checksum & 0x000000ff));
        return packet;
    }
    public static byte IndexPayloadType = 201;
}

public class DescriptorPacket : RtpFixedHeader
{
    public NamedBlock Descriptor;

    public DescriptorPacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    { PayloadType = DescriptorPayloadType; }

    /// <summary>
    /// Writes a header followed by a NamedBlock layout: id at bytes 4 to 7, kind at 8, the length
    /// byte at 9 and text from 10.
    /// </summary>
    public static byte[] BuildDescriptorPacket(uint id, byte kind, byte textLength, string text)
    {
        byte version = 2;
        byte padding = 0;
        byte count = 1;
        int length = 1 + 1 + 2;
        // Four words give a fixed 20-byte packet, which leaves 10 bytes for text. Longer text is
        // cut, while the length byte still carries the caller's textLength.
        byte[] packet = new byte[length * 4 + 4];
        packet[0] = (byte)(version << 6 | padding << 5 | count & 0x1f);
        packet[1] = DescriptorPayloadType;
        packet[2] = (byte)((length & 0xff00) >> 8);
        packet[3] = (byte)(length & 0x00ff);
        // The id is written big-endian, as NamedBlock reads it.
        packet[4] = (byte)(id >> 24);
        packet[5] = (byte)((id & 0x00ff0000) >> 16);
        packet[6] = (byte)((id & 0x0000ff00) >> 8);
        packet[7] = (byte)((id & 0x000000ff));
        packet[8] = kind;
        packet[9] = textLength;
        // The copy is bounded by textLength, the UTF-8 byte count and the space left in the packet.
        byte[] textBytes = Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
        int copyLength = Math.Min(Math.Min((int)textLength, textBytes.Length), packet.Length - 10);
        for (int i = 0, j = 10; i < copyLength; i++, j++)
        {
            packet[j] = textBytes[i];
        }
        return packet;
    }
    public static byte DescriptorPayloadType = 202;
}

/// <summary>
/// Holds one media chunk with its channel, kind, timestamp, payload and key-frame flag, along with
/// the callbacks to use for it.
/// </summary>
public class StreamChunk2
{
    /// <summary>
    /// Sequence starts at zero and is not set by the constructor; IsEnabled starts true.
    /// </summary>
    public UInt16 Sequence = new UInt16();
    public Byte Channel;
    public Byte Kind;
    public Int32 Timestamp;
    public Byte[] Payload;
    public Boolean IsKeyFrame;
    public Action<Byte[], Boolean> OnFrame;
    public Action<Byte[]> OnComplete;
    public Boolean IsEnabled = true;

    public StreamChunk2(Byte channel, Byte kind, Int32 timestamp, Byte[] payload, Boolean isKeyFrame, Action<Byte[], Boolean> onFrame, Action<Byte[]> onComplete)
    {
        Channel = channel;
        Kind = kind;
        Timestamp = timestamp;
        Payload = payload;
        IsKeyFrame = isKeyFrame;
        OnFrame = onFrame;
        OnComplete = onComplete;
    }
}
