/*
 * Splits a TCP byte stream into packets framed as a 0x24 byte, a channel id and a 16-bit
 * big-endian length, and hands RTP payloads to per-channel callbacks after checking sequence
 * continuity. Abstract frame providers build on FrameProviderBase3: the RTSP one opens an RTSP
 * client, cuts video payloads into H264 NAL units for an assembler, and builds sound frames from
 * the encoding named in the client context. The other providers reset an assembler and fresh
 * stream ids when a session starts, then publish each assembled frame and report it. The remaining
 * classes read fixed big-endian header fields out of byte arrays. StartStream must run before
 * ReadFrames, since it creates the client that reading uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.Config;
using Basic.Utils.Network;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

using Basic.Deprecated;

using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

using MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.RTP.Core;

/// <summary>
/// The caller's controller list holds the per-channel state: the reader writes SequenceNumber and
/// IsActive back into matching entries, so that state carries from packet to packet.
/// </summary>
public class InterleavedPacketReader5
{
    /// <summary>
    /// Each read asks for at most this many bytes, and the buffer is twice this size. Since a body
    /// is at most 65535 bytes, a whole packet always fits after compaction.
    /// </summary>
    private const int _MAX_BUFF_SIZE = 102400;
    private Stream _tcpStream;
    /// <summary>
    /// A controller matches a packet by Channel, and by Timestamp compared against the RTP payload
    /// type. It supplies an optional Payload prefix, a Marker mode and SendCallback.
    /// </summary>
    private List<OutgoingRtpPacket2> _controllers;

    public InterleavedPacketReader5(Stream tcpStream, List<OutgoingRtpPacket2> controllers)
    {
        _tcpStream = tcpStream;
        _controllers = controllers;
    }

    /// <summary>
    /// Blocks until the stream returns no data or cancellation is seen. Cancellation is checked
    /// only after a Read returns. Example: header bytes 24 01 05 DC give channel 1 and a body of
    /// 0x05DC = 1500 bytes.
    /// </summary>
    public void ReadPackets(CancellationToken ct)
    {
        // l is the current body length and i is the read cursor into data.
        int l = 0;
        int i = 0;
        bool interestChannel = false;
        ushort currentSeq = 0;
        byte[] data = new byte[2 * _MAX_BUFF_SIZE];
        ushort prevSeq = 0;
        bool isInit = true;
        int read;
        // Every outer read refills from offset 0, so a packet is never left half-parsed across
        // this boundary; the inner loop pulls in any missing bytes first.
        while ((read = _tcpStream.Read(data, 0, _MAX_BUFF_SIZE)) > 0 && !ct.IsCancellationRequested)
        {
            i = 0;

            while (i < read)
            {
                // Fewer than 4 bytes cannot hold a header. The leftover is moved to the front and
                // more data is appended. Example: read=1000, i=998 moves 2 bytes to offset 0, then
                // reads up to MAX-2 more.
                if (read - i < 4)
                {
                    int rest = read - i;
                    Buffer.BlockCopy(data, i, data, 0, rest);
                    i = 0;
                    read = rest;

                    int received = _tcpStream.Read(data, read, _MAX_BUFF_SIZE - read);
                    if (received <= 0)
                    {
                        throw (new Exception("Ошибка чтения из сокета 1"));
                    }
                    read += received;
                    continue;
                }

                // Every packet must start with the '$' byte. There is no resynchronisation; any
                // other byte ends reading.
                if (data[i] == 0x24) //$
                {
                    i++;

                    byte channelId = data[i];

                    interestChannel = false;

                    // This first pass only decides whether to parse the body at all. Bodies on
                    // unmatched channels are still skipped by i += l.
                    foreach (var c in _controllers)
                    {
                        if (c.Channel == channelId)
                        {
                            interestChannel = true;
                            break;
                        }
                    }

                    l = (((int)data[i + 1]) << 8) | (int)data[i + 2];

                    i += 3;

                    // Loops because one Read may deliver fewer bytes than the body needs. Each
                    // pass compacts the unread bytes to offset 0, so i becomes 0.
                    while (read - i < l)
                    {
                        int rest = read - i;
                        Buffer.BlockCopy(data, i, data, 0, rest);
                        i = 0;
                        read = rest;

                        int received = _tcpStream.Read(data, read, _MAX_BUFF_SIZE - read);
                        if (received <= 0)
                        {
                            throw (new Exception("Ошибка чтения из сокета 2"));
                        }
                        read += received;
                    }

                    if (interestChannel)
                    {
                        RtpPacket rtp = new RtpPacket(data, i, l);

                        // A packet on a known channel whose payload type matches no controller's
                        // Timestamp is parsed but dropped.
                        bool isAdvancedController = false;
                        foreach (var c in _controllers)
                        {
                            if ((c.Channel == channelId) && (c.Timestamp == rtp.PayloadType))
                            {
                                isAdvancedController = true;
                                break;
                            }
                        }

                        if (isAdvancedController)
                        {
                            // The earlier match guarantees that the loop below finds a controller,
                            // so prevSeq and isInit always come from it.
                            currentSeq = rtp.SequenceNumber;

                            foreach (var c in _controllers)
                            {
                                if (c.Channel == channelId && c.Timestamp == rtp.PayloadType)
                                {
                                    prevSeq = c.SequenceNumber;
                                    isInit = c.IsActive;

                                    break;
                                }
                            }

                            // The ushort cast makes wraparound count as consecutive: prev 65535
                            // and current 0 give (ushort)(0-65535) = 1. isInit accepts any
                            // sequence after a packet that carried the marker.
                            if ((ushort)(currentSeq - prevSeq) == 1 || isInit)
                            {
                                foreach (var c in _controllers)
                                {
                                    if (c.Channel == channelId && c.Timestamp == rtp.PayloadType)
                                    {
                                        byte[] prefix = null;
                                        // The prefix is prepended on every packet when Marker is
                                        // false, and only on the first packet after a marker
                                        // packet when Marker is true. Example: a 4-byte prefix
                                        // plus a 100-byte payload gives 104 bytes.
                                        if (c.Payload != null && ((c.Marker && isInit) || !c.Marker))
                                        {
                                            prefix = new byte[rtp.PayloadLength + c.Payload.Length];
                                            Buffer.BlockCopy(c.Payload, 0, prefix, 0, c.Payload.Length);
                                            Buffer.BlockCopy(rtp.Buffer, rtp.PayloadOffset, prefix, c.Payload.Length, rtp.PayloadLength);
                                        }
                                        else
                                        {
                                            prefix = new byte[rtp.PayloadLength];
                                            Buffer.BlockCopy(rtp.Buffer, rtp.PayloadOffset, prefix, 0, rtp.PayloadLength);
                                        }

                                        // A zero-length RTP payload with no prefix yields an empty
                                        // array, and no callback is made.
                                        if (
                                            (prefix == null) ||
                                            (prefix.Length == 0) ||
                                            (c.SendCallback == null)
                                        )
                                        {
                                            break;
                                        }

                                        c.SendCallback(prefix, rtp.Marker);

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // On a sequence gap the callback receives null data with the
                                // marker. The provider handlers below return early on null.
                                foreach (var c in _controllers)
                                {
                                    if (c.Channel == channelId && c.Timestamp == rtp.PayloadType)
                                    {
                                        if (c.SendCallback != null) c.SendCallback(null, rtp.Marker);
                                        break;
                                    }
                                }
                            }

                            // Stores this sequence for the next continuity check. IsActive is set
                            // only by a marker packet, so the packet that follows one is accepted
                            // whatever its sequence.
                            foreach (var c in _controllers)
                            {
                                if (c.Channel == channelId && c.Timestamp == rtp.PayloadType)
                                {
                                    c.SequenceNumber = currentSeq;
                                    c.IsActive = false;
                                    if (rtp.Marker)
                                    {
                                        c.IsActive = true;

                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // Moves past the body whether or not it was delivered.
                    i += (l);
                }
                else
                {
                    throw (new Exception("Неверный заголовок TCP-Interleaved пакета."));
                }
            }
        }

        // Reached after the stream returned no data. Exiting on cancellation leaves read positive,
        // so the method returns normally.
        if (read <= 0)
        {
            throw (new Exception("Ошибка чтения из сокета 3"));
        }
    }
}

public abstract class RtspAudioStreamBase : VideoStreamBase2
{
    public RtspAudioStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }
    /// <summary>
    /// Created in StartStream. ReadFrames and OnAudioData dereference it, so both depend on
    /// StartStream having run.
    /// </summary>
    private RtspClientBase7 _rtspClient;

    /// <summary>
    /// Keeps state between packets. AddRTPData may return null, and then no G711 frame is produced
    /// for that packet.
    /// </summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    /// <summary>
    /// Calls the base first to reset the assembler, stream ids and timestamps. The base's return
    /// value is ignored; StartSession's result decides success.
    /// </summary>
    protected override bool StartStream(CancellationToken ct)
    {
        base.StartStream(ct);

        if (conParams.IsSoundOn)
        {
            _rtspClient = new RtspClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, imagePath, conParams.IsNarrow, conParams.IsIpv6Enabled);
        }
        else
        {
            _rtspClient = new RtspClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, imagePath, conParams.IsNarrow, conParams.IsIpv6Enabled);
        }

        return (_rtspClient.StartSession());
    }

    /// <summary>
    /// Nulling the client after StopSession makes a second stop do nothing.
    /// </summary>
    protected override void StopStream()
    {
        try
        {
            if (_rtspClient != null)
            {
                _rtspClient.StopSession();
                _rtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Blocks inside StartStreaming, which drives OnVideoData and OnAudioData until the token is
    /// cancelled.
    /// </summary>
    protected override void ReadFrames(CancellationToken ct)
    {
        _rtspClient.StartStreaming(OnVideoData, OnAudioData, ct);
    }

    /// <summary>
    /// Null data from a sequence gap is ignored here.
    /// </summary>
    protected virtual void OnVideoData(byte[] data, bool isMarker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Only the last NAL unit gets the RTP marker; earlier ones get false, so the assembler
        // sees a frame end only after the final unit. FrameTimestamp is passed by ref for the
        // assembler to update.
        List<byte[]> splittedNALs = StartCodeSplitter.SplitByStartCode(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

        if (splittedNALs.Count > 0)
        {
            for (int i = 0; i < splittedNALs.Count - 1; i++)
            {
                interleavedReader.ProcessNalUnit(splittedNALs[i], 0, splittedNALs[i].Length, false, StreamId, ref FrameTimestamp);
            }

            interleavedReader.ProcessNalUnit(splittedNALs[splittedNALs.Count - 1], 0, splittedNALs[splittedNALs.Count - 1].Length, isMarker, StreamId, ref FrameTimestamp);
        }
    }

    protected virtual void OnAudioData(byte[] data, bool isMarker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // Context.RtpPayload holds a 4-byte count in machine byte order, then that many UTF-8
        // bytes naming the encoding, then settings text up to the end. Example: a count of 3 puts
        // the name at bytes 4-6 and the settings from byte 7.
        var ct = BitConverter.ToInt32(_rtspClient.Context.RtpPayload, 0);

        string encoding = Encoding.UTF8.GetString(_rtspClient.Context.RtpPayload, 4, ct).Trim();

        RawSoundFrame rsf = null;

        // Encoding names are compared case-insensitively with the EncodingFormats enum names.
        if (string.Compare(encoding, EncodingFormats.Mpeg4Aac.ToString(), true) == 0)
        {
            string sdpSettings = Encoding.ASCII.GetString(_rtspClient.Context.RtpPayload, 4 + ct, _rtspClient.Context.RtpPayload.Length - 4 - ct);

            // Settings are key=value pairs separated by ';'. The config field is parsed as hex and
            // the length fields as decimal; int.Parse throws on non-numeric text.
            int SamplingFrequency = int.Parse(MiscUtils.GetFieldValue(sdpSettings, "config", new[]{'='}, new[]{';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = int.Parse(MiscUtils.GetFieldValue(sdpSettings, "SizeLength", new[] { '=' }, new[] { ';' }));
            int IndexLength = int.Parse(MiscUtils.GetFieldValue(sdpSettings, "IndexLength", new[]{'='}, new[]{';'}));
            int IndexDeltaLength = int.Parse(MiscUtils.GetFieldValue(sdpSettings, "IndexDeltaLength", new[]{'='}, new[]{';'}));
            int bitrate = 0;
            // TryParse leaves bitrate at 0 when the field does not parse.
            int.TryParse(MiscUtils.GetFieldValue(sdpSettings, "bitrate", new[]{'='}, new[]{';'}), out bitrate);

            rsf = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), SamplingFrequency, IndexDeltaLength, IndexLength, SizeLength, bitrate);
        }
        else if (string.Compare(encoding, EncodingFormats.G711ULaw.ToString(), true) == 0)
        {
            byte[] g711Data = g711Decoder.AddRTPData(data);
            if (g711Data == null)
            {
                return;
            }
            rsf = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(g711Data));
        }
        else if (string.Compare(encoding, EncodingFormats.G726.ToString(), true) == 0)
        {
            string sdpSettings = Encoding.ASCII.GetString(_rtspClient.Context.RtpPayload, 4 + ct, _rtspClient.Context.RtpPayload.Length - 4 - ct);

            // For G726 the whole settings text is one number, scaled by 1000: "32" gives 32000.
            rsf = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(sdpSettings) * 1000, GBitOrder.BigEdian);
        }
        else if (string.Compare(encoding, EncodingFormats.GsmAmr.ToString(), true) == 0)
        {
            rsf = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }

        // An unrecognised encoding leaves rsf null, and it is passed on unchanged.
        FrameProviderBase3.PublishRawFrame(rsf);
        OnSoundFrameRecv(rsf);
    }

}

/// <summary>
/// The constructor wires the H264 assembler's FrameReady to OnH264Frame, so each assembled frame is
/// published and reported.
/// </summary>
public abstract class VideoStreamBase2 : FrameProviderBase3
{
    protected H264FrameAssembler14 interleavedReader = new H264FrameAssembler14();

    public VideoStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        interleavedReader.FrameReady = OnH264Frame;
    }

    protected void OnH264Frame(RawH264Frame h264Frame)
    {
        FrameProviderBase3.PublishRawFrame(h264Frame);
        OnVideoFrameRecv(h264Frame);
    }

    /// <summary>
    /// Each session resets the assembler and gets new stream and metadata ids with zeroed
    /// timestamps, so frames from different sessions carry different ids.
    /// </summary>
    protected override bool StartStream(CancellationToken ct)
    {
        interleavedReader.Reset();
        StreamId = System.Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = System.Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }
}

/// <summary>
/// The assembler is built with the provider's ReferencedBytesFactory. Unlike the H264 and MPEG-4
/// providers, StartStream does not reset it.
/// </summary>
public abstract class MjpegSource : FrameProviderBase3
{
    protected MjpegFrameAssembler frameReader;

    public MjpegSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameReader = new MjpegFrameAssembler(ReferencedBytesFactory);
        frameReader.FrameReady = OnMjpegFrame;
    }

    protected override bool StartStream(CancellationToken ct)
    {
        StreamId = System.Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = System.Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    /// <summary>
    /// Publishes through the static FrameProviderBase3 method first, then raises the instance
    /// notification.
    /// </summary>
    protected void OnMjpegFrame(RawMJPEGFrame h264Frame)
    {
        FrameProviderBase3.PublishRawFrame(h264Frame);
        OnVideoFrameRecv(h264Frame);
    }

}

/// <summary>
/// Same session handling as VideoStreamBase2, but with an MPEG-4 assembler that reports through
/// FrameReceived.
/// </summary>
public abstract class Mpeg4Stream2 : FrameProviderBase3
{
    protected Mpeg4FrameAssembler _mpeg4StreamAggregator = new Mpeg4FrameAssembler();

    public Mpeg4Stream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _mpeg4StreamAggregator.FrameReceived = OnMpeg4Frame;
    }

    protected override bool StartStream(CancellationToken ct)
    {
        _mpeg4StreamAggregator.Reset();
        StreamId = System.Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = System.Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void OnMpeg4Frame(RawMPEG4Frame h264Frame)
    {
        FrameProviderBase3.PublishRawFrame(h264Frame);
        OnVideoFrameRecv(h264Frame);
    }
}

#region PRivates

#region RtpTCPIVs

/// <summary>
/// Reads the first four bytes of an RTP header. Version is the top two bits (0x80 gives 2), Padding
/// is bit 5 and PayloadType is the whole second byte. Flags is byte 0 shifted left 3 and cut to a
/// byte, which keeps its low five bits.
/// </summary>
public abstract class RtpPacketHeader7
{
    public byte Version;
    public byte Padding;
    public byte Flags;
    public byte PayloadType;
    public int SequenceNumber;
    public RtpPacketHeader7(byte[] packet, int offset, int l)
    {
        Version = (byte)((packet[offset]) >> 6);
        Padding = (byte)((packet[offset] & 0x20) >> 5);
        Flags = (byte)((packet[offset]) << 3);
        PayloadType = (byte)((packet[offset + 1]));
        // The sequence is big-endian bytes 2-3, stored in an int, so it ranges from 0 to 65535.
        SequenceNumber = (((int)packet[offset + 2]) << 8) | ((int)packet[offset + 3]);
    }
}

/// <summary>
/// Parses a 24-byte big-endian header at offset; bytes 8-9 are not read. Size is 24 bits, at most
/// 16,777,215. The array must hold offset+24 bytes, or indexing throws.
/// </summary>
public class FrameHeader11
{
    public int Id;
    public byte Channel;
    public int Size;
    public int Checksum;
    public int Timestamp;
    public int Ssrc;
    public int Offset;
    public FrameHeader11(byte[] packet, int offset)
    {
        Id = ((int)packet[offset] << 24) |
             ((int)packet[offset + 1] << 16) |
             ((int)packet[offset + 2] << 8) |
             ((int)packet[offset + 3]);

        Channel = packet[offset + 4];

        Size = ((int)packet[offset + 5] << 16) |
               ((int)packet[offset + 6] << 8) |
               ((int)packet[offset + 7]);

        Checksum = ((int)packet[offset + 10] << 8) |
                   ((int)packet[offset + 11]);

        Timestamp = ((int)packet[offset + 12] << 24) |
                    ((int)packet[offset + 13] << 16) |
                    ((int)packet[offset + 14] << 8) |
                    ((int)packet[offset + 15]);

        Ssrc = ((int)packet[offset + 16] << 24) |
               ((int)packet[offset + 17] << 16) |
               ((int)packet[offset + 18] << 8) |
               ((int)packet[offset + 19]);

        Offset = ((int)packet[offset + 20] << 24) |
                 ((int)packet[offset + 21] << 16) |
                 ((int)packet[offset + 22] << 8) |
                 ((int)packet[offset + 23]);
    }
}

/// <summary>
/// Layout: a 4-byte big-endian Count, a Kind byte, a name length byte, then that many ASCII bytes
/// of name (at most 255). The array must hold offset+6+NameLength bytes.
/// </summary>
public class NamedRecordHeader
{
    public int Count;
    public byte Kind;
    public byte NameLength;
    public string Name;
    public NamedRecordHeader(byte[] packet, int offset)
    {
        Count = ((int)packet[offset] << 24) |
                ((int)packet[offset + 1] << 16) |
                ((int)packet[offset + 2] << 8) |
                ((int)packet[offset + 3]);

        Kind = packet[offset + 4];

        NameLength = packet[offset + 5];

        Name = System.Text.Encoding.ASCII.GetString(packet, offset + 6, (int)NameLength);
    }
}

#endregion
#endregion
