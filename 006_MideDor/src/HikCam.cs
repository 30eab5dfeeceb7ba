/*
 * Opens live video from a camera reached over HTTP CGI requests and pushes decoded frames to
 * RealTimeFrameReceived. The H264 and MJPEG providers first ask GetMultimedia.cgi which codec the
 * channel uses and only build a GetStream.cgi path when it matches; the MPEG4 provider builds the
 * path without asking. Each subclass OpenStream must fill host, cam_port, Path2 and ContentBase
 * before calling base.OpenStream, whose receiver and motion poller read them. PlaybackLoop then
 * wires a fresh decoder and starts the receiver. The static SetCameraSettings methods push
 * resolution, compression or frame rate to the camera through SetMultimedia.cgi, but only for
 * settings the caller does not leave to the camera.
 */
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;
using MideDor.DevCon.Vidigi.Basic.Video;
using System;
using System.Net;
using System.Threading;
using System.Windows;

/// <summary>
/// Камера с кодеком H264.
/// </summary>
public class H264FrameProvider4 : CameraStreamBase8
{
    public H264FrameProvider4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken cToken)
    {
        // The third argument is the fallback when the part is absent, so the port becomes 80 when
        // none is given; int.Parse throws if the port text is not numeric.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        cam_port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.Main)
        {
            Path2 = BuildMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            Path2 = BuildSubStreamPath();
        }
        // A stream type other than Main or Sub leaves Path2 as it was; a null from the codec check
        // lands here and makes OpenStream return false.
        if (string.IsNullOrEmpty(Path2)) { return false; }

        ContentBase = string.Format("http://{0}:{1}{2}", host, cam_port, Path2);

        return base.OpenStream(cToken);
    }

    /// <summary>
    /// получить url основного потока H264
    /// </summary>
    protected override string BuildMainStreamPath()
    {
        return get_mjpeg_url("0");
    }
    /// <summary>
    /// получить url второго потока H264
    /// </summary>
    protected override string BuildSubStreamPath()
    {
        return get_mjpeg_url("1");
    }

    /// <summary>
    /// Asks the camera for channel streamNumber's multimedia settings, takes the Mode value between
    /// '=' and the next '&lt;', and lower-cases it. A reply containing Mode=H264&lt; gives "h264",
    /// so the channel path is returned; any other codec gives null.
    /// </summary>
    string get_mjpeg_url(string streamNumber)
    {
        // This query uses the whole configured address, port included, whereas ContentBase is
        // rebuilt from the parsed host and port.
        string res = HttpDeviceHelper.GetTextWithOptions(Credentials2,
            string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, streamNumber));
        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " +
                    string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, streamNumber) + Environment.NewLine + "Ответ:" + Environment.NewLine + res);

        res = StringHelper.GetFieldValue(res, "Mode", new[] { '=' }, new[] { '<' });

        if (res.ToLower() != "h264") return null;

        return @"/GetStream.cgi?Video=" + streamNumber;
    }

    /// <summary>
    /// Сменить параметры потока.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Sends one SetMultimedia.cgi request per setting that is not left to the camera; each
        // response is only written to the log, never parsed.
        var netCredential = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // If the stream type is neither Main nor Sub, chParam stays null and string.Format inserts
        // an empty string, so the request carries no channel.
        string chParam = null;
        if (subParams.StreamType == StreamTypes.Main)
        {
            chParam = "CH=0";
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            chParam = "CH=1";
        }

        // The resolution value is whatever code ResolutionFormatter produces for the chosen
        // resolution.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //разрешение
            string res_str = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            var resp = HttpDeviceHelper.GetTextWithOptions(netCredential,
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, chParam, res_str));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " +
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, chParam, res_str) + Environment.NewLine + "Ответ:" + Environment.NewLine + resp);
        }
        // This provider sends no compression request; only resolution and frame rate are pushed,
        // with LiveFrameRate written as-is.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            //фпс
            var resp = HttpDeviceHelper.GetTextWithOptions(netCredential,
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, chParam, subParams.LiveFrameRate));
            Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " +
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, chParam, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + resp);
        }
    }
}

/// <summary>
/// Базовый приём потока MJPEG.
/// </summary>
public abstract class MjpegFrameProviderBase4 : CameraStreamBase
{
    /// <summary>
    /// Created anew in each PlaybackLoop, before StartReceiving, so VideoFrameReceived always sees
    /// the decoder for the current session.
    /// </summary>
    VideoStreamDecoder _frExtr;
    protected VdgStreamReceiver Receiver;
    protected MotionDetectPoller Motion;
    /// <summary>
    /// Holds the result of Motion.Init from OpenStream and gates motion-flag handling.
    /// </summary>
    bool isMdOn;
    /// <summary>
    /// The same instance is passed to every ExtractAllFrames call for this provider's lifetime.
    /// </summary>
    readonly VideoCodec2 _frResExtractor = new ChunkBuffer();

    public MjpegFrameProviderBase4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Chooses VideoAndAudio when sound is on, otherwise VideoOnly. The receiver is built from
    /// credentials, ipAddress, cam_port and ContentBase, so the subclass must set these first. The
    /// motion poller is created and initialised before Connect, and the method returns only
    /// Connect's result.
    /// </summary>
    protected override bool OpenStream(CancellationToken cToken)
    {
        if (conParams.IsSoundOn)
        {
            Receiver = new VdgStreamReceiver(credentials, ipAddress, cam_port, ContentBase,
                conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 4 });
        }
        else
        {
            Receiver = new VdgStreamReceiver(credentials, ipAddress, cam_port, ContentBase,
                conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 4 });
        }

        Motion = new MotionDetectPoller(credentials, ipAddress, cam_port,
            ShowMotionRects, LogSession);

        // A failed Init does not stop the stream from opening; it only turns off motion handling.
        isMdOn = Motion.Init();

        return Receiver.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            // This block lets ClearSources run when no receiver was created or when the stream is
            // already closed.
            if (Receiver != null)
            {
                Receiver.Disconnect();
                Receiver = null;
            }
        }
        catch (Exception)
        {
            // Dropping the receiver before rethrowing keeps a later ClearSources from calling
            // Disconnect again on the receiver that just failed.
            Receiver = null;
            throw;
        }
    }

    /// <summary>
    /// Needs Receiver from OpenStream. It builds a decoder on memoryManager, routes its frames to
    /// RealTimeFrameReceived, then gives the receiver four callbacks and the cancellation token.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cToken)
    {
        _frExtr = new VideoStreamDecoder(memoryManager);
        // Plain assignment sets the delegate on the fresh decoder rather than adding to an
        // existing one.
        _frExtr.FrameReceived = new Action<RawVideoFrame>(RealTimeFrameReceived);

        Receiver.StartReceiving(VideoFrameReceived, AudioFrameReceived,
            RecvdRtp_DepayH264_VideoFrame, RecvdRtp_DepayH264_AudioFrame, cToken);
    }

    /// <summary>
    /// Each received video chunk goes whole to the decoder, and the frames it yields reach
    /// RealTimeFrameReceived through the delegate set in PlaybackLoop.
    /// </summary>
    void VideoFrameReceived(ByteDataChunk v_fr)
    {
        _frExtr.ExtractAllFrames(v_fr, true, _frResExtractor);
    }

    /// <summary>
    /// Empty handlers fill the callback slots StartReceiving expects, so decoded audio and raw
    /// video RTP chunks are discarded here.
    /// </summary>
    void AudioFrameReceived(ByteDataChunk v_au)
    { }

    void RecvdRtp_DepayH264_VideoFrame(ByteDataChunk v_rtp)
    { }

    void RecvdRtp_DepayH264_AudioFrame(ByteDataChunk v_rtp)
    {
        // isMdOn is set in OpenStream, so this callback assumes OpenStream ran before
        // PlaybackLoop.
        if (conParams.IsCamMDEnabled && isMdOn)
        {
            // The chunk's buffer, offset and length are wrapped in a ShortHeader and handed to the
            // poller.
            Motion.HandleMotionFlags(new ShortHeader(v_rtp.Buffer, v_rtp.BeginOffset, v_rtp.Length));
        }
    }
}

/// <summary>
/// Камера с кодеком MJPEG.
/// </summary>
public class MjpegFrameProvider6 : MjpegFrameProviderBase4
{
    public MjpegFrameProvider6(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Same steps as the H264 provider, except that the codec check in get_mjpeg_url expects
    /// "mjpeg".
    /// </summary>
    protected override bool OpenStream(CancellationToken cToken)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        cam_port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.Main)
        {
            Path2 = BuildMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            Path2 = BuildSubStreamPath();
        }
        if (string.IsNullOrEmpty(Path2)) { return false; }

        ContentBase = string.Format("http://{0}:{1}{2}", host, cam_port, Path2);

        // The base OpenStream passes cam_port and ContentBase to the receiver, so they are set
        // above before this call.
        return base.OpenStream(cToken);
    }

    /// <summary>
    /// получить url основного потока MJPEG
    /// </summary>
    protected override string BuildMainStreamPath()
    {
        return get_mjpeg_url("0");
    }
    /// <summary>
    /// получить url второго потока MJPEG
    /// </summary>
    protected override string BuildSubStreamPath()
    {
        return get_mjpeg_url("1");
    }

    /// <summary>
    /// Same query and field parsing as the H264 check; only a Mode of "mjpeg", in any case, yields
    /// a path.
    /// </summary>
    string get_mjpeg_url(string streamNumber)
    {
        string res = HttpDeviceHelper.GetTextWithOptions(Credentials2,
            string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, streamNumber));
        Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " +
                    string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, streamNumber) + Environment.NewLine + "Ответ:" + Environment.NewLine + res);

        res = StringHelper.GetFieldValue(res, "Mode", new[] { '=' }, new[] { '<' });

        if (res.ToLower() != "mjpeg") return null;

        return @"/GetStream.cgi?Video=" + streamNumber;
    }

    /// <summary>
    /// Сменить параметры потока.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var netCredential = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        string chParam = null;
        if (subParams.StreamType == StreamTypes.Main)
        {
            chParam = "CH=0";
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            chParam = "CH=1";
        }

        if (!subParams.IsUsingCamResolutionSetting)
        {
            //разрешение
            string res_str = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            var resp = HttpDeviceHelper.GetTextWithOptions(netCredential,
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, chParam, res_str));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " +
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", host, port, chParam, res_str) + Environment.NewLine + "Ответ:" + Environment.NewLine + resp);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            //битрейт
            int qual_val = (499 - 99 * subParams.CompressionLevel) / 4;
            var resp = HttpDeviceHelper.GetTextWithOptions(netCredential,
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", host, port, chParam, qual_val));
            Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " +
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", host, port, chParam, qual_val) + Environment.NewLine + "Ответ:" + Environment.NewLine + resp);
        }
        // Frame rate is sent last, after resolution and compression, as a separate request.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            //фпс
            var resp = HttpDeviceHelper.GetTextWithOptions(netCredential,
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, chParam, subParams.LiveFrameRate));
            Logger.Log("смена фпс." + Environment.NewLine + "Запрос: " +
                string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", host, port, chParam, subParams.LiveFrameRate) + Environment.NewLine + "Ответ:" + Environment.NewLine + resp);
        }
    }
}

/// <summary>
/// Базовый приём потока MPEG4.
/// </summary>
public abstract class Mpeg4FrameProviderBase : CameraStreamBase
{
    VideoStreamDecoder _frExtr;
    protected VdgStreamReceiver Receiver;
    protected ExtendedFrameHeader Queue;
    protected MotionDetectPoller Motion;
    bool isMdOn;
    /// <summary>
    /// The MPEG4 base shares one RawVideoCodec across all decoder calls, where the MJPEG base uses
    /// a ChunkBuffer.
    /// </summary>
    readonly VideoCodec2 _frResExtractor = new RawVideoCodec();

    public Mpeg4FrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Same steps as the MJPEG base; only the byte array handed to the receiver differs.
    /// </summary>
    protected override bool OpenStream(CancellationToken cToken)
    {
        if (conParams.IsSoundOn)
        {
            Receiver = new VdgStreamReceiver(credentials, ipAddress, cam_port, ContentBase,
                conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
        }
        else
        {
            Receiver = new VdgStreamReceiver(credentials, ipAddress, cam_port, ContentBase,
                conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
        }

        Motion = new MotionDetectPoller(credentials, ipAddress, cam_port,
            ShowMotionRects, LogSession);

        isMdOn = Motion.Init();

        return Receiver.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            if (Receiver != null)
            {
                Receiver.Disconnect();
                Receiver = null;
            }
        }
        catch (Exception)
        {
            Receiver = null;
            throw;
        }
    }

    /// <summary>
    /// Like the MJPEG loop, but it primes the decoder with two MPEG-4 headers before any network
    /// data arrives.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cToken)
    {
        _frExtr = new VideoStreamDecoder(memoryManager);
        // This subscribes with += to a fresh extractor, so exactly one handler is attached per
        // PlaybackLoop call.
        _frExtr.FrameReceived += new Action<RawVideoFrame>(RealTimeFrameReceived);

        // 176 and 181 are the MPEG-4 start codes 0x000001B0 and 0x000001B5 for the visual object
        // sequence and the visual object. Feeding them first means the decoder meets these headers
        // before the first received chunk.
        byte[] visualObjectSequenceHeader = new byte[] { 0, 0, 1, 176, 1 };
        byte[] visualObjectHeader = new byte[] { 0, 0, 1, 181, 9 };
        _frExtr.ExtractAllFrames(visualObjectSequenceHeader, 0, visualObjectSequenceHeader.Length, true, _frResExtractor);
        _frExtr.ExtractAllFrames(visualObjectHeader, 0, visualObjectHeader.Length, true, _frResExtractor);

        Receiver.StartReceiving(VideoFrameReceived, AudioFrameReceived,
            RecvdRtp_DepayH264_VideoFrame, RecvdRtp_DepayH264_AudioFrame, cToken);
    }

    void VideoFrameReceived(ByteDataChunk v_fr)
    {
        // Received chunks follow the two primed headers into the same decoder.
        _frExtr.ExtractAllFrames(v_fr, true, _frResExtractor);
    }

    void AudioFrameReceived(ByteDataChunk v_au)
    { }

    void RecvdRtp_DepayH264_VideoFrame(ByteDataChunk v_rtp)
    { }

    /// <summary>
    /// Motion flags arrive on the audio RTP callback and are used only when motion detection is
    /// enabled in the connection settings and Init succeeded.
    /// </summary>
    void RecvdRtp_DepayH264_AudioFrame(ByteDataChunk v_rtp)
    {
        if (conParams.IsCamMDEnabled && isMdOn)
        {
            Motion.HandleMotionFlags(new ShortHeader(v_rtp.Buffer, v_rtp.BeginOffset, v_rtp.Length));
        }
    }
}

/// <summary>
/// Камера с кодеком MPEG4.
/// </summary>
public class Mpeg4FrameProvider5 : Mpeg4FrameProviderBase
{
    public Mpeg4FrameProvider5(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// There is no codec query here, so Path2 is non-empty whenever the stream type is Main or Sub,
    /// and opening fails only if the receiver cannot connect.
    /// </summary>
    protected override bool OpenStream(CancellationToken cToken)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        cam_port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.Main)
        {
            Path2 = BuildMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            Path2 = BuildSubStreamPath();
        }
        if (string.IsNullOrEmpty(Path2)) { return false; }

        ContentBase = string.Format("http://{0}:{1}{2}", host, cam_port, Path2);

        return base.OpenStream(cToken);
    }

    /// <summary>
    /// получить url основного потока MPEG4
    /// </summary>
    protected override string BuildMainStreamPath()
    {
        return get_mjpeg_url("0");
    }
    /// <summary>
    /// получить url второго потока MPEG4
    /// </summary>
    protected override string BuildSubStreamPath()
    {
        return get_mjpeg_url("1");
    }

    /// <summary>
    /// Builds the channel path directly, without asking the camera which codec the channel uses.
    /// </summary>
    string get_mjpeg_url(string streamNumber)
    {
        return @"/GetStream.cgi?Video=" + streamNumber;
    }

    /// <summary>
    /// Сменить параметры потока.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var netCredential = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostOrIP, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
