/*
 * An RTSP provider that picks both the media path and the TCP port from the sub-stream's format
 * and, for H264 and MPEG4, from whether the stream type is Hd. The port is not fixed: it is read
 * from conParams.ExternalNetworkPortStorage under one of the key constants below.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

/// <summary>
/// Камера Midedor
/// </summary>
class PortAwareStreamProvider : RtspFrameProvider
{
    #region константы - порядковые номера внешних сетевых портов

    /// <summary>
    /// These values are used only as keys into ExternalNetworkPortStorage; the port actually used
    /// is the PortValue stored under each key.
    /// </summary>
    public const int H264MainPortKey = 8557;
    public const int H264SubPortKey = 8556;
    public const int Mpeg4MainPortKey = 8553;
    public const int Mpeg4SubPortKey = 8554;
    public const int MjpegPortKey = 8555;

    #endregion

    #region edit
    public PortAwareStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
	: base(conParams, subParams)
    {}

    /// <summary>
    /// Возвращает относительный путь для получения видеопотока
    /// </summary>
    protected override string GetMediaPath()
    {
        // Any format other than H264 or MPEG4 falls through to "/mjpeg" rather than throwing.
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.H264:
                return "/h264";
            case VideoStreamFormats.MPEG4:
                return "/mpeg4";
            default:
                return "/mjpeg";
        }
    }

    /// <summary>
    /// Возвращает внешний порт в соответствии с форматом видео потока
    /// </summary>
    protected override int GetTcpPort()
    {
        // The format branches mirror GetMediaPath, so each path is paired with its own port key,
        // and unknown formats get the MJPEG port.
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.H264:
                // Hd uses the main key; every other stream type uses the sub key.
                return subParams.StreamType == Gardalor.StreamTypes.Hd ? conParams.ExternalNetworkPortStorage[H264MainPortKey].PortValue
                                                              : conParams.ExternalNetworkPortStorage[H264SubPortKey].PortValue;
            case VideoStreamFormats.MPEG4:
                return subParams.StreamType == Gardalor.StreamTypes.Hd ? conParams.ExternalNetworkPortStorage[Mpeg4MainPortKey].PortValue
                                                             : conParams.ExternalNetworkPortStorage[Mpeg4SubPortKey].PortValue;
            default:
                // MJPEG uses one key whatever the stream type.
                return conParams.ExternalNetworkPortStorage[MjpegPortKey].PortValue;
        }
    }
    #endregion
}
