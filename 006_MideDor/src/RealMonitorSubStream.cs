/*
 * Opens an RTSP stream through a realmonitor path on the fixed TCP port 554. Channel and main or
 * sub stream come from the connection and sub-stream parameters.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// Строители RTSP URI/ данных авторизации.
/// </summary>
internal class RealMonitorSubStream : RtspFrameProvider
{
    public RealMonitorSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Строитель RTSP uri.
    /// </summary>
    protected override string GetMediaPath()
    {
        string fmt = "/cam/realmonitor?ch={0}&subtype={1}&authbasic={2}:{3}";
        // Channel 0 is treated as channel 1, and any non-main stream type gives subtype 1. For
        // example, channel 2 with the Extra stream yields ch=2&subtype=1.
        int mch = conParams.ChannelNum == 0 ? 1 : conParams.ChannelNum;
        int sbtp = subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1;

        // составить строку.
        string uri = string.Format(fmt, mch, sbtp, Uri.EscapeDataString(conParams.Login ?? string.Empty), Uri.EscapeDataString(conParams.Password ?? string.Empty));
        return uri;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
