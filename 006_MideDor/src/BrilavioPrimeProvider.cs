using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Main video stream: RTSP path /avc on port 554.
/// </summary>
internal class BrilavioPrimeProvider : RtspStreamBase2
{
    public BrilavioPrimeProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
    {
        return "/avc";
    }

    protected override int _4PDSGSGaxgcMQyfFTaJwIQ9rpiU()
    {
        return 554;
    }
}
