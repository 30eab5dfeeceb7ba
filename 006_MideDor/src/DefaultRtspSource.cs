/*
 * Supplies the RTSP path and port to the base RTSP provider: any stream type other than Main gets
 * the secondary path, and port 554 is returned whatever the connection parameters hold.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс, отвечающий за проведение видеопотока.
/// </summary>
internal class DefaultRtspSource : RtspFrameProvider
{
    public DefaultRtspSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        if (SubParams.StreamType != Gardalor.StreamTypes.Main)
        {
            return "/defaultSecondary?streamType=u";
        }
        return "/defaultPrimary?streamType=u";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
