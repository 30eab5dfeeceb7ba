/*
 * Configures the shared RTSP frame provider for a camera model: it turns on keep-alive for the
 * client, connects on TCP port 554, asks for audio only when sound is enabled in the connection
 * parameters, and picks the media path from the requested substream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Data;

public class RtspStreamSource4 : RtspFrameProvider
{
    public RtspStreamSource4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.UseKeepAlive = true;
    }

    #region vitual Override region
    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override NetworkStreamType GetStreamType()
    {
        if (!conParams.IsSoundOn)
        {
            return NetworkStreamType.VideoOnly;
        }
        else
        {
            return NetworkStreamType.VideoAndAudio;
        }
    }

    protected override string GetMediaPath()
    {
        // Only the Extra stream type selects the second profile; every other type falls back to
        // the first.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Extra)
            return @"/profile2";
        else
            return @"/profile1";
    }
    #endregion
}
