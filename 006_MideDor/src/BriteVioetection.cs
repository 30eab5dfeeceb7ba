/*
 * Finds the camera's RTSP control port by reading an HTTP CGI page, and defines stream classes
 * that use it. The three G711 classes pin HTTP to port 80, query the port page, and store the
 * reported port as controlPort. They then choose an audio path by stream type and connect through
 * the base class; they differ only in the query string. CodecPathStream instead maps codec and
 * stream type to a fixed playback path on port 554.
 */
using System;
using System.Threading;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using _Log = Gardalor.StartupModule.Logging.Log;

using ConnectionExceptions = Basic.Exceptions.ConnectionException;

using Gardalor.Basic.Xml;

static class RtspPortDetector
{
    const int DefaultRtspPort = 553;

    public static int GetRtspPort(string url, NetworkCredential credentials)
    {
        string response = CameraHttpClient.DownloadString(credentials, url, false, true, null, "\r\n", false, 15000);

        // An empty or missing reply is logged and answered with the default port instead of
        // failing.
        if (string.IsNullOrEmpty(response))
        {
            Logger.LogError("Error Defining RTSP Port", "105D5A1D-3BB1-457A-A274-A4CA34964645");
            return DefaultRtspPort;
        }

        // The lookbehind captures only the digits after the opening tag, so
        // "<rtsp_port>8554</rtsp_port>" gives "8554"; with no tag the matched text is empty and
        // ParseInt receives the default as its fallback.
        int port =
            NumberParser.ParseInt(System.Text.RegularExpressions.Regex.Match(response, @"(?<=<rtsp_port>)(\d+)").ToString(), DefaultRtspPort);

        return port;
    }
}

public class G711PortQueryStream : CameraStreamBase
{
    public G711PortQueryStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool TryConnect(CancellationToken token)
    {
        SetHttpPort(80);
        // The URL is built from controlPort before that field is overwritten with the detected
        // RTSP port.
        controlPort = RtspPortDetector.GetRtspPort(
            string.Format("http://{0}:{1}{2}", host, controlPort, "/cgi-bin/portset.cgi?get=49.32249560859054"),
            CameraCredentials);

        // Stream types other than primary and sub leave audioPath unchanged.
        if (subParams.StreamType == StreamTypes.PrimaryStream)
            audioPath = @"/g711";
        else if (subParams.StreamType == StreamTypes.SubStream)
            audioPath = @"/g711v2";

        return base.TryConnect(token);
    }
}

public class G711Stream : CameraStreamBase
{
    public G711Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool TryConnect(CancellationToken token)
    {
        SetHttpPort(80);
        controlPort = RtspPortDetector.GetRtspPort(
            string.Format("http://{0}:{1}{2}", host, controlPort, "/cgi-bin/portset.cgi"),
            CameraCredentials);

        if (subParams.StreamType == StreamTypes.PrimaryStream)
            audioPath = @"/g711";
        else if (subParams.StreamType == StreamTypes.SubStream)
            audioPath = @"/g711v2";

        return base.TryConnect(token);
    }       
}

public class G711AltStream : CameraStreamBase
{
    public G711AltStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    protected override bool TryConnect(CancellationToken token)
    {
        SetHttpPort(80);
        controlPort = RtspPortDetector.GetRtspPort(
            string.Format("http://{0}:{1}{2}", host, controlPort, "/cgi-bin/portset.cgi"),
            CameraCredentials);

        if (subParams.StreamType == StreamTypes.PrimaryStream)
            audioPath = @"/g711";
        else if (subParams.StreamType == StreamTypes.SubStream)
            audioPath = @"/g711v2";

        return base.TryConnect(token);
    }       
}

class CodecPathStream : CameraStreamBase
{
    public CodecPathStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    protected override string GetPlaybackPath()
    {
        // MPEG4 primary streams use video0 and every other MPEG4 stream type uses video1; MJPEG
        // has one path, and any other format throws NotSupportedException.
        if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
        {
            if (subParams.StreamType != StreamTypes.PrimaryStream)
                return "/streaming/video1";
            else
                return "/streaming/video0";
        }
        if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            return "/streaming/mjpeg";
        throw new NotSupportedException("Unsupported codec");
    }

    protected override int GetRtspPort()
    {
        return 554;
    }
}
