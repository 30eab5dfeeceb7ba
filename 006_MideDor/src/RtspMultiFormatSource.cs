using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Collections.Generic;
using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

/// <summary>
/// Чтение потока RTSP (RFC 2326)
/// </summary>
internal class RtspMultiFormatSource : RtspFrameProvider
{
    // *** Конструктор ***

    /// <summary>
    ///
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public RtspMultiFormatSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The camera's transports are UDP multicast, TCP interleaved and UDP unicast; of them the RTSP base speaks TCP.
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    /// <summary>
    /// Connection URI в зависимости от формата представления потока
    /// и типа потока - JPEG, H264
    /// </summary>
    protected override string GetMediaPath()
    {
        if (subParams.StreamFormat == VideoStreamFormats.Jpeg)
        {
            return("/jpeg");
        }
        else
        {
            return (subParams.StreamType == Gardalor.StreamTypes.Main) ? "/h264" : "/hsub";
        }

    }

    /// <summary>
    /// Порт по умолчанию - стандартный RTSP-порт (554)
    /// </summary>
    protected override int GetTcpPort()
    {
        //устанавливаем стандартный порт RTSP
        return 554;

    }
}
