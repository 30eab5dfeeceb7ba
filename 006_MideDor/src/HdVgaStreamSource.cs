/*
 * RTSP frame provider on port 554 that serves either the /HD or the /VGA media path.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;


public class HdVgaStreamSource: Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public HdVgaStreamSource(ConnectionParameters conParams, 
                                      SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    protected override string GetMediaPath()
    {
        // Only Main maps to /HD; every other stream type, whatever it is, gets /VGA.
        if (subParams.StreamType != Gardalor.StreamTypes.Main)
            return "/VGA";
        return "/HD";
    }


    protected override int GetTcpPort()
    {
        return 554;
    }
}
