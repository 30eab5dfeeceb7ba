/// <summary>
/// Supplies the RTSP connection details for a MideDor camera stream and inherits everything else
/// from its base frame provider: TCP port 554, and the ch01 main media path when the sub-stream
/// type is Main, otherwise the ch01 sub path.
/// </summary>
class Mpeg4StreamProvider6 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public Mpeg4StreamProvider6(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, 
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetTcpPort()
    {
        // MideDor
        return 554;
    }

    protected override string GetMediaPath()
    {
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return "/mpeg4/ch01/main/av_stream";
        }
        else
        {
            return "/mpeg4/ch01/sub/av_stream";
        }
    }
}
