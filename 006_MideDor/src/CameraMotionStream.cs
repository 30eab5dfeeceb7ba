/*
 * Runs a camera metadata stream whose text payloads feed two consumers: a CallStateMonitor that
 * raises call start and end events, and, when enabled, a VMD helper that processes motion
 * detection data. OnStart wires the monitor's events to inherited methods. If camera motion
 * detection is on, it also asks the device which VMD application it runs. OnStop unhooks and
 * disposes the monitor. A failure to fetch or parse the application list falls back to
 * ExternalMotionDetector, which leaves the helper unset.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection;
using System;
using System.Collections.Generic;
using System.Text;

public class CameraMotionStream : CameraStreamBase4
{
    private static readonly HttpResponseReader ApplicationUriQualifier = new HttpResponseReader(false);

    #region Fields

    private AxisCameraDevice m_cameraDevice;
    private CallStateMonitor m_metadataClient;
    private DetectionBaseHelper<string, DetectionSettingsBase> m_motionDetectionHelper;
    private bool m_isMotionDetectionEnabled;

    public CameraMotionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _tMXWDJWMOTRl9rQXRCcjULYCcGH = new List<ConnectionType>() { ConnectionType.Udp, ConnectionType.RtspTcp, ConnectionType.Http };
        Logger2._ONLgwx5v3gYVZ5Edg6vMs8VLCEC(64000);
        Logger2._v89CjSqFBFlg2nkuB1dGt90Kcm0(true);

        this.m_cameraDevice = new AxisCameraDevice(conParams, subParams);
    }

    #endregion

    #region RtspRtp

    protected override int GetPort()
    {
        return this.m_cameraDevice._OF0tocuGAmkyJaiCLDWZfRy8xAG();
    }

    protected override string GetRequestPath()
    {
        return this.m_cameraDevice.BuildStreamUrl();
    }

    protected override bool OnStart()
    {
        this.m_metadataClient = new CallStateMonitor(conParams);
        this.m_metadataClient.CallStarted += this.m_metadataClient_CallStarted;
        this.m_metadataClient.CallEnded += this.m_metadataClient_CallEnded;

        // A new device object replaces the one from the constructor, so each start uses the
        // current conParams and subParams.
        this.m_cameraDevice = new AxisCameraDevice(conParams, subParams);

        // Reset on every start, so a restart with motion detection off does not keep feeding a
        // helper from an earlier run.
        this.m_isMotionDetectionEnabled = false;

        if (!conParams.IsCamMDEnabled)
        {
            return base.OnStart();
        }

        InitializeVmdMetadataHelper();

        return base.OnStart();
    }

    protected override void OnStop()
    {
        // OnStop relies on OnStart having created m_metadataClient.
        this.m_metadataClient.CallStarted -= this.m_metadataClient_CallStarted;
        this.m_metadataClient.CallEnded -= this.m_metadataClient_CallEnded;
        this.m_metadataClient.Dispose();

        base.OnStop();
    }

    protected override void OnDataReceived(ByteDataChunk b, bool c, double e)
    {
        // Decodes the chunk's bytes from BeginOffset for Length bytes as UTF-8. Every chunk goes
        // to the monitor, but reaches the helper only while detection is enabled.
        string text = Encoding.UTF8.GetString(b.Buffer, b.BeginOffset, b.Length);

        this.m_metadataClient.HandleStateNotification(text);

        if (this.m_isMotionDetectionEnabled == true)
        {
            this.m_motionDetectionHelper.ProcessDetectionData(text);
        }
    }

    #endregion

    #region Private Methods

    private void InitializeVmdMetadataHelper()
    {
        var vmdVersion = GetVideoMotionDetectionVersionFromDevice();
        if (vmdVersion == Axis_VideoMotionDetectionVersion.ExternalMotionDetector)
        {
            return;
        }

        // The flag is set before the switch and cleared again in the default case, so only Vmd3
        // and Vmd4 leave detection enabled with a helper built and initialized.
        m_isMotionDetectionEnabled = true;
        switch (vmdVersion)
        {
            case Axis_VideoMotionDetectionVersion.Vmd3:
                this.m_motionDetectionHelper = new Axis_VMD3_DetectionHelper(conParams, this._vDyzCHW8BgVfNFGJQyOv1zGVxmJ, this._Dx1sF8f83doT9TsPqJX6CAgDhqM);
                break;
            case Axis_VideoMotionDetectionVersion.Vmd4:
                this.m_motionDetectionHelper = new Axis_VMD4_DetectionHelper(conParams, this._vDyzCHW8BgVfNFGJQyOv1zGVxmJ, this._Dx1sF8f83doT9TsPqJX6CAgDhqM);
                break;
            default:
                this.m_isMotionDetectionEnabled = false;
                return;
        }

        this.m_motionDetectionHelper.Initialize();
    }

    private void m_metadataClient_CallStarted(object sender, EventArgs e)
    {
        base._puXd53q0EURusWeRnL3VXoydnKS();
    }

    private void m_metadataClient_CallEnded(object sender, EventArgs e)
    {
        base._NFK5zt0LgNLB3wiQve42KgEU4mE();
    }

    private Axis_VideoMotionDetectionVersion GetVideoMotionDetectionVersionFromDevice()
    {
        string response;
        try
        {
            // Uses the shared static HttpResponseReader, cast to CgiCommandExecutor, to fetch the
            // application list.
            response = CgiRequestExecutor.ExecuteGetRequest((CgiCommandExecutor)ApplicationUriQualifier, conParams, "/axis-cgi/applications/list.cgi");
        }
        catch (Exception ex)
        {
            // Any exception is logged and mapped to ExternalMotionDetector, so OnStart still goes
            // on to base.OnStart.
            Logger.Warn($"Failed to execute \"Get Request\" for Video Motion Detection application list: {ex.Message}");
            return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
        }

        var vmdVersion = MotionDetectionParser2.ParseMotionDetectionVersion(response);
        return vmdVersion;
    }

    #endregion
}
