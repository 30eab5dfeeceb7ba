/*
 * Supplies the RTSP base provider with its connection details: media path "/main" when the stream
 * type is Main and "/sub" for any other type, always on TCP port 554.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

class MainSubRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public MainSubRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override string GetMediaPath()
    {
        if (SubParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return "/main";
        }
        return "/sub";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
