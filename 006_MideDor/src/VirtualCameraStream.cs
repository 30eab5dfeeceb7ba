/*
 * A stream derived from MjpegStream6 that supplies its own port and request path. GetDefaultPort
 * uses an externally defined port stored under DefaultPort, or otherwise derives one from the
 * connection address. GetMediaPath builds the path in a fixed order: format segment, stream-type
 * segment, an optional channel and an optional sound flag. For example, H264 on the Extra stream,
 * channel 2 of a multichannel server with sound on, gives "/h264/alternative/channel2/playsound".
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class VirtualCameraStream : MjpegStream6
{
    /// <summary>
    /// Used both as the key into ExternalNetworkPortStorage and as the fallback passed to
    /// ConnectionHelper, and the plugin's port descriptor copies it at startup.
    /// </summary>
    public static int DefaultPort = 9090;

    /// <summary>
    /// Only the main stream and the three alternative ones have paths; any other type throws
    /// KeyNotFoundException in GetRequestPath.
    /// </summary>
    private Dictionary<StreamTypes, string> _streamPaths = new Dictionary<StreamTypes, string>()
    {
        { Gardalor.StreamTypes.Main, "/main" },
        { Gardalor.StreamTypes.Extra, "/alternative" },
        { Gardalor.StreamTypes.Extra2, "/secondalternative" },
        { Gardalor.StreamTypes.Extra3, "/thirdalternative" }
    };

    public VirtualCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetDefaultPort()
    {
        // The same DefaultPort key is looked up twice: once to test IsExternallyDefined and once
        // to read PortValue.
        int port = conParams.ExternalNetworkPortStorage[DefaultPort].IsExternallyDefined
            ? conParams.ExternalNetworkPortStorage[DefaultPort].PortValue
            : ConnectionHelper.GetNetworkPortFromAddress(conParams, DefaultPort);
        return port;
    }

    protected override string GetMediaPath()
    {
        string path = string.Empty;
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.MPEG4:
                path += "/mpeg4";
                break;
            case VideoStreamFormats.H265:
                path += "/hevc";
                break;
            case VideoStreamFormats.H264:
                path += "/h264";
                break;
            case VideoStreamFormats.MJPEG:
                path += "/mjpeg";
                break;
            case VideoStreamFormats.MxPEG:
                path += "/mxpeg";
                break;
            default:
                // Only the five formats the plugin registers have cases; any other format stops
                // path building here.
                throw new NotSupportedException("Неизвестный тип видеоформата");
        }

        path += _streamPaths[subParams.StreamType];

        if (conParams.IsMultiChannelServer)
        {
            // The channel number is appended as is, with no separator, after "/channel".
            path += "/channel" + conParams.ChannelNum;
        }

        if (conParams.IsSoundOn)
        {
            path += "/playsound";
        }

        return path;
    }
}
