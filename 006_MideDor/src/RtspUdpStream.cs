/*
 * The UDP counterpart of RtspInterleavedStream attaches a HoneywellMPEGRtspController built for
 * UDP, so alarm polling sends the empty GPIOAlarmSettings body. Keep-alives write the Honeywell
 * requests before the base keep-alive, and control-channel data becomes alarm-input or motion
 * events.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Text;

/// <summary>
/// Класс-обёртка для HoneywellMPEGRtspController. Автоматически отсылает keep-alive сообщения, если подключение установлено по TCP.
/// </summary>
internal class RtspUdpStream : RtpStreamReceiver
{
    private HoneywellMPEGRtspController _HoneywellMPEGRtspController;
    public ConnectionParameters ConnectionParameters { get; set; }

    public event AlarmInputReceivedEventHandler AlarmInputReceived;
    public event MotionDetectedEventHandler MotionDetected;

    public override void InitializeParameters(TransportPattern streamInfo)
    {
        // SendKeepAlive and OnControlDataReceived rely on the controller, so this must run with
        // RtpParserSettings before either of them is called.
        var typedStreamInfo = streamInfo as RtpParserSettings;
        if (typedStreamInfo != null)
        {
            _HoneywellMPEGRtspController = new HoneywellMPEGRtspController(typedStreamInfo.RtpParser, ConnectionType.Udp);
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
    /// <param name="index"></param>
    /// <param name="count"></param>
    protected override void OnControlDataReceived(byte[] data)
    {
        // ConnectionParameters must be set before data arrives. With both IO processing and camera
        // motion detection off, nothing is decoded.
        if (!ConnectionParameters.IsIOProcessingOn && !ConnectionParameters.IsCamMDEnabled)
        {
            return;
        }
        // The whole array is decoded as UTF-8.
        string DataFromCam = Encoding.UTF8.GetString(data);
        // Alarm input wins over motion for a message that matches both. Only motion results of 0
        // or 1 raise MotionDetected.
        if (ConnectionParameters.IsIOProcessingOn && _HoneywellMPEGRtspController.TryParseAlarmInput(DataFromCam, out var IOState))
        {
            var e = new AlarmInputEventArgs(IOState);
            AlarmInputReceived?.Invoke(this, e);
        }
        else if (ConnectionParameters.IsCamMDEnabled)
        {
            var MDState = _HoneywellMPEGRtspController.ParseMotionStatus(DataFromCam);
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
