/*
 * Serves RTSP video on fixed port 554 from /media/video1 for the Main stream and /media/video2 for
 * every other stream type.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

class MediaVideoRtspFrameProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public MediaVideoRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override string GetMediaPath()
    {
        int channel = subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;
        string url = string.Format("/media/video{0}", channel);
        return url;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
