/*
 * Opens the cameras' RTSP stream. It builds the media path from the stream type, the format and
 * the channel or panoramic area, and uses port 554. It requests audio only for single-channel
 * connections with sound on. OpenStream creates an IProRtspSession, stores its id in the shared
 * container under the connection id for AudioOutControl, applies any panoramic mode and then opens
 * the base stream. ClearSources undoes these steps, so it needs OpenStream to have set the session
 * first.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated.SharedPlace;
using Basic.Protocols.RtspRtp.Rtsp;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// Провайдер потока RTSP для видеокамер.
/// </summary>
public class IProRtspFrameProvider : RtspStreamBase2
{
    private IProRtspSession _sessionHandler;

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// <see cref="IProRtspFrameProvider" />
    /// 
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    /// <param name="subParams">Параметры подпотока</param>
    public IProRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.ConnectionOrder = RtspProtocolConnectionOrder.FirstTCPThenHTTP;

        // Audio is enabled and required here for every connection; GetStreamType decides whether
        // audio is actually requested.
        StreamOptions4.UseAudio = true;
        StreamOptions4.IsAudioRequired = true;
        StreamOptions4.BitOrder = GBitOrder.Msb;
    }

    protected override string GetMediaPath()
    {
        // Определяем какой поток запрошен
        int streamNumber = base.SubParams.StreamType == Gardalor.StreamTypes.Primary ? 1 : 2;
        // Any format other than MJPEG takes the h264 path. For example, Primary H.264 on channel 3
        // gives /MediaInput/h264/stream_1/ch_3, and secondary MJPEG with no channel gives
        // /MediaInput/stream_2.
        string mediaPath = (subParams.StreamFormat == VideoStreamFormats.MJPEG) ?
            string.Format("/MediaInput/stream_{0}", streamNumber):
            string.Format("/MediaInput/h264/stream_{0}", streamNumber);
        int channelNum;
        if (TryGetChannelNum(base.ConParams, out channelNum))  
            // Если запрошен мультиканал, то настройка кодека для него отдельная 
        {
            mediaPath += string.Format("/ch_{0}", channelNum);
        }
        return mediaPath;
    }

    // The old base's RTSP port: 554, the standard one (as PanasonicIProRtspStream), unless the channel sets its own.
    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override NetworkStreamType GetStreamType()
    {
        NetworkStreamType networkStreamType;
        // A multichannel server is always video only, even with sound on.
        if (conParams.IsMultiChannelServer)
            networkStreamType = NetworkStreamType.VideoOnly;
        else if (conParams.IsSoundOn)
            networkStreamType = NetworkStreamType.VideoAndAudio;
        else
            networkStreamType = NetworkStreamType.VideoOnly;
        return networkStreamType;
    }

    protected override bool OpenStream(CancellationToken removed)
    {
        _sessionHandler = new IProRtspSession(ConParams);
        // Stored before the base stream opens, so AudioOutControl.GetSessionId can read it while
        // the stream runs.
        SharedPlace<Guid, string>.SafeContainer[conParams.Id] =
            _sessionHandler.GetSessionId();

        if (ConParams.PanoramicMode != null)
            _sessionHandler.ChangePanoramicMode(ConParams.PanoramicMode);

        return base.OpenStream(removed);
    }

    /// <summary>
    /// A multichannel server takes precedence over panoramic mode. Only a PanoramicModeAreaNumber
    /// yields a channel; any other mode, or none, returns false with channelNum 0.
    /// </summary>
    private static bool TryGetChannelNum(ConnectionParameters connectionParameters, out int channelNum)
    {
        channelNum = 0;
        bool result;
        if (connectionParameters.IsMultiChannelServer)
        {
            channelNum = connectionParameters.ChannelNum;
            result = true;
        }
        else
        {
            PanoramicModeAreaNumber panoramicModeAreaNumber =
                connectionParameters.PanoramicMode as PanoramicModeAreaNumber;
            if (connectionParameters.PanoramicMode != null && panoramicModeAreaNumber != null)
            {
                channelNum = panoramicModeAreaNumber.AreaNumber;
                result = true;
            }
            else
                result = false;
        }
        return result;
    }

    protected override void ClearSources()
    {
        _sessionHandler.CloseSession();

        base.ClearSources();

        // Cleared last, so AudioOutControl no longer gets the closed session's id.
        SharedPlace<Guid, string>.SafeContainer[conParams.Id] = (string) null;
    }
}
