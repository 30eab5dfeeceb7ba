using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using System;
using System.Collections.Generic;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
// The 9070's drivers, named nowhere under these names, joined to the built classes doing their work
// (its MJPEG = the Aviosys /ipcam/mjpeg.cgi stream, as MjpegCamera.2.cs repeats it; its UDP JPEG = the built
// /udpvideo.cgi stream of the same packets, as UdpJpegStream.cs repeats it).
using MjpegCamera = MideDor.DevCon.Aviosys.Basic.Parser.HttpMjpegSubStream;
using UdpJpegStream = UdpVideoStream;

/// <summary>
/// Registers the five device models of one brand with the plugin host. Each model has a device type
/// entry and one or more media stream entries, linked by the same GUID.
/// </summary>
public class AviosysDevicePlugin : IPlugin {
    public const string Model9070Guid = "37D98740-D9D4-4dcc-92D3-53BD70BE4A8A";
    public const string Model9060Guid = "2DBDC35E-093A-4636-816B-8E7ABA152867";
    public const string Model9100Guid = "E4455837-EF50-4a2e-A96E-9DB3FA99B253";
    public const string Model9360Guid = "782C2BA0-D69F-4969-8C38-CDF44F2F9594";
    public const string Model9212Guid = "E380CB6A-A887-4923-8BCC-A3B9FCF465FF";
    public const string BrandName = "Aviosys";
    /// <summary>
    /// Filled in the static constructor, so it is ready before any Register method looks up a name.
    /// A GUID missing from it would throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    private void RegisterModel9212(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo();
        c.DeviceTypeGuid = new Guid(Model9212Guid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.DigitalInputs;
        // The same alarm reader type serves both the alarm and the video sub-stream for this
        // model. AlarmSource drives its digital outputs.
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) => {
            CameraService f = new CameraService(conParam, subParams);
            f.DigitalOutputsController = new IpPowerDigitalOutputs(conParam);
            f.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs.IpPowerAlarmSubStream);
            f.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs.IpPowerAlarmSubStream);
            return f;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo e = new MediaStream_RegInfo();
        e.DeviceTypeGuid = new Guid(Model9212Guid);
        e.StreamFormat = VideoStreamFormats.MJPEG;
        e.ConnectionType = NetworkConnectionTypes.HTTP;
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.IO;
        b.RegisterMediaStreamInfo(e);
    }

    private void RegisterModel9100(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo();
        // Discovery accepts any device whose text matches the brand name, ignoring case. The three
        // models that use this kit share the same matching rule.
        c.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        c.DeviceTypeGuid = new Guid(Model9100Guid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.Video;
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) => {
            CameraService f = new CameraService(conParam, subParams);
            // Only subParams[0] is checked, so the array must have at least one element. Any other
            // format leaves the video sub-stream type unset.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                f.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(FrameStreamReader3);
            return f;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo e = new MediaStream_RegInfo();
        e.DeviceTypeGuid = new Guid(Model9100Guid);
        e.StreamFormat = VideoStreamFormats.MJPEG;
        e.ConnectionType = NetworkConnectionTypes.HTTP;
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        b.RegisterMediaStreamInfo(e);
    }

    private void RegisterModel9060(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo();
        c.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        c.DeviceTypeGuid = new Guid(Model9060Guid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.IsCamera;
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) => {
            CameraService f = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                f.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegCameraStream2);
            return f;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo e = new MediaStream_RegInfo();
        e.DeviceTypeGuid = new Guid(Model9060Guid);
        e.StreamFormat = VideoStreamFormats.MJPEG;
        e.ConnectionType = NetworkConnectionTypes.HTTP;
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        // Both parameter arrays are allocated with two null elements and are not filled here.
        e.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        e.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(e);
    }

    private void RegisterModel9070(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo();
        c.GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); };
        c.DeviceTypeGuid = new Guid(Model9070Guid);
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.IsCamera;
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) => {
            CameraService m = new CameraService(conParam, subParams);
            // HTTP_MJPEG and UDP_JPEG each get their own reader. These match the two media stream
            // entries registered below.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                m.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegCamera);
            else if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
                m.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(UdpJpegStream);
            return m;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo e = new MediaStream_RegInfo();
        e.DeviceTypeGuid = new Guid(Model9070Guid);
        e.StreamFormat = VideoStreamFormats.MJPEG;
        e.ConnectionType = NetworkConnectionTypes.HTTP;
        e.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        e.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        e.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(e);

        MediaStream_RegInfo f = new MediaStream_RegInfo();
        f.DeviceTypeGuid = new Guid(Model9070Guid);
        // This UDP_JPEG stream is still registered with the HTTP connection type, the same as the
        // MJPEG entry.
        f.StreamFormat = VideoStreamFormats.JPEG;
        f.ConnectionType = NetworkConnectionTypes.HTTP;
        f.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        f.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        f.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(f);
    }

    private void RegisterModel9360(IPluginHost b) {
        DevType_RegInfo c = new DevType_RegInfo {
            GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); },
            DeviceTypeGuid = new Guid(Model9360Guid)
        };
        c.DevTypeModelName = ModelNames[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        // The only model registered as a relay controller, but it still provides a UDP_JPEG video
        // reader.
        c.Capabilities = DevType_Capabilities.DigitalOutputs;
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) => {
            CameraService f = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
                f.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(VideoDataReader);
            return f;
        };
        b.RegisterDevType(c);

        MediaStream_RegInfo x = new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid(Model9360Guid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.HTTP
        };
        x.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        MediaStream_RegInfo e = x;
        b.RegisterMediaStreamInfo(e);
    }

    /// <summary>
    /// The plugin's identity. A new Guid is built on each get, but the value never changes.
    /// </summary>
    public Guid Id {
        get { return new Guid("FBF00883-4E9A-4d40-A298-98FCA3E1AC3A"); }
    }

    public string Name {
        get { return BrandName; }
    }

    public string FullName {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The camera log manager is set before any model is registered, so everything created during
    /// registration has it.
    /// </summary>
    public void Initialize(IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterModel9100(host);
        RegisterModel9060(host);
        RegisterModel9070(host);
        RegisterModel9360(host);
        RegisterModel9212(host);
    }

    static AviosysDevicePlugin() {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Model9070Guid), "9070");
        ModelNames.Add(new Guid(Model9060Guid), "9060");
        ModelNames.Add(new Guid(Model9100Guid), "9100");
        ModelNames.Add(new Guid(Model9212Guid), "9212");
        ModelNames.Add(new Guid(Model9360Guid), "9360");
        // Each model is registered with DeviceTypeRegistry once per AppDomain, when the type is
        // first used, before Initialize runs.
        foreach (Guid c in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(c, ModelNames[c]);
    }
}
