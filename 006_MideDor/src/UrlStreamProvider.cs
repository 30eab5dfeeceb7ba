/*
 * Opens RTSP streams on the standard port 554 at path /1/N, where N is the stream type's numeric
 * value plus one; for example, value 1 gives /1/2.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
internal class UrlStreamProvider : RtspFrameProvider
{
    public UrlStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) 
        : base(conParams, subParams) 
    { }

    protected override string GetMediaPath()
    {
        int profile = (int)SubParams.StreamType + 1;
        return string.Format("/1/{0}", profile);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
