/*
 * Drives a PTZ camera through a single control CGI and registers the device type with the plugin
 * host. PtzController5 turns each move, zoom, focus, preset and stop request into an action code
 * from PtzActionCommands, and SendPtzCommand sends it as one GET request. SanetronPlugin fills its
 * model table in a static constructor. On Initialize it describes the device type and gives the
 * host a factory that builds a CameraService with PtzController5 and RTSP stream classes, then
 * registers the media stream format.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Control;
using Gardalor.IpDevices;
using Basic.Device.Ptz.Enums;

class PtzController5: PtzControllerBase
{
    /// <summary>
    /// Declares all pan/tilt directions, zoom and focus as supported and asks InitPresetNames for
    /// 20 presets, whose names GetPresetsNames returns.
    /// </summary>
    public override void Reinitialization()
    {
        Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.All;
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.ManualFocusSupports = true;

        InitPresetNames(20);
    }

    public PtzController5(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    { }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

   public override void SetPresetPosition(int b)
   {
       // The camera receives b + 1, so b = 0 sends PTZCTRL.no=1 along with the CallPreset action
       // code.
       var presetParam = string.Format("&PTZCTRL.no={0}", b + 1);
       var presetRequest = PtzActionCommands[PtzAction.CallPreset];
       SendPtzCommand(presetRequest, presetParam);       
   }

    /// <summary>
    /// Maps each action to the value sent as PTZCTRL.action. Looking up an action that is not
    /// listed throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<PtzAction, string> PtzActionCommands = new Dictionary<PtzAction, string>()
    {
        {PtzAction.StopMove, "0"},
        {PtzAction.MoveUp, "2"},
        {PtzAction.MoveDown, "3"},
        {PtzAction.MoveLeft, "4"},
        {PtzAction.MoveRight, "5"},
        {PtzAction.MoveLeftUp, "6"},
        {PtzAction.MoveRightUp, "7"},
        {PtzAction.MoveLeftDown, "8"},
        {PtzAction.MoveRightDown, "9"},
        {PtzAction.CallPreset, "11"},
        {PtzAction.ZoomIn, "13"},
        {PtzAction.ZoomOut, "14"},
        {PtzAction.FocusNear, "15"},
        {PtzAction.FocusFar, "16"},
    };


    protected override void MoveContinuous(int b, int c)
    {
        // The direction comes from PtzCommandHelper.GetPtzAction. The request carries one speed,
        // so the larger magnitude of pan and tilt is sent; for example, b = -3 and c = 5 gives
        // speed 5.
        PtzAction action = PtzCommandHelper.GetPtzAction(b, c);

        int panSpeed = Math.Abs(b);
        int tiltSpeed = Math.Abs(c);
        int maxSpeed = Math.Max(panSpeed, tiltSpeed);
        
        var speedCommand = string.Format("&PTZCTRL.speed={0}", maxSpeed);
        var ptzActionNum = PtzActionCommands[action];

        SendPtzCommand(ptzActionNum, speedCommand);
    }

    protected override void ZoomInContinuous(int b)
    {
        // Zoom and focus requests send only the action code, with no speed parameter.
        var zoomInCmd = PtzActionCommands[PtzAction.ZoomIn];
        SendPtzCommand(zoomInCmd);
    }

    protected override void ZoomOutContinuous(int b)
    {
        var zoomOutCmd = PtzActionCommands[PtzAction.ZoomOut];
        SendPtzCommand(zoomOutCmd);
    }

    protected override void FocusNearContinuous(int b)
    {
        var focusInCmd = PtzActionCommands[PtzAction.FocusNear];
        SendPtzCommand(focusInCmd);
    }

    protected override void FocusFarContinuous(int b)
    {
        var focusOutCmd = PtzActionCommands[PtzAction.FocusFar];
        SendPtzCommand(focusOutCmd);
    }

    public override void Stop()
    {
        var haltCmd = PtzActionCommands[PtzAction.StopMove];
        SendPtzCommand(haltCmd);
    }

    private void SendPtzCommand(string ptzAction, string parameterString = "")
    {
        // parameterString is appended as is, so it must start with "&". For example, Stop produces
        // "/cgi-bin/control.cgi?action=update&group=PTZCTRL&channel=0&PTZCTRL.action=0".
        string uri = @"/cgi-bin/control.cgi?action=update&group=PTZCTRL&channel=0" + String.Format("&PTZCTRL.action={0}", ptzAction) + String.Format("{0}", parameterString);
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, uri);
    }       
}

public class SanetronPlugin : Gardalor.IPlugin
{
    public const string DeviceTypeGuidString = "954C2ED1-C5B2-4956-90B0-0D3B4FEF4324"; //SN-NH6RC130H
    public const string BrandName = "SANETRON";

    public static Dictionary<Guid, String> ModelNames;

    /// <summary>
    /// Runs before any static member is used, so ModelNames is filled and each model is registered
    /// with DeviceTypeRegistry before RegisterDevice reads the table.
    /// </summary>
    static SanetronPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidString), "SN-NH6RC130H");

        foreach (var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    public Guid Id
    {
        // Builds a new Guid on each call, always with the same value.
        get { return new Guid("D918EA1A-BB63-4DF6-BD83-D1E840C2CDA2"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }
    /// <summary>
    /// Host entry point; all registration happens in RegisterDevice.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterDevice(host);
    }

    static void RegisterDevice(Gardalor.IPluginHost b)
    {
        var devTypeRegInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();

        devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;

        devTypeRegInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Zoom
            | Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz
            | Gardalor.IpDevices.Registration.DevType_Capabilities.Substreams;

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        // The host calls this factory to build a camera service. Each service gets its own
        // PtzController5, and the Primary and Tv streams use SeeComSnpRtspStream.
        devTypeRegInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var service = new Gardalor.IpDevices.Registration.CameraService(conParam, subParams);
                service.PtzController = new PtzController5(conParam);
                service.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(SeeComSnpRtspStream);
                service.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Tv] = typeof (SeeComSnpRtspStream);
                // Additional1 and Additional2 are mapped only when exactly two substream parameter
                // sets are passed; with any other count they stay unmapped.
                if (subParams.Length == 2)
                {
                    service.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Additional1] = typeof(SeeComSnpRtspStream);                        
                    service.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Additional2] = typeof(SeeComSnpRtspStream);
                }
                return service;
            };

        b.RegisterDevType(devTypeRegInfo);

        // This entry uses the same device type GUID as the registration above. It declares the
        // JPEGMpeg4 format, TCP or UDP transport and all stream types.
        var mediaRegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidString),
            StreamFormat = Gardalor.Config.VideoStreamFormats.JPEGMpeg4,

            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Tcp
                | Gardalor.IpDevices.Registration.NetworkConnectionTypes.Udp,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.All
            }
        };

        b.RegisterMediaStreamInfo(mediaRegInfo);
    }
}
