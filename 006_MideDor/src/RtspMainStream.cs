/// <summary>RTSP видеопоток камеры</summary>
internal class RtspMainStream : RealTimeStreamBase
{
    public RtspMainStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        // The primary stream uses path /av0_0, and every other stream type gets /av0_1.
        if (SubParams.StreamType == Gardalor.StreamTypes.Primary)
            return "/av0_0";

        return "/av0_1";
    }

    protected override int GetDefaultPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }
}
