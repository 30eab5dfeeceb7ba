/*
 * Receives a camera stream over RTSP, trying an HTTP tunnel first and then plain RTSP on port 554,
 * and turns the RTP payloads it gets into published frames. It also holds small big-endian packet
 * layouts that can be parsed and built. OpenStream chooses and starts the session client,
 * PlaybackLoop hands OnVideoData and OnAudioData to that client, and ClearSources stops it, so
 * rtspClient is shared state set by OpenStream and dropped by ClearSources. Video bytes go into
 * the MJPEG assembler owned by MjpegStreamBase5, whose frame handler publishes and pushes each
 * frame, while audio is turned into frames by format name from the session's audio config and
 * pushed as secondary frames. The packet classes share a four-byte header read by PacketHeader14,
 * and EntryListPacket and NamedPacket also build byte arrays in the layout their readers expect.
 */
using Gardalor;
using Gardalor.Collections;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Deprecated;
using MideDor.DevCon.Trendnet.Basic.RTP.Auxiliary;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using System;
using System.Text;
using System.Threading;
using Basic.Diagnostics;
using Gardalor.Frames.Archive;
using Gardalor.PowerVision.Providers;
using System.Globalization;
using RtspSessionBase = RtspSessionBase6;
using HttpTunnelRtspClient2 = RtspTunnelBufferedClient;
using RtspClient2 = RtspSingleStreamClient;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using ParameterParser = ResponseParser;

/// <summary>- Алгоритм получения видеопотока по протоколу RTSP over HTTP (RTP over HTTP).
/// </summary>
public abstract class MjpegHttpTunnelStreamBase : MjpegStreamBase5
{
    /// <summary>Внутренний объект для подключения к видеопотоку по протоколу RTP over HTTP или RTP over TCP.
    /// </summary>
    protected RtspSessionBase rtspClient;
        
    /// <summary>Буфер для добавления обработанного RTP пакета.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    /// <summary>Конструктор.
    /// </summary>
    /// <param name="conParams">- параметры подключения к провайдеру.
    /// </param>
    /// <param name="subParams">- параметры подключения к субпотоку.
    /// </param>
    public MjpegHttpTunnelStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    /// <summary>
    /// Does not call the base OpenStream, so it resets the stream ids and timestamps itself before
    /// connecting. The tunnel client is tried first on the port taken from the configured address,
    /// or "80" when the address has none. Any exception there is logged and leaves connect false.
    /// The result is what StartSession of the last client tried returns.
    /// </summary>
    protected override bool OpenStream(CancellationToken b)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        Boolean connect = false;

        try
        {
            // A port part that int.Parse rejects throws inside this try, so it also leads to the
            // fallback below.
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
            if (conParams.IsSoundOn)
            {
                rtspClient = new HttpTunnelRtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                rtspClient = new HttpTunnelRtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }

            connect = rtspClient.StartSession();
        }
        catch (Exception e)
        {
            Logger.LogError2(e, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        // On failure the tunnel client is stopped and dropped before the fallback, and an error
        // while stopping is only logged, so the fallback still runs.
        if (!connect)
        {
            try
            {
                if (rtspClient != null)
                {
                    rtspClient.StopSession();
                    rtspClient = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
            }

            // The shared port field is overwritten, so after a fallback it holds 554, the standard
            // RTSP port, and not the port from the address.
            port = 554;

            // With sound on, the plain client is asked for video and audio; otherwise it is asked
            // for video only.
            if (conParams.IsSoundOn)
            {
                rtspClient = new RtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                rtspClient = new RtspClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            // Exceptions from this second StartSession are not caught here and leave OpenStream.
            connect = rtspClient.StartSession();
        }

       return connect;
    }

    /// <summary>
    /// Stops and releases the client. If StopSession throws, the reference is still dropped before
    /// rethrowing, so a later OpenStream starts from a null client either way.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (rtspClient != null)
            {
                rtspClient.StopSession();
                rtspClient = null;
            }
        }
        catch (Exception)
        {
            rtspClient = null;

            throw;
        }
    }

    /// <summary>
    /// Hands both payload callbacks and the cancellation token to the client chosen by OpenStream;
    /// rtspClient has to be assigned by then, so this runs only after OpenStream.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken b)
    {
        rtspClient.StartReceiving(OnVideoData, OnAudioData, b);
    }

    /// <summary>
    /// Ignores the marker flag and feeds each non-empty payload whole into the MJPEG assembler.
    /// Finished frames leave it through the FrameReceived handler, which the MjpegStreamBase5
    /// constructor sets to OnFrameReceived.
    /// </summary>
    private void OnVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        mjpegReceiver.ProcessData(data, 0, data.Length);
    }

    private void OnAudioData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // AudioConfig is read as a four-byte length, then that many UTF-8 bytes of format name,
        // then format parameters as ASCII text. Without at least the length prefix, the payload is
        // dropped.
        if (rtspClient.StreamState.AudioConfig == null || rtspClient.StreamState.AudioConfig.Length < 4)
        {
            return;
        }

        // BitConverter reads in machine byte order, which is little-endian on common hardware, so
        // a name length of 4 is stored there as 04 00 00 00.
        int formatNameLength = BitConverter.ToInt32(rtspClient.StreamState.AudioConfig, 0);

        // A negative length, or one that runs past the end of the config, drops the payload before
        // GetString is reached.
        if (formatNameLength < 0 || formatNameLength > rtspClient.StreamState.AudioConfig.Length - 4)
        {
            return;
        }

        string formatName = Encoding.UTF8.GetString(rtspClient.StreamState.AudioConfig, 4, formatNameLength).Trim();

        RawSoundFrame frame = null;

        // Format names are matched case-insensitively against the enum names. A name that matches
        // none leaves frame null, and the payload is dropped.
        if (String.Compare(formatName, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string aacParameters = Encoding.ASCII.GetString(rtspClient.StreamState.AudioConfig, 4 + formatNameLength, rtspClient.StreamState.AudioConfig.Length - 4 - formatNameLength);

            // Parameters are looked up as name=value pairs separated by ';', and config is parsed
            // as hexadecimal.
            int config = Int32.Parse(ParameterParser.GetFieldValue(aacParameters, "config", new Char[] { '=' }, new Char[] { ';' }), NumberStyles.AllowHexSpecifier);

            int sizeLength = Int32.Parse(ParameterParser.GetFieldValue(aacParameters, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));

            int indexLength = Int32.Parse(ParameterParser.GetFieldValue(aacParameters, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));

            int indexdeltaLength = Int32.Parse(ParameterParser.GetFieldValue(aacParameters, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));

            int samplingFrequency = 0;

            // TryParse sets samplingFrequency to 0 when the bitrate field does not parse, and the
            // frame is still built.
            Int32.TryParse(ParameterParser.GetFieldValue(aacParameters, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out samplingFrequency);

            frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexdeltaLength, indexLength, sizeLength, samplingFrequency);
        }
        else if (String.Compare(formatName, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder means no output for this payload, so nothing is
            // published for it.
            byte[] rawG711Data = g711Decoder.Decode(data);

            if (rawG711Data == null)
            {
                return;
            }

            frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(rawG711Data));
        }
        else if (String.Compare(formatName, EncodingFormats.G726.ToString(), true) == 0)
        {
            // The text after the format name is parsed as an integer and multiplied by 1000, so
            // "32" gives 32000; the bit order passed with it is Lsb.
            string g726Kbps = Encoding.ASCII.GetString(rtspClient.StreamState.AudioConfig, 4 + formatNameLength, rtspClient.StreamState.AudioConfig.Length - 4 - formatNameLength);

            frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data),
                Int32.Parse(g726Kbps) * 1000,
                GBitOrder.Lsb);
        }
        else if (String.Compare(formatName, EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }

        // Each built frame goes both to the static PublishRawFrame and to PushSecondaryFrame,
        // while video frames go through PushFrame in OnFrameReceived.
        if (frame == null) return;
        FrameProviderBase3.PublishRawFrame(frame);

        PushSecondaryFrame(frame);
    }
}

/// <summary>
/// Owns the MJPEG assembler that derived classes feed, and routes the frames it assembles to
/// publication.
/// </summary>
public abstract class MjpegStreamBase5 : FrameProviderBase3
{
    /// <summary>
    /// Created in the constructor with the base ReferencedBytesFactory; derived classes write raw
    /// payload bytes into it.
    /// </summary>
    protected MjpegFrameAssembler mjpegReceiver;

    /// <summary>Конструктор.
    /// </summary>
    /// <param name="conParams">- параметры подключения к провайдеру.
    /// </param>
    /// <param name="subParams">- параметры подключения к субпотоку.
    /// </param>
    public MjpegStreamBase5(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        mjpegReceiver = new MjpegFrameAssembler(ReferencedBytesFactory);

        // Binds the assembler's output to OnFrameReceived, the only place in these classes that
        // publishes MJPEG frames.
        mjpegReceiver.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnFrameReceived);
    }

    /// <summary>
    /// Only starts a fresh stream id and metadata stream id with their timestamps at zero; the
    /// assembler is not reset here.
    /// </summary>
    protected override bool OpenStream(CancellationToken b)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    /// <summary>
    /// Publishes each frame through the static PublishRawFrame before pushing it into this
    /// provider's frame output.
    /// </summary>
    protected void OnFrameReceived(RawMJPEGFrame b)
    {
        FrameProviderBase3.PublishRawFrame(b);

        PushFrame(b);
    }
}

/// <summary>
/// Counterpart of MjpegStreamBase5 for MPEG-4: derived classes feed mpeg4Parser, and its
/// FrameReceived handler publishes and pushes each frame.
/// </summary>
public abstract class Mpeg4StreamBase4 : FrameProviderBase3
{
    /// <summary>Буфер для сбора кадров из RTP пакетов.
    /// </summary>
    protected Mpeg4FrameParser5 mpeg4Parser = new Mpeg4FrameParser5();

    /// <summary>Конструктор.
    /// </summary>
    /// <param name="conParams">- параметры подключения к провайдеру.
    /// </param>
    /// <param name="subParams">- параметры подключения к субпотоку.
    /// </param>
    public Mpeg4StreamBase4(ConnectionParameters conParams, SubStreamParameters subParams) :
            base(conParams, subParams)
    {
        mpeg4Parser.FrameReceived = new Mpeg4FrameParser5.FrameHandler(OnFrameReceived);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // Unlike the MJPEG base, this resets the parser at every open, before new stream ids are
        // made.
        mpeg4Parser.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    protected void OnFrameReceived(RawMPEG4Frame b)
    {
        FrameProviderBase3.PublishRawFrame(b);

        PushFrame(b);
    }
}

/// <summary>
/// Base for packets whose first four bytes hold a version, a padding bit, a five-bit count, a type
/// byte and a size; derived constructors read their own fields after this header.
/// </summary>
public abstract class PacketHeader14
{
    public Byte Version;
    public Byte Padding;
    public Byte Bits;
    public Byte PacketType;
    public Int32 Size;

    /// <summary>
    /// The top two bits of byte 0 give Version, bit 5 gives Padding, the low five bits give Bits,
    /// byte 1 gives PacketType, and bytes 2 and 3 give a big-endian Size. For example, 0x81 0xC9
    /// 0x00 0x07 gives Version 2, Padding 0, Bits 1, PacketType 0xC9 and Size 7. Parameter d is not
    /// read, and fewer than four bytes from c throws.
    /// </summary>
    public PacketHeader14(byte[] b, int c, int d)
    {
        if (b == null || c < 0 || b.Length - c < 4)
        {
            throw new ArgumentOutOfRangeException("c");
        }

        Version = (byte)(b[c] >> 6);
        Padding = (byte)((b[c] & 0x20) >> 5);
        Bits = (byte)(b[c] & 0x1f);
        PacketType = b[c + 1];
        Size = (b[c + 2] << 8) | b[c + 3];
    }
}

public class FrameIndexEntry2
{
    public Int32 Offset;
    public Byte Flags;
    public Int32 Length;
    public Int32 Sequence;
    public Int32 Timestamp;
    public Int32 Duration;
    public Int32 Extra;

    /// <summary>
    /// Reads one 24-byte big-endian entry: Offset from bytes 0 to 3, Flags from byte 4, a
    /// three-byte Length from bytes 5 to 7 and Sequence from bytes 10 and 11. Timestamp, Duration
    /// and Extra come from the last three four-byte groups, and bytes 8 and 9 are skipped.
    /// </summary>
    public FrameIndexEntry2(byte[] b, int c)
    {
        if (b == null || c < 0 || b.Length - c < 24)
        {
            throw new ArgumentOutOfRangeException("c");
        }

        // A leading byte of 0x80 or more makes the shifted Int32 negative; the same holds for the
        // other four-byte fields.
        Offset = (b[c]) << 24 | (b[c + 1]) << 16 | (b[c + 2]) << 8 | b[c + 3];

        Flags = b[c + 4];

        Length = (b[c + 5]) << 16 | (b[c + 6]) << 8 | b[c + 7];

        Sequence = (b[c + 10]) << 8 | b[c + 11];

        Timestamp = (b[c + 12]) << 24 | (b[c + 13]) << 16 | (b[c + 14]) << 8 | b[c + 15];
        Duration = (b[c + 16]) << 24 | (b[c + 17]) << 16 | (b[c + 18]) << 8 | b[c + 19];
        Extra = (b[c + 20]) << 24 | (b[c + 21]) << 16 | (b[c + 22]) << 8 | b[c + 23];
    }
}

public class ConfigHeader
{
    public Int32 SourceId;
    public Byte Kind;
    public Byte TextLength;
    public String Text;

    /// <summary>
    /// Needs at least 6 bytes: a four-byte big-endian SourceId, a Kind byte, and a one-byte
    /// TextLength followed by that many ASCII bytes. A text shorter than TextLength throws with "b"
    /// as the parameter name instead of "c".
    /// </summary>
    public ConfigHeader(byte[] b, int c)
    {
        if (b == null || c < 0 || b.Length - c < 6)
        {
            throw new ArgumentOutOfRangeException("c");
        }

        SourceId = (b[c]) << 24 | (b[c + 1]) << 16 | (b[c + 2]) << 8 | b[c + 3];

        Kind = b[c + 4];
        TextLength = b[c + 5];

        if (b.Length - c - 6 < TextLength)
        {
            throw new ArgumentOutOfRangeException("b");
        }

        Text = Encoding.ASCII.GetString(b, c + 6, TextLength);
    }
}

public class IndexPacket : PacketHeader14
{
    public Int32 SourceId;
    public Int64 Position;
    public Int32 TrackId;
    public Int32 Mode;
    public Int32 Reserved;
    public FrameIndexEntry2[] Entries;

    /// <summary>
    /// Reads SourceId from bytes 4 to 7 after the shared header and allocates Entries with one slot
    /// per header count, leaving every slot null.
    /// </summary>
    public IndexPacket(byte[] b, int c, int d) : base(b, c, d)
    {
        // PacketType is overwritten with 200 after the header has read it, so the stored value
        // does not reflect byte 1.
        PacketType = 200;

        if (b.Length - c < 8)
        {
            throw new ArgumentOutOfRangeException("c");
        }

        SourceId = (b[c + 4]) << 24 | (b[c + 5]) << 16 | (b[c + 6]) << 8 | b[c + 7];

        Entries = new FrameIndexEntry2[Bits];
    }
}

public class EntryListPacket : PacketHeader14
{
    public Int32 SourceId;
    public FrameIndexEntry2[] Entries;

    /// <summary>
    /// Needs 8 bytes plus 24 per entry, where the entry count is the five-bit Bits field from the
    /// header; with Bits 1 that is 32 bytes. Entries are read back to back from offset 8, right
    /// after SourceId.
    /// </summary>
    public EntryListPacket(byte[] b, int c, int d) : base(b, c, d)
    {
        // As in IndexPacket, the type read from byte 1 is replaced, here by EntryListType.
        PacketType = EntryListType;

        if (b.Length - c < 8 + Bits * 24)
        {
            throw new ArgumentOutOfRangeException("c");
        }

        SourceId = (b[c + 4]) << 24 | (b[c + 5]) << 16 | (b[c + 6]) << 8 | b[c + 7];

        Entries = new FrameIndexEntry2[Bits];

        int entryOffset = c + 8;

        for (int i = 0; i < Bits; i++)
        {
            Entries[i] = new FrameIndexEntry2(b, entryOffset);

            entryOffset += 24;
        }
    }

    /// <summary>
    /// Writes a one-entry, 32-byte packet, since Size 7 gives 7 * 4 + 4. SourceId b goes in bytes 4
    /// to 7, then from offset 8 an entry in FrameIndexEntry2 order: c as Offset, d as Flags, the
    /// low three bytes of e as Length, f over the four bytes whose last two are read as Sequence,
    /// then g, h and i as Timestamp, Duration and Extra. The EntryListPacket constructor therefore
    /// reads these fields back, recovering only the low 16 bits of f.
    /// </summary>
    public static byte[] Build(UInt32 b, UInt32 c, Byte d, Int32 e, UInt32 f, UInt32 g, UInt32 h, UInt32 i)
    {
        byte version = 2;
        byte padding = 0;
        byte bits = 1;
        int size = 7;

        byte[] packet = new byte[size * 4 + 4];
        // Version 2, no padding and Bits 1 pack into 0x81, which the PacketHeader14 constructor
        // reads back as a one-entry packet.
        packet[0] = (byte)((version << 6) | (padding << 5) | (bits & 0x1f));
        packet[1] = EntryListType;
        packet[2] = (byte)((size & 0xff00) >> 8);
        packet[3] = (byte)((size & 0xff));

        packet[4] = (byte)((b >> 24));
        packet[5] = (byte)((b & 0x00ff0000) >> 16);
        packet[6] = (byte)((b & 0x0000ff00) >> 8);
        packet[7] = (byte)((b & 0x000000ff));

        packet[8] = (byte)((c >> 24));
        packet[9] = (byte)((c & 0x00ff0000) >> 16);
        packet[10] = (byte)((c & 0x0000ff00) >> 8);
        packet[11] = (byte)((c & 0x000000ff));

        packet[12] = d;

        // Only the low 24 bits of e are kept, to match the three-byte Length field.
        packet[13] = (byte)((e & 0x00ff0000) >> 16);
        packet[14] = (byte)((e & 0x0000ff00) >> 8);
        packet[15] = (byte)((e & 0x000000ff));

        packet[16] = (byte)((f >> 24));
        packet[17] = (byte)((f & 0x00ff0000) >> 16);
        packet[18] = (byte)((f & 0x0000ff00) >> 8);
        packet[19] = (byte)((f & 0x000000ff));

        packet[20] = (byte)((g >> 24));
        packet[21] = (byte)((g & 0x00ff0000) >> 16);
        packet[22] = (byte)((g & 0x0000ff00) >> 8);
        packet[23] = (byte)((g & 0x000000ff));

        packet[24] = (byte)((h >> 24));
        packet[25] = (byte)((h & 0x00ff0000) >> 16);
        packet[26] = (byte)((h & 0x0000ff00) >> 8);
        packet[27] = (byte)((h & 0x000000ff));

        packet[28] = (byte)((i >> 24));
        packet[29] = (byte)((i & 0x00ff0000) >> 16);
        packet[30] = (byte)((i & 0x0000ff00) >> 8);
        packet[31] = (byte)((i & 0x000000ff));

        return packet;
    }

    /// <summary>
    /// Written into byte 1 by Build and assigned as PacketType by the constructor.
    /// </summary>
    public static byte EntryListType = 0xC9;
}

public class NamedPacket : PacketHeader14
{
    public ConfigHeader ConfigHeader;

    public NamedPacket(byte[] b, int c, int d) : base(b, c, d)
    {
        PacketType = NamedType;
    }

    /// <summary>
    /// Builds a 20-byte packet, since Size 4 gives 4 * 4 + 4, whose bytes from offset 4 follow the
    /// ConfigHeader layout: SourceId b, Kind c, TextLength d, then the name bytes. The copy stops
    /// at the shortest of d, the name length and the 10 bytes left after offset 10; for example, d
    /// = 20 with a 15-character name copies 10 bytes. Bytes that are not written stay zero.
    /// </summary>
    public static byte[] Build(UInt32 b, Byte c, Byte d, String e)
    {
        byte version = 2;
        byte padding = 0;
        byte bits = 1;
        int size = 4;

        byte[] packet = new byte[size * 4 + 4];
        packet[0] = (byte)((version << 6) | (padding << 5) | (bits & 0x1f));
        packet[1] = NamedType;
        packet[2] = (byte)((size & 0xff00) >> 8);
        packet[3] = (byte)((size & 0xff));

        packet[4] = (byte)((b >> 24));
        packet[5] = (byte)((b & 0x00ff0000) >> 16);
        packet[6] = (byte)((b & 0x0000ff00) >> 8);
        packet[7] = (byte)((b & 0x000000ff));

        packet[8] = c;

        packet[9] = d;

        // ASCII encoding turns characters outside the ASCII range into '?' bytes.
        byte[] nameBytes = Encoding.ASCII.GetBytes(e.ToCharArray(), 0, e.Length);

        int copyLength = Math.Min(d, e.Length);

        int offset = 10;

        copyLength = Math.Min(copyLength, packet.Length - offset);

        for (int l = 0; l < copyLength; l++)
        {
            packet[offset] = nameBytes[l];

            offset++;
        }

        return packet;
    }

    public static byte NamedType = 0xCA;
}

/// <summary>
/// Holds one payload together with its flags, type, length, key-frame flag and callback. The
/// constructor assigns parameters a to f to those fields in order, leaves Channel at 0, and
/// IsEnabled starts out true.
/// </summary>
public class PendingFrame2
{
    public UInt16 Channel;
    public Byte Flags;
    public Byte Type;
    public Int32 PayloadLength;
    public Byte[] Payload;
    public Boolean IsKeyFrame;
    public Action<byte[], Boolean> Callback;
    public Boolean IsEnabled = true;

    public PendingFrame2(Byte a, Byte b, Int32 c, Byte[] d, Boolean e, Action<byte[], Boolean> f)
    {
        Flags = a;
        Type = b;
        PayloadLength = c;
        Payload = d;
        IsKeyFrame = e;
        Callback = f;
    }
}
