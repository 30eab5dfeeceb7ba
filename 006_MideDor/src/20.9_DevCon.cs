/*
 * Connects to a camera over RTSP, turns its video bytes into MJPEG frames and turns its audio
 * packets into sound frames. MjpegProviderBase builds one frame assembler per provider, and each
 * complete frame it returns is published and then pushed. The two subclasses differ only in how
 * OpenStream opens the connection: the HTTP variant tries an RTSP tunnel and falls back to plain
 * TCP, while TcpRtpProvider goes straight to TCP. OpenStream must succeed before PlaybackLoop
 * runs, because PlaybackLoop dereferences streamClient, and ClearSources stops that client and
 * sets it to null. Each audio packet is decoded according to a codec name stored at the start of
 * the stream's audio config bytes.
 */
using System;
using System.Threading;
using Basic.Deprecated;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
// Joined to the built bases: FrameProviderBase3 is LegacyFrameProvider (Connect/Disconnect/StartStreaming =
// OpenStream/ClearSources/PlaybackLoop); the assembler's feed/callback are ProcessData/FrameReceived; StreamInfo.Buf is
// the SDP parser's AudioConfigBytes, its codec names those GenericSdpParser writes; SDPParser is TextParser.
using SDPParser = TextParser;

/// <summary>
/// Opens the stream through the tunnel client first and uses a TCP RTSP source as the fallback;
/// after that, video and sound go through the same callbacks as in TcpRtpProvider.
/// </summary>
public abstract class RealTimeSource_DevCon_HTTP : MjpegProviderBase
{
    /// <summary>
    /// The client that is currently connected, or null after ClearSources. OnSoundData also reads
    /// its StreamInfo to pick the audio codec.
    /// </summary>
    protected RtspClientBase13 streamClient;
    /// <summary>
    /// A G.711 decoder created once for each provider, so every G.711 packet from this instance
    /// goes through the same object.
    /// </summary>
    protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

    public RealTimeSource_DevCon_HTTP(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    /// <summary>
    /// Resets the stream ids and timestamps in the same way the base OpenStream does, but without
    /// calling it. The result is true only if one of the two clients connected.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        StreamId = Guid.NewGuid(); FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid(); MetadataTimestamp = 0;

        bool res = false;
        try
        {
            // The port comes from the configured address. An address with no port part gives 80.
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            // The tunnel requests sound together with video when sound is enabled, as the TCP
            // fallback does.
            if (conParams.IsSoundOn)
                streamClient = new RtspTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                streamClient = new RtspTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            res = streamClient.Connect();
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        // This branch is taken both when the tunnel's Connect returned false and when an exception
        // left res false. Connect on the TCP fallback is outside any try block, so its exceptions
        // reach the caller.
        if (!res)
        {
            try
            {
                if (streamClient != null)
                {
                    streamClient.Stop();
                    streamClient = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            // The fallback always uses 554, whatever port the address gave. Because the next
            // OpenStream parses the port again, that call starts from the address once more.
            port = 554;

            if (conParams.IsSoundOn)
            {
                streamClient = new TcpRtspSource(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            else
            {
                streamClient = new TcpRtspSource(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
            }
            res = streamClient.Connect();
        }

        return res;
    }

    /// <summary>
    /// If Stop throws, the field is still cleared before the exception is rethrown. A later
    /// OpenStream therefore builds a new client, and no later call stops the failed client a second
    /// time.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (streamClient != null)
            {
                streamClient.Stop();
                streamClient = null;
            }
        }
        catch (Exception)
        {
            streamClient = null;
            throw;
        }
    }

    /// <summary>
    /// Hands both callbacks and the token to the client, which delivers incoming video and audio
    /// until the token cancels it.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
    {
        streamClient.StartReceiving(OnVideoData, OnSoundData, token);
    }

    /// <summary>
    /// Null or empty buffers are dropped. Any other buffer is fed whole to the assembler, which
    /// calls OnMjpegFrame once a frame is complete.
    /// </summary>
    protected virtual void OnVideoData(byte[] data, bool recvTimeout)
    {
        if (data == null || data.Length == 0)
            return;

        frameSink.ProcessData(data, 0, data.Length);
    }

    /// <summary>
    /// Builds a sound frame whose type depends on the codec name. An unknown codec drops the
    /// packet, and the frame is published before it is pushed.
    /// </summary>
    protected virtual void OnSoundData(byte[] data, bool recvTimeout)
    {
        if (data == null || data.Length == 0)
            return;

        // The audio config bytes begin with a 4-byte length in the machine's byte order, followed
        // by that many bytes of codec name. Everything after the name is parameter text.
        int headerLength = BitConverter.ToInt32(streamClient.StreamInfo.AudioConfigBytes, 0);
        
        // The name is compared without regard to case and after trimming. For example, a length of
        // 4 means the name is read from bytes 4 to 7 and the parameter text starts at byte 8.
        string prefix = System.Text.Encoding.UTF8.GetString(streamClient.StreamInfo.AudioConfigBytes, 4, headerLength).Trim();
        RawSoundFrame sndFrm = null;
        if (string.Compare(prefix, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
        {
            string sdp = System.Text.Encoding.ASCII.GetString(streamClient.StreamInfo.AudioConfigBytes, 4 + headerLength, streamClient.StreamInfo.AudioConfigBytes.Length - 4 - headerLength);
            // config is parsed as hexadecimal without a prefix, so "1408" becomes 0x1408 = 5128.
            // SizeLength, IndexLength and IndexDeltaLength go through int.Parse, which throws if a
            // field is missing or is not a number.
            int config = int.Parse(SDPParser.GetFieldValue(sdp, "config", new char[]{'='}, new char[]{';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
            int length_size = int.Parse(SDPParser.GetFieldValue(sdp, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int index_length = int.Parse(SDPParser.GetFieldValue(sdp, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDelta_length = int.Parse(SDPParser.GetFieldValue(sdp, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // Only bitrate is optional. If it is missing or cannot be parsed, it stays 0.
            int.TryParse(SDPParser.GetFieldValue(sdp, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            // The constructor takes the index-delta length, the index length and the size length,
            // in that order.
            sndFrm = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDelta_length, index_length, length_size, bitrate);
        }
        else if (string.Compare(prefix, EncodingFormats.G711.ToString(), true) == 0)
        {
            byte[] decodedData;
            // If decoding returns null, the packet is dropped before any frame is built.
            decodedData = g711Transcoder.Decode(data);
            if (decodedData == null)
                return;
            sndFrm = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedData));
        }
        else if (string.Compare(prefix, EncodingFormats.G726.ToString(), true) == 0)
        {
            string sdp = System.Text.Encoding.ASCII.GetString(streamClient.StreamInfo.AudioConfigBytes, 4 + headerLength, streamClient.StreamInfo.AudioConfigBytes.Length - 4 - headerLength);
            // For G.726 the whole parameter text must be an integer, which is scaled by 1000. For
            // example, "32" gives 32000. Any other text makes int.Parse throw.
            sndFrm = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(sdp) * 1000, default(GBitOrder));
        }
        else if (string.Compare(prefix, EncodingFormats.AMR.ToString(), true) == 0)
        {
            sndFrm = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // When the prefix matches none of the four formats, sndFrm is still null and nothing is
        // published or pushed.
        if (sndFrm == null) return;
        PublishRawFrame(sndFrm);
        base.PushSoundFrame(sndFrm);
    }
}

/// <summary>
/// Connects only through a TCP RTSP source, using the port already held in the port field.
/// </summary>
public abstract class TcpRtpProvider : MjpegProviderBase
{
    protected RtspClientBase13 streamClient;
    protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

    public TcpRtpProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override bool OpenStream(CancellationToken token)
    {
        // Resets the stream ids and timestamps. The base always returns true, so only the result
        // of Connect decides the outcome.
        base.OpenStream(token);

        if (conParams.IsSoundOn)
            streamClient = new TcpRtspSource(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
        else
            streamClient = new TcpRtspSource(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
        return streamClient.Connect();
    }

    /// <summary>
    /// As in the HTTP variant, the client reference is cleared even when Stop throws, and the
    /// exception is then passed on.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (streamClient != null)
            {
                streamClient.Stop();
                streamClient = null;
            }
        }
        catch (Exception)
        {
            streamClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        streamClient.StartReceiving(OnVideoData, OnSoundData, token);
    }

    protected virtual void OnVideoData(byte[] data, bool recvTimeout)
    {
        if (data == null || data.Length == 0)
            return;

        frameSink.ProcessData(data, 0, data.Length);
    }

    protected virtual void OnSoundData(byte[] data, bool recvTimeout)
    {
        if (data == null || data.Length == 0)
            return;

        // This uses the same audio config layout and codec dispatch as the HTTP variant. For
        // example, a packet from a G.711 stream is decoded first and then wrapped in a
        // RawG711UFrame.
        int headerLength = BitConverter.ToInt32(streamClient.StreamInfo.AudioConfigBytes, 0);

        string prefix = System.Text.Encoding.UTF8.GetString(streamClient.StreamInfo.AudioConfigBytes, 4, headerLength).Trim();
        RawSoundFrame sndFrm = null;
        if (string.Compare(prefix, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
        {
            string sdp = System.Text.Encoding.ASCII.GetString(streamClient.StreamInfo.AudioConfigBytes, 4 + headerLength, streamClient.StreamInfo.AudioConfigBytes.Length - 4 - headerLength);
            int config = int.Parse(SDPParser.GetFieldValue(sdp, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int length_size = int.Parse(SDPParser.GetFieldValue(sdp, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int index_length = int.Parse(SDPParser.GetFieldValue(sdp, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDelta_length = int.Parse(SDPParser.GetFieldValue(sdp, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(SDPParser.GetFieldValue(sdp, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            sndFrm = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDelta_length, index_length, length_size, bitrate);
        }
        else if (string.Compare(prefix, EncodingFormats.G711.ToString(), true) == 0)
        {
            byte[] decodedData;
            decodedData = g711Transcoder.Decode(data);
            if (decodedData == null)
                return;
            sndFrm = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedData));
        }
        else if (string.Compare(prefix, EncodingFormats.G726.ToString(), true) == 0)
        {
            string sdp = System.Text.Encoding.ASCII.GetString(streamClient.StreamInfo.AudioConfigBytes, 4 + headerLength, streamClient.StreamInfo.AudioConfigBytes.Length - 4 - headerLength);
            sndFrm = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(sdp) * 1000, default(GBitOrder));
        }
        else if (string.Compare(prefix, EncodingFormats.AMR.ToString(), true) == 0)
        {
            sndFrm = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        if (sndFrm == null) return;
        PublishRawFrame(sndFrm);
        base.PushSoundFrame(sndFrm);
    }
}

/// <summary>
/// Holds the MJPEG assembler and forwards each frame it assembles to the provider's publish and
/// push steps.
/// </summary>
public abstract class MjpegProviderBase : FrameProviderBase3
{
    /// <summary>
    /// Created once in the constructor and kept for the provider's lifetime, so the same instance
    /// is used across reconnections.
    /// </summary>
    protected MjpegFrameAssembler frameSink;

    public MjpegProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameSink = new MjpegFrameAssembler(ReferencedBytesFactory);
        // The callback must be wired before any data reaches ProcessData. Otherwise assembled
        // frames would have nowhere to go.
        frameSink.FrameReceived = OnMjpegFrame;
    }

    /// <summary>
    /// Each open starts new stream and metadata ids, with both timestamps reset to zero. It always
    /// returns true.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        StreamId = Guid.NewGuid(); FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid(); MetadataTimestamp = 0;
        return true;
    }

    /// <summary>
    /// Publishes the raw frame first, then pushes it through the base.
    /// </summary>
    protected void OnMjpegFrame(RawMJPEGFrame rawFrm)
    {
        PublishRawFrame(rawFrm);
        base.PushFrame(rawFrm);
    }
}
