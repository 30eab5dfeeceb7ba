using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Чтение потока RTSP: основной (Primary) и дополнительный (Secondary) потоки
/// </summary>
internal class RtspStandardSource : RtspFrameProvider
{
    /// <summary>
    /// .
    /// </summary>
    public RtspStandardSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    /// <summary>
    /// Connection URI в зависимости от типа потока.
    /// Для потока с высоким разрешением - основной поток,
    /// для остальных - дополнительный.
    /// </summary>
    protected override string GetMediaPath()
    {
         string highStream = "/Primary";
         string lowStream = "/Secondary";

        return  subParams.StreamType == Gardalor.StreamTypes.High ? highStream : lowStream;
    }

    /// <summary>
    /// Порт по умолчанию - стандартный RTSP-порт (554).
    /// </summary>
    protected override int GetTcpPort()
    {
        return 554;
    }
}
