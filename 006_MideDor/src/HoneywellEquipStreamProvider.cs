/*
 * Provides a Honeywell EQUIP stream source on top of BaseAvStreamProvider. It picks the RTSP media
 * path from the configured video format, fixes the TCP port at 554, and builds the transport for
 * TCP or UDP. CreateEventSource then creates an RtspInterleavedStream or RtspUdpStream parser,
 * gives it the connection parameters and subscribes to its alarm-input and motion events. Those
 * events become the base class's input-signal and motion notifications, and motion is reported
 * over the whole frame.
 */
using System.Collections.Generic;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

internal partial class HoneywellEquipStreamProvider : BaseAvStreamProvider
{
    /// <summary>
    /// A single rectangle in normalized coordinates from (0,0) to (1,1), which is the whole frame.
    /// The camera's motion event carries only on or off, so this region is reported on every motion
    /// start.
    /// </summary>
    private readonly Rect[] defaultMDRoi = new Rect[] {
        new Rect(
            new Point(0.0, 0.0),
            new Size(1.0, 1.0))};

    public HoneywellEquipStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // TCP and UDP are listed, the two transports CreateEventSource wraps; the connection order
        // takes TCP (interleaved) alone.
        ConnectionTypes = new List<ConnectionType>
        {
            ConnectionType.Tcp,
            ConnectionType.Udp
        };
    }

    /// <summary>
    /// Возвращает медиапуть для запроса к серверу
    /// </summary>
    protected override string GetMediaPath()
    {
        // Honeywell в формате mpeg-4 (по умолчанию)
        string param;
        switch (subParams.StreamFormat)
        {
            case (VideoStreamFormats.MPEG4):
                param = "/mpeg4";
                break;

            case VideoStreamFormats.H264:
                param = "/h264";
                break;

            case VideoStreamFormats.MJPEG:
                param = "/mjpeg";
                break;

            // Any other format falls back to the MPEG-4 path and logs a warning on each call.
            default:
                ErrorLogger.Warning("Используется поток по умолчанию по медиапути: \"../mpeg4\"");
                param = "/mpeg4";
                break;
        }
        return param;
    }
   
    protected override int GetTcpPort()
    {
        // 554 is the standard RTSP port, and no configuration value is consulted.
        return 554;
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings rtspStreamInfo)
    {
        // The warning is logged every time a TCP transport is created.
        ErrorLogger.Warning(@"Подключение Honeywell EQUIP Series по interleaved. Функции тревожных входов и детекции движения могут работать некорректно!");
        EquipRtspConnection controller  = new EquipRtspConnection(rtspStreamInfo, tcpClientFactory);
        return controller;
    }

   protected override RtspConnectionBase CreateUdpTransport(ArchiveStreamSettings rtspStreamInfo)
    {
        PlainRtspConnection controller = new PlainRtspConnection(rtspStreamInfo, tcpClientFactory);
        return controller;
    }
    
    protected override RtspRtpStreamBase CreateEventSource()
    {
        // Both branches wire the same handlers. For any connection type other than TCP or UDP, the
        // base source is returned and no alarm or motion events are raised.
        if (GetConnectionType() == ConnectionType.Tcp)
        {
            var client = frameAssembler.CreateParser<RtspInterleavedStream>(frameSource);
            client.ConnectionParameters = conParams;
            client.AlarmInputReceived += OnAlarmInputReceived;
            client.MotionDetected += OnMDStatusChanged;

            return client;
        }
        else if (GetConnectionType() == ConnectionType.Udp)
        {
            var client = frameAssembler.CreateParser<RtspUdpStream>(frameSource);
            client.ConnectionParameters = conParams;
            client.AlarmInputReceived += OnAlarmInputReceived;
            client.MotionDetected += OnMDStatusChanged;

            return client;
        }
        return base.CreateEventSource();
    }

    public void OnAlarmInputReceived(object sender, AlarmInputEventArgs e)
    {
        // The first argument is always 0. The second is 1 only when the camera reported 1, and 0
        // otherwise, as mapped by AlarmInputEventArgs.
        OnInputSignalLevelChanged(0, e.InputIndex);
    }

    private void OnMDStatusChanged(object sender, MotionDetectionEventArgs e)
    {
        if (e.IsMotionDetected)
        {
            OnMotionDetected(defaultMDRoi);
            return;
        }
        OnNoMotionDetected();
    }
}
