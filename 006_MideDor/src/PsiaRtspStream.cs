/*
 * Streams video from a PSIA device over RTSP, taking port and media path from a channel list that
 * PsiaChannelClient loads over HTTP. ConfigureChannel must run before GetMediaPath and GetRtspPort
 * read the chosen channel; until then they log an error and return null and 554. ReleaseChannel
 * clears the selection, so the next configuration reloads it.
 */
using System.Web;
using System.ServiceModel;

using Basic;
using Gardalor;
using Gardalor.Utils;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.RtspRtp;

using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtp.Depacketizers.Mpeg4.Rfc3640;

using Gardalor.IpDevices;
using Gardalor.IpDevices.Cameras;


//////////////////////////////////////////////////
/// <summary>
/// http://www.honeywellvideo.com/tools_and_resources/downloads/rtsp_and_rtp_best_practices/
/// </summary>
public class PsiaRtspStream :
    RtspStreamBase
{   
    #region ctor

    public PsiaRtspStream(
		ConnectionParameters  conParams,
		SubStreamParameters subParams)
		: base(conParams, subParams)
	{
        FeatureFlags.SetConnectionOrder(RtspProtocolConnectionOrder.Sequential);
        // Listed in priority order: multicast, then UDP unicast, then interleaved TCP.
        this.ConnectionTypes = new System.Collections.Generic.List<ConnectionType>
            { ConnectionType.Multicast, ConnectionType.UdpUnicast, ConnectionType.InterleavedTcpUnicast };
        FeatureFlags.SetEnabled(true);

        // The stream type picks channel 0 for the general stream or channel 1 for the alternate
        // one.
        this.channelClient = 
            new PsiaChannelClient(this.conParams, subParams.StreamType);
	}

    #endregion ctor

    #region props

    /// <summary>
    /// Поставщик потоков с камеры
    /// </summary>
    private readonly PsiaChannelClient channelClient;

    #endregion props

    #region func

    //////////////////////////////////////////////////
    /// <summary>Загружает данные об устройстве с IP камеры.</summary>
    /// <returns></returns>
    protected override bool ConfigureChannel()
    {
        // Throws SubStreamException when the list cannot be fetched, is empty, lacks an alternate
        // channel, or RTP/TCP cannot be set; the base step then never runs.
        channelClient.LoadChannels();

        return base.ConfigureChannel();
    } // ConfigureChannel


    //////////////////////////////////////////////////
    /// <summary>Возвращает путь к медиа-потоку </summary>
    /// <returns>путь к медиа-потоку </returns>
    protected override string GetMediaPath()
    {
        return channelClient.MediaPath;
    } //GetMediaPath


    //////////////////////////////////////////////////
    /// <summary>Возвращает порт RTSP</summary>
    /// <returns>RTSP-порт</returns>
    protected override int GetRtspPort()
    {
        return channelClient.RtspPort;
    } // GetRtspPort
    

    //////////////////////////////////////////////////
    /// <summary>Очищает сформированные значения </summary>
    protected override void ReleaseChannel()
    {
        if(channelClient != null)
            channelClient.ResetChannels();
        base.ReleaseChannel();
    } // ReleaseChannel
    

    #endregion func
} //  class PsiaRtspStream
