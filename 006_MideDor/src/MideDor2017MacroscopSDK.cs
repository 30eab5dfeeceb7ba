using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using System.Web;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Video;
using Gardalor.Config;
using Gardalor.IPluginExtensions;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using System.ServiceModel;
using MacroscopSDK;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.InputSignal;

using Gardalor;
using Gardalor.IpDevices.Events;

public class PinetronDevicePlugin : IPlugin
{
    #region Константы
    public const String XSeriesGuid = "A7CCEE9A-3F74-4A05-80B4-75D91CE221FF",
                        Xm3xxxGuid = "746BA61B-FA53-4EF8-BD07-35E8FBDA0E16",
                        PncSeriesGuid = "ECA2D6AB-542C-4E1D-8564-487E1F979504";

    public const String BrandName = "Pinetron";
    #endregion

    public static Dictionary<Guid, String> ModelNames;

    /// <summary>
    /// Runs once before the first use of the type. Dictionary.Add throws on a duplicate key, so
    /// every GUID constant above must be distinct.
    /// </summary>
    static PinetronDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(XSeriesGuid), "X-series");
        ModelNames.Add(new Guid(Xm3xxxGuid), "XM3xxx");
        ModelNames.Add(new Guid(PncSeriesGuid), "PNC-series");

        // Each model is put into the device type registry here, at type initialisation, before
        // Initialize registers anything with the host.
        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        get { return new Guid("0F7B2E74-81D8-4619-B520-7E87E7B299CB"); }
    }

    public String Name
    {
        get { return BrandName; }
    }

    public String PlatformName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The logger is assigned first so that any logging during the three family registrations has a
    /// log manager.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        InitXSeries(host);

        InitXm3xxx(host);

        InitPnc(host);
    }

    private void InitXSeries(IPluginHost host)
    {
        var ip = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex("X70xx", RegexOptions.IgnoreCase),
                    new NetworkCredential("admin", "000000"),
                    default(RegexVerificationFlags));
            },
            DeviceTypeGuid = new Guid(XSeriesGuid)
        };
        // The indexer throws KeyNotFoundException if this GUID was not added in the static
        // constructor.
        ip.DevTypeModelName = ModelNames[ip.DeviceTypeGuid];
        ip.DevTypeBrandName = BrandName;
        ip.Capabilities = (DevType_Capabilities)242L;
        ip.StorageType = DeviceStorageType.Standalone;

        ip.GetCameraService = (conParam, subParams) =>
        {
            var ret = new CameraService(conParam, subParams) { Archive = new ArchiveProvider(conParam) };
            // Live main stream and archive playback each map a stream type to the handler class
            // the camera service creates for it.
            ret.StreamClasses[ChannelStreamTypes.chMain] = typeof(PinetronCamera);
            ret.StreamClasses[(ChannelStreamTypes)128] = typeof(ArchivePlaybackProvider);

            return ret;
        };

        // Settings are pushed to the camera only for H.264 streams; other formats are left as they
        // are. The result is true either way.
        ip.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MPEG4_AVC)
                PinetronCamera.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(ip);

        var mp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(XSeriesGuid),
            StreamFormat = VideoStreamFormats.MPEG4_AVC,
            ConnectionType = (NetworkConnectionTypes)1
        };
        mp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain;
        // Both parameter lists are two-element arrays whose elements are left at their default
        // values.
        mp.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mp.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mp);
    }

    private void InitXm3xxx(IPluginHost host)
    {
        var ip = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex("XM3xxx", RegexOptions.IgnoreCase),
                    new NetworkCredential("admin", "000000"),
                    default(RegexVerificationFlags));
            },
            DeviceTypeGuid = new Guid(Xm3xxxGuid)
        };
        ip.DevTypeModelName = ModelNames[ip.DeviceTypeGuid];
        ip.DevTypeBrandName = BrandName;
        ip.Capabilities = (DevType_Capabilities)242L;
        ip.StorageType = DeviceStorageType.Standalone;

        
        ip.GetCameraService = (conParam, subParams) =>
        {
            // This family uses its own archive fragment provider and archive playback handler,
            // unlike the X-series.
            var ret = new CameraService(conParam, subParams) { Archive = new ArchiveFragmentProvider5(conParam) };
            ret.StreamClasses[ChannelStreamTypes.chMain] = typeof(SubStreamSource2);
            ret.StreamClasses[(ChannelStreamTypes)128] = typeof(XmArchivePlaybackProvider);

            return ret;
        };

        ip.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MPEG4_AVC)
                PinetronCamera.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(ip);

        var mp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Xm3xxxGuid),
            StreamFormat = VideoStreamFormats.MPEG4_AVC,
            ConnectionType = (NetworkConnectionTypes)1
        };
        mp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain;
        mp.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mp.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mp);
    }

    private void InitPnc(IPluginHost host)
    {
        var ip = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex("PIP-I1K", RegexOptions.IgnoreCase),
                    new NetworkCredential("admin", "000000"),
                    default(RegexVerificationFlags));
            },
            DeviceTypeGuid = new Guid(PncSeriesGuid)
        };
        ip.DevTypeModelName = ModelNames[ip.DeviceTypeGuid];
        ip.DevTypeBrandName = BrandName;
        ip.Capabilities = DevType_Capabilities.PortsNetwork |
            DevType_Capabilities.ChannelVideo |
            DevType_Capabilities.ControlReboot |
            DevType_Capabilities.AudioCapabilities;

        ip.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Talkback audio is sent to the camera as G.711 mu-law at 8000 Hz.
        ip.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);

        ip.GetCameraService = (conParam, subParams) =>
        {
            // Alarms for this family come from the camera's digital outputs.
            var ret = new OnvifFrameProvider(conParam, subParams) { AlarmSource = new DigitalOutputsAdapter2(conParam, null) };
            ret.StreamClasses[(ChannelStreamTypes)16] = typeof(TalkbackAudioSender);
            ret.StreamClasses[(ChannelStreamTypes)32] = typeof(OnvifStreamConnection);
            ret.StreamClasses[(ChannelStreamTypes)64] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.chMain] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.chAdd] = typeof(OnvifStreamConnection);
            
            // Sub-stream handlers are added only when two sub-stream parameter sets are given;
            // with one set, only the main, additional and other mapped stream types are served.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.bcChannelCombination_MoniterSub]     = typeof(OnvifStreamConnection);

                ret.StreamClasses[ChannelStreamTypes.chSub] = typeof(OnvifStreamConnection);
            }
            return ret;
        };

        host.RegisterDevType(ip);

        // The same stream type mask is registered for H.264, MJPEG and JPEG, so all three formats
        // are offered for the same streams.
        var ps = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.MPEG4_AVC,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        ps.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(ps);

        var jp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        jp.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(jp);

        var jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        jpeg.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(jpeg);
    }
    #endregion
}

public class NeovizusDevicePlugin : IPlugin
{
    #region Константы

    public const String NeovizusGuid = "DB3673C2-76B9-4260-A950-E211A03A02AB";

    public const String BrandName = "Neovizus";

    #endregion

    public static Dictionary<Guid, String> ModelNames;

    static NeovizusDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(NeovizusGuid), " NVC-i120x, NVC-i130x");

        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        // This plugin's Id is the same GUID as its one device type.
        get { return new Guid(NeovizusGuid); }
    }

    public String Name
    {
        get { return BrandName; }
    }

    public String PlatformName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        InitNvc(host);
    }

    private void InitNvc(IPluginHost host)
    {
        // Discovery matches on the brand name alone, with no model pattern and no credentials, so
        // any ONVIF device reporting this brand is picked up.
        var Dev = new DevType_RegInfo();
        Dev.GetDiscoveryKit = () =>
        {
            return new OnvifDiscoveryKit(
                new Regex(BrandName, RegexOptions.IgnoreCase),
                null,
                null,
                default(RegexVerificationFlags));
        };
        Dev.DeviceTypeGuid = new Guid(NeovizusGuid);
        Dev.DevTypeModelName = ModelNames[Dev.DeviceTypeGuid];
        Dev.DevTypeBrandName = BrandName;
        Dev.Capabilities = DevType_Capabilities.PortsNetwork | DevType_Capabilities.ChannelVideo;

        Dev.GetCameraService = (conParam, subParams) =>
        {
            var ret = new OnvifFrameProvider(conParam, subParams);
            ret.StreamClasses[ChannelStreamTypes.chMain] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.chAdd] = typeof(OnvifStreamConnection);

            // As with the other ONVIF families, the sub stream and the monitor/sub combination are
            // mapped only when two sub-stream parameter sets exist.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.chSub] = typeof(OnvifStreamConnection);
                ret.StreamClasses[ChannelStreamTypes.bcChannelCombination_MoniterSub] = typeof(OnvifStreamConnection);
            }
            return ret;
        };
        host.RegisterDevType(Dev);

        // All three formats declare the same four stream types, matching the handlers mapped in
        // the camera service.
        var Mjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        Mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub | ChannelStreamTypes.chAdd | ChannelStreamTypes.bcChannelCombination_MoniterSub;
        host.RegisterMediaStreamInfo(Mjpeg);

        var Jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        Jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub | ChannelStreamTypes.chAdd | ChannelStreamTypes.bcChannelCombination_MoniterSub;
        host.RegisterMediaStreamInfo(Jpeg);

        var H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(NeovizusGuid),
            StreamFormat = VideoStreamFormats.MPEG4_AVC,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub | ChannelStreamTypes.chAdd | ChannelStreamTypes.bcChannelCombination_MoniterSub;
        host.RegisterMediaStreamInfo(H264);
    }
    #endregion
}

public static class HttpTools
{
    /// <summary>
    /// Reads the camera's config page and pulls the number after "onvif_service_port:". Returns
    /// true only when that number parses as an int; onvifPort is meaningful only then.
    /// </summary>
    public static bool TryGetOnvifPort(NetworkCredential cred, string ip, out int onvifPort)
    {
        onvifPort = -1;

        // An empty or null response means the camera gave no config, so the lookup fails before
        // any parsing.
        var res = HttpHelper.ReadResponseText(cred, $"http://{ip}/cgi-bin/getconfig.cgi?action=onvif", false, true, null, "\r\n", false, 15000);

        if( string.IsNullOrEmpty(res) )
            return false;

        // onvif_service_port: 8565
        var match = Regex.Match(res, "onvif_service_port:\\s*(?<onvifPort>\\d+)");
        // On a failed parse int.TryParse overwrites onvifPort with 0, so the -1 set above does not
        // survive; callers must go by the return value only.
        if (int.TryParse(match.Groups["onvifPort"].Value, out onvifPort) == true)
            return true;

        return false;
    }
}

/// <summary>
/// ONVIF stream connection that replaces the endpoint port with the one the camera reports over
/// HTTP before each connect.
/// </summary>
internal class PortOverrideStream : OnvifStreamConnection
{
    public PortOverrideStream(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternative) : base(conParams, subParams, isAlternative)
    {
    }

    /// <summary>
    /// The port is looked up on every connection attempt, so a camera whose ONVIF port changes is
    /// followed on the next reconnect.
    /// </summary>
    protected override Boolean TryConnect(CancellationToken cancelationToken)
    {
        int newPort;
        // When the config page cannot be read or holds no port, the fixed fallback port is used
        // instead.
        if (!HttpTools.TryGetOnvifPort(Credentials2, conParams.Address, out newPort))
            newPort = 8032;

        // The endpoint port must be set before the base connect runs, since that call connects to
        // Device.IpEndpoint.
        Device.IpEndpoint.Port = newPort;
        return base.TryConnect(cancelationToken);
    }
}

public class Win4NetDevicePlugin : IPlugin
{
    #region Константы

    public const String Win4NetGuid = "39820FE9-5FB3-4339-8764-8FD810CBE29B";

    public const String BrandName = "Win4NET";

    #endregion

    public static Dictionary<Guid, String> ModelNames;

    static Win4NetDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(Win4NetGuid), "Clebo-MD20/MD20IR");

        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        get { return new Guid("DAD22A9F-8775-41CF-B8AD-52F06B9BF3B7"); }
    }

    public String Name
    {
        get { return BrandName; }
    }

    public String PlatformName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        InitWin4Net(host);
    }

    private void InitWin4Net(IPluginHost host)
    {
        // No discovery kit is set for this family.
        var Dev = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid)
        };
        
        Dev.DevTypeModelName = ModelNames[Dev.DeviceTypeGuid];
        Dev.DevTypeBrandName = BrandName;
        Dev.Capabilities = DevType_Capabilities.PortsNetwork | DevType_Capabilities.ChannelVideo;
        
        Dev.GetCameraService = (conParam, subParams) =>
        {
            var ret = new OnvifFrameProvider(conParam, subParams);
            // Streams go through PortOverrideStream so the camera's reported ONVIF port is used
            // instead of the configured one.
            ret.StreamClasses[ChannelStreamTypes.chMain] = typeof(PortOverrideStream);
            
            // The sub stream is mapped only when two sub-stream parameter sets are given.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.chSub] = typeof(PortOverrideStream);
            }
            return ret;
        };
        host.RegisterDevType(Dev);

        var H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.MPEG4_AVC,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        // Only main and sub are declared for each format, matching the two stream types the camera
        // service can map.
        H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub;
        host.RegisterMediaStreamInfo(H264);

        var Mjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        Mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub;
        host.RegisterMediaStreamInfo(Mjpeg);

        var Jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Win4NetGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Ip4_Udp_Rtp
        };
        Jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.chMain | ChannelStreamTypes.chSub;
        host.RegisterMediaStreamInfo(Jpeg);
    }
    #endregion
}
