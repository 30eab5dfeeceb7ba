/*
 * A UDP RTSP session for standard, non-interleaved connections to EQUIP devices, mirroring
 * EquipRtspConnection: only stream-info creation changes, so MPEG-4 streams skip the media-path
 * format check while H.264, MJPEG and other formats keep the base parser.
 */
using Basic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Utils;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Utils;
using Gardalor.RealTimeFrameProviding.RtspRtp;

using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtsp.RequestProcessing;

using Gardalor.IpDevices.Cameras;
using Gardalor.IpDevices.Transport;
using Basic.Protocols.RtspRtp.Rtp.Depacketizers.Mpeg4.Rfc3640;
using RtspStandardConnection = RtspUdpSession;
using RtspStreamInfo = SdpTrackParser;
using ArchiveRequestParameters = RtspStreamSettings;

//////////////////////////////////////////////////
/// <summary>
/// Основной драйвер. 
/// </summary>
public class PlainRtspConnection :
	RtspStandardConnection
{
    #region ctors
    /// <summary>
    /// EquipInterleavedRtspStream.CreateStandardConnection creates this; the settings and TCP
    /// client factory go unchanged to the base.
    /// </summary>
    public PlainRtspConnection(
        ArchiveRequestParameters callback,
        ITcpClientFactory factory) :
            base(callback, factory)
    { } 
    #endregion ctors

    #region func

    //////////////////////////////////////////////////
    /// <Summary>
    /// Создает объект RtspStreamInfo с указаными параментерами. В данном случае контейнером 
    /// Honeywell является mpeg4
    /// </Summary>
    /// <param name="videoFormat">тип видео</param>
    /// <returns>RtspStreamInfo</returns>
    protected override RtspStreamInfo CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        // For MPEG-4 the returned AcceptAllStreamInfo accepts any path, such as "/mpeg4"; both
        // branches are cast so the conditional has one type.
        var streamInfo = (videoFormat == VideoStreamFormats.MPEG4 ?
            new AcceptAllStreamInfo() as RtspStreamInfo :
                base.CreateRtspStreamInfo(videoFormat) as RtspStreamInfo);             
        
        return streamInfo; 
    } // CreateRtspStreamInfo 
    #endregion func
} // class PlainRtspConnection : RtspStandardConnection
