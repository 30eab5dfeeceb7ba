/*
 * Defines camera stream classes that work out Host, Port and ContentBase once in their
 * constructors, from the connection address, a fixed path and a query built by each class's
 * BuildQueryString. Each class also has a static SetCameraSettings that sends the resolution, and
 * for some classes the frame rate, to the camera. It does this with authenticated GET requests to
 * command/camera.cgi, run only when the matching subParams flag says the camera's own setting is
 * not used. H264Camera relies on StreamCameraBase2, which either cuts the raw stream at H.264
 * start codes or, with sound on, reads typed media chunks and routes each one by content type.
 * Decoded video and audio leave through the OnVideoFrameReceived and OnSoundFrameReceived
 * handlers.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SubStreams;
using Basic.Composing.Collection;
using Basic.Device.CameraService;
using Basic.Parsing.HttpMessages;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Requests images from the /image path; the frame rate travels in the query as speed unless the
/// camera's own frame-rate setting is in use.
/// </summary>
public class JpegCamera : JpegStreamProviderBase
{
    /// <summary>
    /// Returning null here and from GetReferer supplies no user agent or referer value; every class
    /// in this file does the same.
    /// </summary>
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    /// <summary>
    /// Adds speed only when the camera's own frame-rate setting is not in use; with no pairs, a
    /// null or empty builder result becomes an empty string, so the address ends at the path.
    /// </summary>
    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            keysValues.Add("speed", subParams.LiveFrameRate.ToString());
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    /// <summary>
    /// Host falls back to the whole address when no host part is found, and the port to 80;
    /// int.Parse throws FormatException if the port part isn't numeric. ContentBase joins scheme,
    /// host, colon, port, path and query with no separator of its own before the query, so any
    /// separator comes from QueryStringBuilder's output.
    /// </summary>
    public JpegCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path = "/image";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    /// <summary>
    /// Has only a resolution step, run only when the camera's own resolution setting is not used.
    /// The width is the text before the first x of the formatted resolution: if that text is
    /// 768x576, the request carries imagesize=768,1. If there is no x, IndexOf returns -1 and
    /// Substring throws ArgumentOutOfRangeException.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //command/camera.cgi?imagesize=768,1

            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);
            rentResStr = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            // The credential from Login and Password goes with the request, and conParams.Address
            // is inserted as given, including any port it holds.
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr));
            // The log entry holds the request address and the camera's response text.
            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr) + Environment.NewLine + "Ответ: " + response);
        }
    }
}
/// <summary>
/// Streams from /mjpeg; unlike JpegCamera, its query can also ask for audio input.
/// </summary>
public class MjpegCamera : HttpFrameStreamBase
{
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    /// <summary>
    /// Sound on adds audioin=on before speed, so with both set the collection holds the two pairs
    /// in that order; with neither, the result becomes an empty string.
    /// </summary>
    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
        {
            keysValues.Add("audioin", "on");
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            keysValues.Add("speed", subParams.LiveFrameRate.ToString());
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    public MjpegCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path = "/mjpeg";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    /// <summary>
    /// Same resolution step as JpegCamera: only the width goes to the camera, followed by ,1.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //command/camera.cgi?imagesize=768,1

            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);
            rentResStr = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr));
            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr) + Environment.NewLine + "Ответ: " + response);
        }
    }
}
/// <summary>
/// Uses the /mpeg4 path; its query can carry speed but never audioin.
/// </summary>
public class Mpeg4Camera : RtspStreamBase2
{
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            keysValues.Add("speed", subParams.LiveFrameRate.ToString());
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    public Mpeg4Camera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path = "/mpeg4";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    /// <summary>
    /// Sends the same imagesize width request as JpegCamera; the frame rate is not sent by command
    /// here, only as speed in the query.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //command/camera.cgi?imagesize=768,1

            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);
            rentResStr = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr));
            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, rentResStr) + Environment.NewLine + "Ответ: " + response);
        }
    }
}
/// <summary>
/// Streams /h264 through StreamCameraBase2, which parses the body as H.264 data.
/// </summary>
public class H264Camera : StreamCameraBase2
{
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    /// <summary>
    /// Builds the same pairs as MjpegCamera: audioin when sound is on, speed when the camera's
    /// frame-rate setting is not used.
    /// </summary>
    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
        {
            keysValues.Add("audioin", "on");
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            keysValues.Add("speed", subParams.LiveFrameRate.ToString());
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    public H264Camera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        // Sound is requested through the query string, as in the MJPEG classes.
        Path = "/h264";
        // BuildQueryString adds both audioin and speed, so the address has a single query part.
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //command/camera.cgi?imagesize=768,1

            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);

            // Splits at the first x: for 768x576, IndexOf gives 3, so the width is Substring(0,
            // 3), which is 768.
            string width = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            // The height is the rest after the x: Substring(4, 7 - 3 - 1), which is Substring(4,
            // 3), giving 576.
            string height = rentResStr.Substring(rentResStr.IndexOf("x") + 1, rentResStr.Length - rentResStr.IndexOf("x") - 1);

            // ImageSize1 and ImageSize2 both get the same width and height; the second response
            // replaces the first, so only the ImageSize2 exchange is logged.
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?ImageSize1={1},{2}", conParams.Address, width, height));
            response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, width, height));

            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, width, height)
                + Environment.NewLine + "Ответ: " + response);
        }
    }
}
/// <summary>
/// Uses /mjpeg like MjpegCamera, but the frame rate goes to the camera by command instead of as
/// speed in the query.
/// </summary>
public class MjpegAdvancedCamera : HttpFrameStreamBase
{
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    /// <summary>
    /// Only audioin can appear here; speed is left out, and the frame rate is set through
    /// JpFrameRate in SetCameraSettings instead.
    /// </summary>
    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
        {
            keysValues.Add("audioin", "on");
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    public MjpegAdvancedCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path = "/mjpeg";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //command/camera.cgi?imagesize=768,1

            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);

            string width = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            string height = rentResStr.Substring(rentResStr.IndexOf("x") + 1, rentResStr.Length - rentResStr.IndexOf("x") - 1);

            // JpImageSize carries the width alone, for example 768 when the formatted resolution
            // is 768x576.
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, width));

            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, width, height)
                + Environment.NewLine + "Ответ: " + response);
        }
        // Runs apart from the resolution step, whenever the camera's own frame-rate setting is not
        // used, and sends LiveFrameRate as JpFrameRate; only the request is logged, not the
        // response.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string frameRateResponse = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
            Logger.Write("Смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
        }
    }
}
/// <summary>
/// Uses /mpeg4 with audio chosen in the query, while resolution and frame rate are both set by
/// camera commands.
/// </summary>
public class Mpeg4AudioCamera : RtspStreamBase2
{
    protected override string GetUserAgent()
    {
        return null;
    }

    protected override string GetReferer()
    {
        return null;
    }

    /// <summary>
    /// Only audioin can appear here; with sound off, the query is an empty string.
    /// </summary>
    private string BuildQueryString()
    {
        var keysValues = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
        {
            keysValues.Add("audioin", "on");
        }
        string str = QueryStringBuilder.Build(keysValues);
        if (string.IsNullOrEmpty(str))
        {
            str = "";

        }
        return str;
    }

    public Mpeg4AudioCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path = "/mpeg4";
        ContentBase = string.Format("http://{0}:{1}{2}{3}", Host, Port, Path, BuildQueryString());
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string rentResStr = ResolutionFormatter.Format(subParams.VideoResolution);

            string width = rentResStr.Substring(0, rentResStr.IndexOf("x"));
            string height = rentResStr.Substring(rentResStr.IndexOf("x") + 1, rentResStr.Length - rentResStr.IndexOf("x") - 1);

            // M4ImageSize takes the width followed by ,1, and this log line holds only the
            // request.
            string response = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1", conParams.Address, width));

            Logger.Write("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1", conParams.Address, width));
        }
        // M4FrameRate is sent whenever the camera's frame-rate setting is not used, whether or not
        // the resolution step ran.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string frameRateResponse = HttpHelper3.SendGetRequest(credential, string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}", conParams.Address, subParams.LiveFrameRate));
            Logger.Write("Смена фпс." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}", conParams.Address, subParams.LiveFrameRate));
        }
    }
}

/// <summary>
/// Turns the received byte stream into video frames and, when sound is on, into audio frames, which
/// it passes to OnVideoFrameReceived and OnSoundFrameReceived.
/// </summary>
public abstract class StreamCameraBase2 : BaseFrameProvider
{
    /// <summary>
    /// Created in StartReceiving as a SeiFilter and null until then, so ProcessVideoChunk must not
    /// run before StartReceiving has set it.
    /// </summary>
    private FrameAssembler3 videoAssembler;

    /// <summary>
    /// Also created in StartReceiving; it receives data only in the sound branch.
    /// </summary>
    private SoundAssembler soundAssembler;

    /// <summary>
    /// One codec context, shared by every chunk submitted for the life of the instance.
    /// </summary>
    private readonly IFrameContext frameContext = new H264VideoCodec(false);

    protected StreamCameraBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Copies the chunk into a buffer one byte longer, with a zero byte in front: a 100-byte chunk
    /// becomes 101 bytes, byte 0 set to 0 and bytes 1 to 100 taken from the chunk. The buffer is
    /// disposed when the using block ends, right after Submit returns.
    /// </summary>
    private void ProcessVideoChunk(Basic.Data.ByteDataChunk b)
    {
        using (Gardalor.IReferencedBytes referencedBytes = ReferencedBytes.CreateReferencedBytes(b.Length + 1))
        {
            referencedBytes.Buffer[referencedBytes.Offset] = 0;
            Buffer.BlockCopy(b.Buffer, b.BeginOffset, referencedBytes.Buffer, referencedBytes.Offset + 1, b.Length);
            videoAssembler.Submit(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length, false, frameContext);
        }
    }

    /// <summary>
    /// Both assemblers and their event handlers are set up before either receive loop starts, since
    /// both loops feed them.
    /// </summary>
    protected override void StartReceiving()
    {
        videoAssembler = new SeiFilter(ReferencedBytes);
        videoAssembler.FrameReceived += OnVideoFrameReceived;
        soundAssembler = new SoundAssembler(ReferencedBytes);
        soundAssembler.SoundFrameReady += OnSoundFrameReceived;
        // With sound on, the stream is read as typed media chunks; with sound off, StreamParser
        // supplies raw chunks.
        if (conParams.IsSoundOn)
        {
            var reader = new MediaChunkReader(DataStream);
            while (!IsStopped)
            {
                var chunk = reader.ReadChunk();
                // The content type is checked after each read and decides where that chunk goes.
                // Video is tested first, so a type containing both video and audio takes the video
                // path, and chunks matching neither are dropped.
                if (reader.GetContentType().Contains("video") || reader.GetContentType().Contains("h264"))
                {
                    ProcessVideoChunk(chunk);
                }
                else if (reader.GetContentType().Contains("audio"))
                {
                    if (reader.GetContentType().Contains("PCMU"))
                    {
                        soundAssembler.AddData(chunk, new BasicSoundFormat());
                    }
                    else if (reader.GetContentType().Contains("adpcm"))
                    {
                        // Takes the value after audio, between a slash and a k, as the bit rate in
                        // kilobits; if that text is 32, the format gets 32000 with big-endian
                        // order and a fixed 8000. int.Parse throws if the text isn't numeric.
                        string bitRate = ConfigParser.ExtractValue(reader.GetContentType(), "audio", new char[]
                        {
                            '/'
                        }, new char[]
                        {
                            'k'
                        });
                        soundAssembler.AddData(chunk, new TimedAudioFormat(int.Parse(bitRate) * 1000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000));
                    }
                    else
                    {
                        // Any other audio type ends receiving with SubStreamException, which
                        // carries the content type.
                        throw new SubStreamException("Неизвестный аудиокодек " + reader.GetContentType());
                    }
                }
            }
        }
        else
        {
            // Wraps StreamParser in a chunk source obtained from ServiceLocator.
            var chunkSource = ServiceLocator.CreateBorderReader<IChunkSource>(StreamParser);
            // Unlike the sound branch, this loop does not check IsStopped; it is left only through
            // an exception.
            while (true)
            {
                var chunk = chunkSource.ReadChunk();
                ProcessVideoChunk(chunk);
            }
        }
    }

    /// <summary>
    /// Uses 00 00 01, the H.264 Annex B start code prefix, as both the start and the end pattern,
    /// so the stream is cut at start codes.
    /// </summary>
    protected override ChunkParser CreateStreamParser()
    {
        byte[] startCode = new byte[3]
        {
            0,

            0,

            1
        };
        return new BorderPatternMatcher(DataStream, startCode, startCode, IncomingBorder.AnyData);
    }
}
