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
