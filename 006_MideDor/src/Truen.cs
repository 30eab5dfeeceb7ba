/*
 * Controls pan, tilt, zoom, focus and presets of a camera by sending HTTP GET commands to its
 * httpapi/SendPTZ endpoint, and registers the camera type and its H264 stream with the plugin
 * host. Single commands go out through CameraHttpClient3.SendRequest. Continuous moves share one
 * background request object, which is created on the first continuous call. After that, only its
 * command is replaced under a lock, until Stop or CleanUp disposes it. CameraPlugin2 wires the
 * controller, the motion polling stream and the H264 stream provider into a CameraService that a
 * factory delegate builds.
 */
using System;
using System.Collections.Generic;
using Basic;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Network;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Toshiba.Basic.Parser;

public class TruenCameraPtzControl : PtzControllerBase
{
    /// <summary>
    /// Handle of the running continuous request, or null when none is active. Each continuous
    /// method tests it to decide whether to start a new request or update the existing one.
    /// </summary>
    private IDisposable m_sender;
    /// <summary>
    /// Request object shared with the running sender. Its currentCommandStaking is written only
    /// while holding a lock on its CriticalSection.
    /// </summary>
    private PresetRequest m_cSender;


    public TruenCameraPtzControl(string ip, string userName, string password)
        : base(ip, userName, password)
    {
        SetZoomSpeedFormulaCoef(20);
    }

    #region IPtzControl Members

    /// <summary>
    /// Declares zoom, auto and manual focus, continuous zoom and focus, a home position and step
    /// moves in every pan/tilt direction.
    /// </summary>
    public override void Reinitialization()
    {
        Capabilities.ZoomSupports = Capabilities.AutoFocusSupports = Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.HomePositionSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.All;

    }

    public override void CleanUp()
    {
        if (m_sender != null)
        {
            m_sender.Dispose();
            m_sender = null;
        }
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    /// <summary>
    /// PresetNumber is used as an index into PresetNames, and the stored name, not the number, is
    /// sent as PTZ_PRESETGOTO; an index outside the array throws. BaseUrl is joined directly before
    /// httpapi, so it must end with a slash.
    /// </summary>
    public override void SetPresetPosition(int PresetNumber)
    {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", BaseUrl, PresetNames[PresetNumber]));
    }

    public override void MoveToHome()
    {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", BaseUrl));
    }

    /// <summary>
    /// The continuous sender is disposed and cleared first, so the next continuous call starts a
    /// fresh one. After that, an explicit stop command is sent.
    /// </summary>
    public override void Stop()
    {
        if (m_sender != null)
        {
            m_sender.Dispose();
            m_sender = null;
        }
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", BaseUrl));
    }

    /// <summary>
    /// Sends, as one request, the same command that a continuous pan or tilt would use.
    /// </summary>
    public override void StepMove(int PanK, int TiltK)
    {
        string[] cgi = GetStepMoveCgi(PanK, TiltK);
        CameraHttpClient3.SendRequest(Credentials, cgi[0]);
    }

    /// <summary>
    /// The first call starts an asynchronous request with the command. While that request runs,
    /// later calls only swap in the new command, so a change of direction does not start a second
    /// request. Zoom and focus use the same sender, so switching from panning to zooming also only
    /// replaces the command.
    /// </summary>
    protected override void MoveContinuous(int PanK, int TiltK)
    {
        string[] cgi = GetStepMoveCgi(PanK, TiltK);

        if (m_sender == null)
        {
            m_cSender = new PresetRequest(Credentials, cgi);
            m_sender = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(m_cSender);
        }
        else
        {
            lock (m_cSender.CriticalSection)
            {
                m_cSender.currentCommandStaking = cgi;
            }
        }
    }

    protected override void ZoomInContinuous(int ZoomK)
    {
        string[] cgi = GetZoomCgi(ZoomK, ZoomAction.Tele);

        if (m_sender == null)
        {
            m_cSender = new PresetRequest(Credentials, cgi);
            m_sender = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(m_cSender);
        }
        else
        {
            lock (m_cSender.CriticalSection)
            {
                m_cSender.currentCommandStaking = cgi;
            }
        }
    }

    protected override void ZoomOutContinuous(int ZoomK)
    {
        string[] cgi = GetZoomCgi(ZoomK, ZoomAction.Wide);

        if (m_sender == null)
        {
            m_cSender = new PresetRequest(Credentials, cgi);
            m_sender = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(m_cSender);
        }
        else
        {
            lock (m_cSender.CriticalSection)
            {
                m_cSender.currentCommandStaking = cgi;
            }
        }
    }

    public override void SetAutoFocus()
    {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", BaseUrl));
    }

    protected override void FocusFarContinuous(int FocusK)
    {
        string[] cgi = GetFocusCgi(FocusK, PtzAction.FocusFar);

        if (m_sender == null)
        {
            m_cSender = new PresetRequest(Credentials, cgi);
            m_sender = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(m_cSender);
        }
        else
        {
            lock (m_cSender.CriticalSection)
            {
                m_cSender.currentCommandStaking = cgi;
            }
        }
    }

    protected override void FocusNearContinuous(int FocusK)
    {
        string[] cgi = GetFocusCgi(FocusK, PtzAction.FocusNear);

        if (m_sender == null)
        {
            m_cSender = new PresetRequest(Credentials, cgi);
            m_sender = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(m_cSender);
        }
        else
        {
            lock (m_cSender.CriticalSection)
            {
                m_cSender.currentCommandStaking = cgi;
            }
        }
    }

    /// <summary>
    /// Speed is (10 + |K|) / 11 in integer arithmetic: inputs 1 to 11 give 1, 12 gives 2 and 100
    /// gives 10. Positive pan means right and positive tilt means up. For PanK 50 and TiltK -5, the
    /// command is rightdown,5,1.
    /// </summary>
    private string[] GetStepMoveCgi(int PanK, int TiltK)
    {
        int absPan = 0;
        int absTilt = 0;

        if (PanK != 0)
        {
            absPan = (10 + Math.Abs(PanK)) / 11;
        }
        if (TiltK != 0)
        {
            absTilt = (10 + Math.Abs(TiltK)) / 11;
        }

        // When both inputs are zero, no branch matches and the single element stays null.
        string[] a_sRes = new string[1];

        if (PanK > 0 && TiltK > 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", BaseUrl, absPan, absTilt);
        }
        else if (PanK > 0 && TiltK < 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", BaseUrl, absPan, absTilt);
        }
        else if (PanK < 0 && TiltK > 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", BaseUrl, absPan, absTilt);
        }
        else if (PanK < 0 && TiltK < 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", BaseUrl, absPan, absTilt);
        }
        else if (PanK > 0 && TiltK == 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", BaseUrl, absPan);
        }
        else if (PanK < 0 && TiltK == 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", BaseUrl, absPan);
        }
        else if (PanK == 0 && TiltK > 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", BaseUrl, absTilt);
        }
        else if (PanK == 0 && TiltK < 0)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", BaseUrl, absTilt);
        }

        return a_sRes;
    }

    /// <summary>
    /// Uses the same speed scaling as step moves. Any action other than Tele produces zoomout.
    /// </summary>
    private string[] GetZoomCgi(int ZoomK, ZoomAction a_enAction)
    {
        int absVal = (10 + Math.Abs(ZoomK)) / 11;

        string[] a_sRes = new string[1];
        if (a_enAction == ZoomAction.Tele)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", BaseUrl, absVal);
        }
        else
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", BaseUrl, absVal);
        }

        return a_sRes;
    }

    /// <summary>
    /// Uses the speed scaling of GetStepMoveCgi. Any action other than FocusNear produces focusfar.
    /// </summary>
    private string[] GetFocusCgi(int FocusK, PtzAction a_enAction)
    {
        int absVal = (10 + Math.Abs(FocusK)) / 11;

        string[] a_sRes = new string[1];
        if (a_enAction == PtzAction.FocusNear)
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", BaseUrl, absVal);
        }
        else
        {
            a_sRes[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", BaseUrl, absVal);
        }

        return a_sRes;
    }

    #endregion
}

public class CameraPlugin2 : IPlugin
{
    public const string MacroscopDevTypeGUID = "B39736F4-A22E-4807-8EC0-F186BEDA9DF9";
    public const string PlugInDisplayName = "Truen";

    /// <summary>
    /// Filled by the static constructor and read again during registration, so its key must equal
    /// the device type GUID constant.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Runs once, before the type is first used, and registers every entry of ModelNames with
    /// DeviceTypeRegistry.
    /// </summary>
    static CameraPlugin2()
    {
        ModelNames.Add(new Guid(MacroscopDevTypeGUID), "TCAM-(xxx, xxxx)");
        foreach (Guid guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    public Guid Id
    {
        get
        {
            return new Guid("DE3465FE-3042-4979-8CBB-55C3FE3B4BAE");
        }
    }

    public string Name
    {
        get
        {
            return PlugInDisplayName;
        }
    }

    public string Vendor
    {
        get
        {
            return "Macroscop";
        }
    }

    #region IPlugin Members

    /// <summary>
    /// Sets the log facade from the host first, then registers the device type and its stream
    /// description.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        DevTypeRegistration(host);
    }

    #endregion

    #region Add devices type

    private void DevTypeRegistration(IPluginHost host)
    {
        DevType_RegInfo IpCamDevInfo = new DevType_RegInfo();
        IpCamDevInfo.DeviceTypeGuid = new Guid(MacroscopDevTypeGUID);
        IpCamDevInfo.DevTypeModelName = ModelNames[IpCamDevInfo.DeviceTypeGuid];
        IpCamDevInfo.DevTypeBrandName = PlugInDisplayName;
        // Set specified capabilities
        IpCamDevInfo.Capabilities = DevType_Capabilities.WebInterfaceSupported |
                DevType_Capabilities.Ptz | DevType_Capabilities.DeviceParamsSupport;
        IpCamDevInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor

        };

        // Factory that the host calls for each camera. Motion detection always uses
        // MotionEventStream2, while the primary and extra streams get UnicStreamProvider only when
        // the first sub-stream is H264. subParams must therefore hold at least one element.
        IpCamDevInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService aTruen = new CameraService(conParam, subParams);
            // The PTZ controller receives the whole address string as its ip argument.
            aTruen.PtzController = new TruenCameraPtzControl(conParam.Address, conParam.Login, conParam.Password);
            aTruen.StreamClasses[ChannelStreamTypes.MotionDetector] = typeof(MotionEventStream2);

            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                aTruen.StreamClasses[ChannelStreamTypes.Primary] = typeof(UnicStreamProvider);
                aTruen.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(UnicStreamProvider);
            }
            return aTruen;
        };

        // Pushes settings to the camera only for H264 sub-streams, and reports success in every
        // case.
        IpCamDevInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
            {
                if (subParams.StreamFormat == VideoStreamFormats.H264)
                {
                    UnicStreamProvider.SetCameraSettings(conParams, subParams);
                }

                return true;
            };

        host.RegisterDevType(IpCamDevInfo);


        // Describes one H264-over-TCP stream format that can serve primary, extra and
        // motion-detector streams.
        MediaStream_RegInfo MjpegStreamSupportType = new MediaStream_RegInfo();

        MjpegStreamSupportType.DeviceTypeGuid = new Guid(MacroscopDevTypeGUID);
        MjpegStreamSupportType.StreamFormat = VideoStreamFormats.H264;
        MjpegStreamSupportType.ConnectionType = NetworkConnectionTypes.TCP;
        MjpegStreamSupportType.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.MotionDetector;
        MjpegStreamSupportType.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        // Two entries: the first allows resolution, frame rate and compression, and the second
        // allows compression only.
        MjpegStreamSupportType.Capabilities.SupportedDeviceParameters = new DeviceParameters[]
            {
                (DeviceParameters.MacroscopMpeg4_Resolution | DeviceParameters.MacroscopMpeg4_FrameRate | DeviceParameters.MacroscopMpeg4_CompressionRate),
                DeviceParameters.MacroscopMpeg4_CompressionRate };
        host.RegisterMediaStreamInfo(MjpegStreamSupportType);
    }

    #endregion

}
