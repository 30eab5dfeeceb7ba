using System.Collections.Generic;
using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

/// <summary>
/// Чтение потока RTSP (RFC 2326)
/// </summary>
internal class RtspMultiFormatSource : RtspStreamBase2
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
        ConnectionTypes = new List<ConnectionType> { ConnectionType.UDPMulticast,
                                                     ConnectionType.TCPInterleaved,
                                                     ConnectionType.UDPUnicast };
    }

    /// <summary>
    /// Connection URI в зависимости от формата представления потока
    /// и типа потока - JPEG, H264
    /// </summary>
    protected override string BuildUri_Path()
    {
        if (subParams.StreamFormat == VideoStreamFormats.Jpeg)
        {
            return("/jpeg");
        }
        else
        {
            return (subParams.StreamType == StreamTypes.High) ? "/h264" : "/hsub";
        }

    }

    /// <summary>
    /// Порт по умолчанию - стандартный RTSP-порт (554)
    /// </summary>
    protected override int GetDefaultPort()
    {
        //устанавливаем стандартный порт RTSP
        return 554;

    }
}
