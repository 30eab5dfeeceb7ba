/*
 * A TCP RTSP session for EQUIP devices that differs from its base only in how stream info is
 * built: MPEG-4 gets an AcceptAllStreamInfo, other formats the base parser.
 */
using System.ServiceModel;

using Gardalor;
using Gardalor.Config;
using RtspRequestBase = RtspTcpSession;
using RtspStreamInfo = SdpTrackParser;
using ArchiveRequestParameters = RtspStreamSettings;

//////////////////////////////////////////////////
/// <summary>
/// Основной класс драйвера 
/// </summary>
public class EquipRtspConnection :
    RtspRequestBase
{
    #region ctors

    /// <summary>
    /// EquipInterleavedRtspStream creates this for interleaved connections; both arguments go
    /// unchanged to the base.
    /// </summary>
    public EquipRtspConnection(
        ArchiveRequestParameters callback,
        ITcpClientFactory factory) :
            base(callback, factory)
    { }

     #endregion ctors

    #region func

    //////////////////////////////////////////////////
    /// <summary>
    /// Устанавливает значения RTSP
    /// </summary>
    /// <param name="videoFormat">Формат RTP</param>
    /// <returns>Представляет данные из запроса SETUP.</returns>
    protected override RtspStreamInfo CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        // The as-cast gives both branches of the conditional the type SdpTrackParser.
        var streamInfo = (videoFormat == VideoStreamFormats.MPEG4 ?
            new AcceptAllStreamInfo() as RtspStreamInfo :
                base.CreateRtspStreamInfo(videoFormat));

        return streamInfo;
    } // CreateRtspStreamInfo
    #endregion func
} // class EquipRtspConnection : RtspRequestBase
