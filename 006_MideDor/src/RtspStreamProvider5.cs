using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Это пример того как может выглядеть RTSP класс если у вас достаточно только
/// пути картинки.
/// </summary>
public class RtspStreamProvider5 : RtspFrameProvider
{
    public RtspStreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Turns off the RTSP keep-alive for this stream before any stream is opened.
        client.UseKeepAlive = false;
    }

    /// <summary>
    /// Any stream other than the primary one, including unknown types, gets id 1.
    /// </summary>
    protected override string GetMediaPath()
    {
        if (subParams.StreamType != Gardalor.StreamTypes.Main)
        {
            return "/id=1";
        }
        else
        {
            return "/id=0";
        }
    }

    /// <summary>
    /// The RTSP port is fixed; this class does not probe it.
    /// </summary>
    protected override int GetTcpPort() => 554; 
}
