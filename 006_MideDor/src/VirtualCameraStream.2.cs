/*
 * Serves the live main and alternative streams for the virtual camera. It picks the data port and
 * builds the URL path from the format, stream type, channel and sound settings.
 */
using System;

/// <summary>
/// этот класс названный как хочешь, будет объединять все классы основнных потоков для cgi web камер
/// </summary>
public class VirtualCameraStream : VideoStreamBase3
{
    /// <summary>
    /// This field is public and writable. It is read as the key into ExternalNetworkPortStorage,
    /// and once, at plugin type initialization, for the data port descriptor.
    /// </summary>
    public static int DefaultPort = 9090;

    public VirtualCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetNetworkPort()
    {
        // An externally defined entry for key 9090 wins; otherwise CameraNetworkInfo derives the
        // port from the address, with 9090 passed along.
        int port = conParams.ExternalNetworkPortStorage[DefaultPort].IsExternallyDefined
            ? conParams.ExternalNetworkPortStorage[DefaultPort].PortValue
            : CameraNetworkInfo.GetNetworkPortFromAddress(conParams, DefaultPort);

        return port;
    }

    protected override string BuildUrlPath()
    {
        string sub = string.Empty;

        switch (subParams.StreamFormat)
        {
            case Gardalor.Config.VideoStreamFormats.MPEG4:
                sub += "/mpeg4";
                break;
            case Gardalor.Config.VideoStreamFormats.HEVC:
                sub += "/hevc";
                break;
            case Gardalor.Config.VideoStreamFormats.H264:
                sub += "/h264";
                break;
            case Gardalor.Config.VideoStreamFormats.MJPEG:
                sub += "/mjpeg";
                break;
            case Gardalor.Config.VideoStreamFormats.MxPEG:
                sub += "/mxpeg";
                break;
            default:
                throw new NotSupportedException("Неизвестный тип видеоформата");
        }
        // Non-primary types get /alternative: MJPEG with such a type on channel 2 without sound
        // gives /mjpeg/alternative/channel2. Unknown formats have already thrown
        // NotSupportedException above.
        sub += subParams.StreamType == Gardalor.StreamTypes.Primary ? "/main" : "/alternative";

        if (conParams.IsMultiChannelServer)
        {
            sub += "/channel" + conParams.ChannelNum;
        }

        if (conParams.IsSoundOn)
        {
            sub += "/playsound";
        }

        return sub;
    }
}
