/*
 * Turns RTP data from an RTSP session into published video and sound frames. RtpFrameProviderBase
 * clears the H.264 depacketizer, stream ids and timestamps on Connect, and sends each assembled
 * H.264 frame to PublishRawFrame and OnVideoFrameReady. The two derived providers pick a stream
 * type from the sound and motion-detection flags, call base.Connect, then create a session and
 * call StartStream. HttpFallbackFrameProvider tries RtspDualSession first and
 * RtspSessionWithSignals second, while TcpFrameProvider2 uses only RtspSessionWithSignals.
 * SubscribeFrameHandlers needs a connected RtspClient, and the received video and audio payloads
 * are then routed through the handlers below.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;

public abstract class HttpFallbackFrameProvider : RtpFrameProviderBase
{
    /// <summary>
    /// Not assigned in this class, so it stays false unless a subclass sets it before Connect; both
    /// session constructors receive it.
    /// </summary>
    protected bool IsTunnelRequested;
    /// <summary>
    /// Null until Connect runs and again after Disconnect; Connect may replace it with the fallback
    /// session.
    /// </summary>
    protected RTP_VideoAndAudioAndMetadataCamModel RtspClient;

    /// <summary>
    /// These four flags default to true and go unchanged into whichever session Connect builds, so
    /// a subclass must change them before Connect.
    /// </summary>
    protected bool IsSessionReuseEnabled = true;
    protected bool IsKeepAliveEnabled = true;
    protected bool IsRetryEnabled = true;
    protected bool IsAuthenticationEnabled = true;

    /// <summary>
    /// One decoder instance, sized by the G.711 u-law frame granularity, serves both the G711U and
    /// G711A branches of OnAudioDataReceived.
    /// </summary>
    protected G711Decoder AudioTranscoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());


    public HttpFallbackFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        // None is only an initial value and is always replaced. Sound on with MD on gives
        // VideoaAndAudioAndMetadata, sound off with MD on gives VideoAndMetadata, and sound off
        // with MD off gives VideoOnly.
        MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled)
        {
            if (streamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }
        // Resets the depacketizer, stream ids and timestamps before a new session can deliver
        // data; its return value is ignored.
        base.Connect(cancellationToken);
        bool connected = false;
        RtspClient = new RtspDualSession(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, IsAuthenticationEnabled, IsTunnelRequested, IsKeepAliveEnabled, IsSessionReuseEnabled, IsRetryEnabled, conParams.IsIpv6Enabled);

        // A false result leads to the second attempt, but an exception from StartStream is not
        // caught here and propagates to the caller.
        connected = RtspClient.StartStream();
        if (!connected)
        {
            Logger.Log("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
            // The fallback session gets the same credentials, path and flags; only the session
            // class differs, and its StartStream result becomes the result of Connect.
            RtspClient = new RtspSessionWithSignals(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, IsAuthenticationEnabled, IsTunnelRequested, IsKeepAliveEnabled, IsSessionReuseEnabled, IsRetryEnabled, conParams.IsIpv6Enabled);
            connected = RtspClient.StartStream();
        }
        return connected;
    }
    /// <summary>
    /// Stops the session and clears the field so a later Connect starts from nothing.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (RtspClient != null)
            {
                RtspClient.Stop();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared even when Stop throws, so a failed stop still leaves no session
            // behind before the exception is rethrown.
            RtspClient = null;
            throw;
        }
    }
    protected override void SubscribeFrameHandlers(CancellationToken cancellationToken)
    {
        // Registers all four callbacks at once; RtspClient must already have been created by
        // Connect, or this throws NullReferenceException.
        RtspClient.StartReceiving(OnVideoDataReceived, OnAudioDataReceived, OnMetadataReceived, OnEventDataReceived);
    }

    protected virtual void OnVideoDataReceived(byte[] data, bool isMarker)
    {
        if ((data == null) || (data.Length == 0))
        {
            return;
        }
        // The payload is cut at H.264 start codes. With three NAL units, the first two are parsed
        // with marker false and only the last one carries the RTP marker, so the depacketizer sees
        // the frame end once. FrameTimestamp is passed by ref and therefore carries over between
        // calls.
        List<byte[]> nalUnits = FrameBuffer7.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (nalUnits.Count > 0)
        {
            for (int i = 0; i < nalUnits.Count - 1; i++)
            {
                Depacketizer.ParseNalUnit(nalUnits[i], 0, nalUnits[i].Length, false, StreamId, ref FrameTimestamp);
            }
            Depacketizer.ParseNalUnit(nalUnits[nalUnits.Count - 1], 0, nalUnits[nalUnits.Count - 1].Length, isMarker, StreamId, ref FrameTimestamp);
        }
    }
    protected virtual void OnAudioDataReceived(byte[] data, bool isMarker)
    {
        if ((data == null) || (data.Length == 0))
        {
            return;
        }
        // AudioConfig holds a 4-byte length n read with BitConverter, which uses machine byte
        // order, then n bytes of format name, then a parameter string. For example, with n = 3 the
        // name is bytes 4 to 6 and the parameters start at byte 7.
        int startIndex = BitConverter.ToInt32(RtspClient.Session.AudioConfig, 0);
        string formatStr = System.Text.Encoding.UTF8.GetString(RtspClient.Session.AudioConfig, 4, startIndex).Trim();
        Gardalor.Frames.Sound.RawSoundFrame frame = null;

        if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string resultStr = System.Text.Encoding.ASCII.GetString(RtspClient.Session.AudioConfig, 4 + startIndex, RtspClient.Session.AudioConfig.Length - 4 - startIndex);
            // Parameters are key=value pairs separated by ';'. config is read as hex, and the
            // three length fields use int.Parse, so a non-numeric value throws FormatException.
            // bitrate uses TryParse and stays 0 when it is absent or invalid.
            int sampR = int.Parse(ParameterParser.GetFieldValue(resultStr, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ParameterParser.GetFieldValue(resultStr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ParameterParser.GetFieldValue(resultStr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDelta = int.Parse(ParameterParser.GetFieldValue(resultStr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int val = 0;
            int.TryParse(ParameterParser.GetFieldValue(resultStr, "bitrate", new char[] { '=' }, new char[] { ';' }), out val);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), sampR, indexDelta, indexLength,sizeLength, val);

        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder drops this payload, so nothing is published for it.
            byte[] res = AudioTranscoder.Decode(data);
            if (res == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(res));
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
        {
            byte[] res = AudioTranscoder.Decode(data);
            if (res == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(res));
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string resultStr = System.Text.Encoding.ASCII.GetString(RtspClient.Session.AudioConfig, 4 + startIndex, RtspClient.Session.AudioConfig.Length - 4 - startIndex);
            // The whole parameter remainder is read as one integer and multiplied by 1000, so "32"
            // becomes 32000.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), (int.Parse(resultStr) * 1000),Gardalor.Frames.Sound.GBitOrder.PackByLowBits);
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // The frame is first published as raw data and then handed to the base sound handler.
        FrameProviderBase3.PublishRawFrame(frame);
        base.OnSoundFrameReady(frame);
    }
    /// <summary>
    /// Empty hooks that SubscribeFrameHandlers registers; subclasses override them to consume
    /// metadata and event payloads.
    /// </summary>
    protected virtual void OnMetadataReceived(byte[] data, bool isMarker)
    {
    }

    protected virtual void OnEventDataReceived(byte[] data)
    {
    }
}

/// <summary>
/// Same data handling as HttpFallbackFrameProvider, but it connects with a single session type and
/// reports any connection exception as false.
/// </summary>
public abstract class TcpFrameProvider2 : RtpFrameProviderBase
{
    protected bool IsTunnelRequested;
    protected RTP_VideoAndAudioAndMetadataCamModel RtspClient;

    protected bool IsSessionReuseEnabled = true;
    protected bool IsKeepAliveEnabled = true;
    protected bool IsRetryEnabled = true;
    protected bool IsAuthenticationEnabled = true;

    protected G711Decoder AudioTranscoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

    public TcpFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams): 
        base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        {
            streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }
        if (conParams.IsCamMDEnabled)
        {
            if (streamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                streamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            }
        }
        // Clears depacketizer state and stream ids before the session starts delivering frames.
        base.Connect(cancellationToken);
        // Any exception from building the session or from StartStream is logged with its full text
        // and turned into a false result.
        try
        {
            RtspClient = new RtspSessionWithSignals(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, IsAuthenticationEnabled, IsTunnelRequested, IsKeepAliveEnabled, IsSessionReuseEnabled, IsRetryEnabled, conParams.IsIpv6Enabled);
            return RtspClient.StartStream();
        }
        catch(Exception ex)
        {
            Logger.Log($"Неудачное установление соединения с камерой.\n{ex.ToString()}");
            return false;
        }
    }
    /// <summary>
    /// If Stop throws, the exception is rethrown before the field is cleared, so RtspClient still
    /// holds the session object.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (RtspClient != null)
            {
                RtspClient.Stop();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
    protected override void SubscribeFrameHandlers(CancellationToken cancellationToken)
    {
        RtspClient.StartReceiving(OnVideoDataReceived, OnAudioDataReceived, OnMetadataReceived, OnEventDataReceived);
    }

    protected virtual void OnVideoDataReceived(byte[] data, bool isMarker)
    {
        if ((data == null) || (data.Length == 0))
        {
            return;
        }
        // Start-code split and per-unit parsing; only the last unit gets the marker, and
        // FrameTimestamp is kept between calls through ref.
        List<byte[]> nalUnits = FrameBuffer7.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (nalUnits.Count > 0)
        {
            for (int i = 0; i < nalUnits.Count - 1; i++)
            {
                Depacketizer.ParseNalUnit(nalUnits[i], 0, nalUnits[i].Length, false, StreamId, ref FrameTimestamp);
            }
            Depacketizer.ParseNalUnit(nalUnits[nalUnits.Count - 1], 0, nalUnits[nalUnits.Count - 1].Length, isMarker, StreamId, ref FrameTimestamp);
        }
    }
    protected virtual void OnAudioDataReceived(byte[] data, bool isMarker)
    {
        if ((data == null) || (data.Length == 0))
        {
            return;
        }
        // Reads the 4-byte length prefix, the format name and the parameter string, in the same
        // layout as the HTTP fallback provider.
        int startIndex = BitConverter.ToInt32(RtspClient.Session.AudioConfig, 0);
        string formatStr = System.Text.Encoding.UTF8.GetString(RtspClient.Session.AudioConfig, 4, startIndex).Trim();
        Gardalor.Frames.Sound.RawSoundFrame frame = null;

        if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
        {
            string resultStr = System.Text.Encoding.ASCII.GetString(RtspClient.Session.AudioConfig, 4 + startIndex, RtspClient.Session.AudioConfig.Length - 4 - startIndex);
            int sampR = int.Parse(ParameterParser.GetFieldValue(resultStr, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ParameterParser.GetFieldValue(resultStr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ParameterParser.GetFieldValue(resultStr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDelta = int.Parse(ParameterParser.GetFieldValue(resultStr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int val = 0;
            int.TryParse(ParameterParser.GetFieldValue(resultStr, "bitrate", new char[] { '=' }, new char[] { ';' }), out val);
            frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), sampR, indexDelta, indexLength, sizeLength, val);

        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
        {
            // The shared decoder handles both G.711 variants; a null result drops the payload.
            byte[] res = AudioTranscoder.Decode(data);
            if (res == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(res));
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
        {
            byte[] res = AudioTranscoder.Decode(data);
            if (res == null)
            {
                return;
            }
            frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(res));
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
        {
            string resultStr = System.Text.Encoding.ASCII.GetString(RtspClient.Session.AudioConfig, 4 + startIndex, RtspClient.Session.AudioConfig.Length - 4 - startIndex);
            // The integer parameter is scaled by 1000 before it is given to the G.726 frame.
            frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), (int.Parse(resultStr) * 1000), Gardalor.Frames.Sound.GBitOrder.PackByLowBits);
        }
        else if (string.Compare(formatStr, Basic.Deprecated.EncodingFormats.GSM_AMR.ToString(), true) == 0)
        {
            frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
        }
        // Raw publish comes first, then the base sound callback, the same order as the video path.
        FrameProviderBase3.PublishRawFrame(frame);
        base.OnSoundFrameReady(frame);
    }
    /// <summary>
    /// Empty by default; override to handle metadata or event data once the handlers are
    /// subscribed.
    /// </summary>
    protected virtual void OnMetadataReceived(byte[] data, bool isMarker)
    {
    }

    protected virtual void OnEventDataReceived(byte[] data)
    {
    }
}
/// <summary>
/// Holds the H.264 depacketizer shared by both RTP providers and resets per-connection stream
/// state.
/// </summary>
public abstract class RtpFrameProviderBase : FrameProviderBase3
{
    /// <summary>
    /// Created once per provider and reused across reconnects; Connect resets it rather than
    /// replacing it.
    /// </summary>
    protected H264FrameAssembler2 Depacketizer = new H264FrameAssembler2();

    public RtpFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Wired in the constructor, so every frame the depacketizer completes reaches
        // OnH264FrameReceived for the provider's whole lifetime.
        Depacketizer.FrameReceived = (frame) => OnH264FrameReceived(frame);
    }

    protected void OnH264FrameReceived(Gardalor.Frames.Video.RawH264Frame obj)
    {
        // Publishes the raw H.264 frame before passing it to the base video handler.
        FrameProviderBase3.PublishRawFrame(obj);
        base.OnVideoFrameReady(obj);
    }

    /// <summary>
    /// Gives each connection new video and metadata stream Guids and zero timestamps, so frames
    /// from a new session are not linked to the previous one. It always returns true.
    /// </summary>
    protected override bool Connect(CancellationToken cancellationToken)
    {
        Depacketizer.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId= Guid.NewGuid();
        MetadataTimestamp= 0;
        return true;
    }
}
