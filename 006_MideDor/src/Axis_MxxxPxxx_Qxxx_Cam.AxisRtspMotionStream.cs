// The RTSP class of the left-out Axis_MxxxPxxx_Qxxx_Cam.cs, named AxisRtspMotionStream as the built MJPEG
// AxisMotionStream.cs holds AxisMotionStream: the M/P/Q stream asked over RTSP at the path
// AxisStreamingSource.BuildStreamUri gives (/axis-media/media.amp?videocodec=h264) on the RTSP port param.cgi gives, the
// metadata text handed to the call state monitor and the VMD3/VMD4 helpers. Joined (README): RtspStreamBase2 = 003's
// RtspFrameProvider (InitiateConnection/OnStop/OnDataReceived = OpenStream/ClearSources/OnMetadataData), the
// ConnectionTypes MJPEG_H264/MJPEG/H265 (nowhere) = Tcp/Http/Udp (value chosen: three transports, TCP first),
// StreamOptions4.SetMaximumBytesToReceive(n)/SetEnabled(true) = BufferSize = n (the RTSP Blocksize)/UseKeepAlive = true,
// OnMotionDetectedHandler/OnMotionDetectedEndHandler = OnMotionDetected/OnNoMotionDetected, MotionRegionsChanged/
// MotionOccured = SendDoorphoneCallEvent/SendDoorphoneEndOfCallEvent (the call monitor's start and end),
// AxisResponseParser.ParseMotionVersion = the built MotionDetectionParser2.ParseMotionDetectionVersion.
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// Camera class for Axis M/P/Q series
/// </summary>
/// <seealso cref="RtspStreamBase2" />
public class AxisRtspMotionStream : RtspStreamBase2
{
    private static readonly CgiWebClient _axSender = new CgiWebClient(false);

    private AxisStreamingSource _camHelper;
    private CallStateMonitor _axMdHelper;
    private DetectionBaseHelper<string, DetectionArea3> _detectionHelper;
    private bool _isMdHelperCreated = false;

    public AxisRtspMotionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ConnectionTypes = new List<ConnectionType>
        {
            ConnectionType.Tcp,
            ConnectionType.Http,
            ConnectionType.Udp
        };
        // The receive buffer is capped at 64000 bytes per read.
        StreamOptions4.BufferSize = 64000;
        StreamOptions4.UseKeepAlive = true;
        _camHelper = new AxisStreamingSource(conParams, subParams);
    }

    /// <summary>
    /// Returns required RTSP port used to receive video stream from camera.
    /// </summary>
    /// <returns>Camera`s rtsp port</returns>
    protected override int GetTcpPort()
    {
        return _camHelper.GetRtspPort();
    }

    /// <summary>
    /// Returns required RTSP path used to receive video stream from camera.
    /// </summary>
    /// <returns>Camera`s rtsp path</returns>
    protected override string GetMediaPath()
    {
        return _camHelper.BuildStreamUri();
    }

    /// <summary>
    /// Initiates video connection.
    /// </summary>
    /// <param name="token">CancellationToken instance</param>
    /// <returns>
    ///   <c>true</c> if operation has been successfully completed. Otherwise, <c>false</c>.
    /// </returns>
    protected override bool OpenStream(CancellationToken token)
    {
        // A new monitor and a new streaming source are created on every connection attempt. OnStop
        // unsubscribes and disposes the monitor, so OnStop relies on InitiateConnection having run
        // first.
        _axMdHelper = new CallStateMonitor(conParams);
        _axMdHelper.CallingStarted += AxisMdHelperAxisMotionRegionsChanged;
        _axMdHelper.CallEnded += AxMdHelper_AxisMotionDetected;

        _camHelper = new AxisStreamingSource(conParams, subParams);

        if (!conParams.IsCamMDEnabled)
        {
            return base.OpenStream(token);
        }

        CreateAxisDetectionHelper();
        return base.OpenStream(token);
    }

    /// <summary>
    /// Releases the resources.
    /// </summary>
    protected override void ClearSources()
    {
        _axMdHelper.CallingStarted -= AxisMdHelperAxisMotionRegionsChanged;
        _axMdHelper.CallEnded -= AxMdHelper_AxisMotionDetected;

        _axMdHelper.Dispose();
        // The detection helper is absent when motion detection is disabled or unsupported, which
        // is why the null check is needed here.
        _detectionHelper?.FreeResources();

        base.ClearSources();
    }

    /// <summary>
    /// Handles received data.
    /// </summary>
    /// <param name="data">ByteDataChunk instance.</param>
    /// <param name="isKeyFrame">Indicates whether current frame is a key frame or not.</param>
    /// <param name="presTimeStampSec">Progress frame timestamp value.</param>
    protected override void OnMetadataData(ByteDataChunk data, bool isKeyFrame, double presTimeStampSec)
    {
        // Every received chunk is decoded as UTF-8 text, because this stream carries event
        // metadata rather than video payload.
        var detectionData = System.Text.Encoding.UTF8.GetString(data.Buffer, data.BeginOffset, data.Length);
        _axMdHelper.HandleCallStateNotification(detectionData);

        // The detection helper only exists when camera motion detection is enabled and a VMD3 or
        // VMD4 app was found. Every other chunk goes only to the call state monitor.
        if (_isMdHelperCreated)
        {
            _detectionHelper.ProcessDetectionData(detectionData);
        }
    }

    /// <summary>
    /// Creates the Axis detection helper.
    /// </summary>
    private void CreateAxisDetectionHelper()
    {
        var mdVersion = GetMotionDetectionVersion();
        if (mdVersion == Axis_VideoMotionDetectionVersion.ExternalMotionDetector)
        {
            return;
        }

        // _isMdHelperCreated gates OnDataReceived, so it must stay false unless a helper was
        // actually assigned. The default case resets it for that reason.
        _isMdHelperCreated = true;

        switch (mdVersion)
        {
            case Axis_VideoMotionDetectionVersion.Vmd3:
                _detectionHelper = new Axis_VMD3_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
                break;
            case Axis_VideoMotionDetectionVersion.Vmd4:
                _detectionHelper = new Axis_VMD4_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
                break;
            default:
                _isMdHelperCreated = false;
                break;
        }

        _detectionHelper?.Initialize();
    }

    private void AxisMdHelperAxisMotionRegionsChanged(object sender, EventArgs e)
    {
        SendDoorphoneCallEvent();
    }

    private void AxMdHelper_AxisMotionDetected(object sender, EventArgs e)
    {
        SendDoorphoneEndOfCallEvent();
    }

    private Axis_VideoMotionDetectionVersion GetMotionDetectionVersion()
    {
        var response = HttpRequestExecutor.ExecuteGetRequest(_axSender, conParams, "/axis-cgi/applications/list.cgi");
        if (response == null)
        {
            // Throwing here fails InitiateConnection before the base connection starts. That
            // happens only when motion detection is enabled.
            throw new Basic.Exceptions.ConnectionException("Failed to receive Video Motion Detection application list");
        }

        var mdVersionResult = MotionDetectionParser2.ParseMotionDetectionVersion(response);

        return mdVersionResult;
    }
}
