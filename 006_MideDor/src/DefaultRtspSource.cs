using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс, отвечающий за проведение видеопотока.
/// </summary>
internal class DefaultRtspSource : RtspStreamBase2
{
    public DefaultRtspSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetRequestPath()
    {
        // Any stream type other than Main, not only the alternative stream, gets the secondary
        // path.
        if (SubParams.StreamType != StreamTypes.Main)
        {
            return "/defaultSecondary?streamType=u";
        }
        return "/defaultPrimary?streamType=u";
    }

    protected override int GetPort()
    {
        // 554 is the standard RTSP port; the host address settings do not change it.
        return 554;
    }
}
