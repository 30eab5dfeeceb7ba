using Gardalor;
using Gardalor.RealTimeFrameProviding;


public class HdVgaStreamSource: RtspStreamBase2
{
    public HdVgaStreamSource(ConnectionParameters conParams, 
                                      SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    protected override string GetStreamPath()
    {
        // Any stream type other than HD gets the VGA path.
        if (subParams.StreamType != StreamTypes.HD)
            return "/VGA";
        return "/HD";
    }


    /// <summary>
    /// 554 is the standard RTSP port.
    /// </summary>
    protected override int GetPort()
    {
        return 554;
    }
}
