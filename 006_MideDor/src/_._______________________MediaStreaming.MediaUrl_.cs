/*
 * Builds the path and query of the RTSP URL for one camera substream. The prefix depends on
 * whether a secure connection is enabled, a line parameter is added for multichannel servers, the
 * codec selects an h26x code and, for H.264 or H.265, a stream instance, and audio is added last.
 * For example, an insecure connection on channel 2 of a multichannel server, using the H.264
 * primary stream with sound on, gives "/?line=2&h26x=4&inst=1&enableaudio=1". An MJPEG stream with
 * no channel or sound gives "/?h26x=0".
 */
using System.Xml.Serialization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

internal static class MediaPathBuilder2
{
    /// <summary>
    /// Формирует url, который необходимо отправить камере для установления видеопотока.
    /// </summary>
    /// <param name="connectionParameters">Параметры подключения.</param>
    /// <param name="subStreamParameters">Параметры передачи видеопотока.</param>
    /// <returns>url, необходимый для подключения к видеопотоку.</returns>
    public static string CreateMediaPath(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
    {
        // The tunnel prefix is used when a secure connection is on; otherwise the query starts at
        // the root.
        string mediaPath = ConnectionHelper.IsSecureConnectionEnabled(connectionParameters) ? "/rtsp_tunnel?" : "/?";

        if (connectionParameters.IsMultiChannelServer)
        {
            // The trailing & lets the codec parameter follow directly.
            mediaPath += string.Format("line={0}&", connectionParameters.ChannelNum);
        }

        switch (subStreamParameters.StreamFormat)
        {
            case Gardalor.Config.VideoStreamFormats.H264:
            case Gardalor.Config.VideoStreamFormats.H265:
                // H.264 gives h26x=4 and H.265 gives h26x=5; both then take an inst parameter.
                mediaPath += subStreamParameters.StreamFormat == Gardalor.Config.VideoStreamFormats.H264 ? "h26x=4" : "h26x=5";
                string streamType = GetCameraStreamTypeParameter(subStreamParameters);
                mediaPath += streamType;
                break;
            case Gardalor.Config.VideoStreamFormats.MJPEG:
                // The MJPEG path has no inst parameter, so its stream type is never checked.
                mediaPath += "h26x=0";
                break;
            default:
                throw new System.NotSupportedException(string.Format("Bosch: Задан неверный тип формата при подключении устройства Bosch: {0}", subStreamParameters.StreamFormat));
        }

        if (connectionParameters.IsSoundOn)
        {
            mediaPath += "&enableaudio=1";
        }

        return mediaPath;
    }

    /// <summary>
    /// Only Primary (inst=1) and Secondary (inst=2) are accepted; any other stream type throws
    /// NotSupportedException.
    /// </summary>
    private static string GetCameraStreamTypeParameter(SubStreamParameters subStreamParameters)
    {
        string result;

        switch (subStreamParameters.StreamType)
        {
            case StreamTypes.Primary:
                result = "&inst=1";
                break;
            case StreamTypes.Secondary:
                result = "&inst=2";
                break;

            default:
                throw new System.NotSupportedException(string.Format("Bosch: Задан неверный тип потока при подключении устройства Bosch: {0}", subStreamParameters.StreamType));
        }

        return result;
    }
}
