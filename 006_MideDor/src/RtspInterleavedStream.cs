/*
 * Feeds the interleaved RTSP receiver's keep-alive and control-channel traffic through a
 * HoneywellMPEGRtspController created for TCP. On each keep-alive, the Honeywell requests are
 * written before the base keep-alive. Each RTSP response is decoded as UTF-8 and turned into an
 * alarm-input or motion event.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Text;

/// <summary>
/// Класс-обёртка для HoneywellMPEGRtspController. Автоматически отсылает keep-alive сообщения и обрабатывает приходящие данные, если подключение установлено через interleaved.
/// </summary>
internal class RtspInterleavedStream : InterleavedRtspReceiver
{
    private HoneywellMPEGRtspController _HoneywellMPEGRtspController;
    public ConnectionParameters ConnectionParameters {get; set;}

    public event AlarmInputReceivedEventHandler AlarmInputReceived;
    public event MotionDetectedEventHandler MotionDetected;

    public override void InitializeParameters(TransportPattern streamInfo)
    {
        // The controller is created only when the settings are RtpParserSettings. SendKeepAlive
        // and ProcessRtspResponse use it, so this must have run with such settings first.
        var typedStreamInfo = streamInfo as RtpParserSettings;
        if (typedStreamInfo != null)
        {
            _HoneywellMPEGRtspController = new HoneywellMPEGRtspController(typedStreamInfo.RtpParser, ConnectionType.Tcp);
        }
        base.InitializeParameters(streamInfo);
    }
    protected override void SendKeepAlive()
    {
        _HoneywellMPEGRtspController.SendRtspKeepAlive(RtspStream, ConnectionParameters);
        base.SendKeepAlive();
    }

    /// <summary>
    /// Обработка для поступающих данных.
    /// </summary>
    /// <param name="data"></param>
    protected override void ProcessRtspResponse(byte[] data, int index, int count)
    {
        // ConnectionParameters must be set before data arrives. With both IO processing and camera
        // motion detection off, the data is not decoded.
        if (!ConnectionParameters.IsIOProcessingOn && !ConnectionParameters.IsCamMDEnabled)
        {
            return;
        }

        string DataFromCam = Encoding.UTF8.GetString(data, index, count);
        // An alarm match takes precedence. Such a message is not checked for motion, so it cannot
        // set the motion-enable flag either.
        if (ConnectionParameters.IsIOProcessingOn && _HoneywellMPEGRtspController.TryParseAlarmInput(DataFromCam, out var IOState))
        {
            var e = new AlarmInputEventArgs(IOState);
            AlarmInputReceived?.Invoke(this, e);
        }
        else if (ConnectionParameters.IsCamMDEnabled)
        {
            var MDState = _HoneywellMPEGRtspController.ParseMotionStatus(DataFromCam);
            // The -1 "no change" result raises nothing.
            if (MDState != 1 && MDState != 0)
            {
                return;
            }

            var e = new MotionDetectionEventArgs(MDState);
            MotionDetected?.Invoke(this, e);
        }
    }

    public delegate void MotionDetectedEventHandler(object sender, MotionDetectionEventArgs e);
    public delegate void AlarmInputReceivedEventHandler(object sender, AlarmInputEventArgs e);
}
