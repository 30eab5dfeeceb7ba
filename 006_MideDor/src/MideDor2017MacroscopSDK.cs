/*
 * Registers three device types with the video host. A static constructor fills a table that maps
 * each type GUID to a model name and registers each model. Initialize then hands the host's log
 * manager to the logger and calls the three per-series setup methods in turn. Each setup method
 * builds a device-type registration with a discovery factory, capability flags and a factory that
 * creates the per-connection service with a class chosen for each stream type. It then registers
 * one or more media-stream descriptions under the same GUID.
 */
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
using ArchiveFragmentProvider5 = ArchiveProvider;
using XmArchivePlaybackProvider = PinetronXm30ArchivePlaybackProvider;

/// <summary>
/// Implements IPlugin; all registration work happens in Initialize and in the static constructor.
/// </summary>
public class PinetronDevicePlugin : IPlugin
{
    #region Константы
    /// <summary>
    /// These GUID strings are parsed with new Guid in several places, and they must stay distinct
    /// because ModelNames.Add throws on a duplicate key.
    /// </summary>
    public const String XSeriesGuid = "A7CCEE9A-3F74-4A05-80B4-75D91CE221FF",
                        Xm3xxxGuid = "746BA61B-FA53-4EF8-BD07-35E8FBDA0E16",
                        PncSeriesGuid = "ECA2D6AB-542C-4E1D-8564-487E1F979504";

    public const String BrandName = "Pinetron";
    #endregion

    /// <summary>
    /// Maps each device-type GUID to its model name. The Init methods read it with the indexer,
    /// which throws KeyNotFoundException for any GUID not added in the static constructor.
    /// </summary>
    public static Dictionary<Guid, String> ModelNames;

    /// <summary>
    /// Runs before the first use of any static member or instance, so ModelNames is filled and the
    /// models are registered before Initialize looks them up.
    /// </summary>
    static PinetronDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, String>();
        ModelNames.Add(new Guid(XSeriesGuid), "X-series");
        ModelNames.Add(new Guid(Xm3xxxGuid), "XM3xxx");
        ModelNames.Add(new Guid(PncSeriesGuid), "PNC-series");

        foreach (var guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    /// <summary>
    /// A new Guid is built on every read, but always from the same literal, so callers comparing by
    /// value see one stable identity.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("88F24161-B55B-4B97-ADFB-8B17EE208479"); }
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
        // The host's logger is set before any device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        // The series are set up in a fixed order: X-series, XM3xxx, then PNC. Each one registers
        // its device type before its media streams.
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
                // A fresh kit is built each time this factory is invoked. Both regular expressions
                // ignore case, and the model pattern is the only argument that differs between the
                // three series.
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex("X70xx", RegexOptions.IgnoreCase),
                    new NetworkCredential("admin", "000000"),
                    default(RegexVerificationFlags));
            },
            DeviceTypeGuid = new Guid(XSeriesGuid)
        };
        // This must follow the DeviceTypeGuid assignment in the initializer, because the model
        // name is looked up by that GUID.
        ip.DevTypeModelName = ModelNames[ip.DeviceTypeGuid];
        ip.DevTypeBrandName = BrandName;
        // The capability flags come from a raw numeric cast rather than named members, and the
        // XM3xxx series uses the same value.
        ip.Capabilities = (DevType_Capabilities)242L;
        ip.StorageType = DeviceStorageType.DVR;

        // Builds a CameraService per connection with its own archive provider for that connection.
        // It then maps the primary live stream and the primary archive stream to the classes that
        // serve them.
        ip.GetCameraService = (conParam, subParams) =>
        {
            var ret = new CameraService(conParam, subParams) { ArchiveProvider = new ArchiveProvider(conParam) };
            ret.StreamClasses[ChannelStreamTypes.Primary] = typeof(PinetronCamera);
            ret.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchivePlaybackProvider);

            return ret;
        };

        // Device settings are pushed only when the requested format is H264. For any other format
        // nothing is sent, and the delegate returns true in every case.
        ip.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.H264)
                PinetronCamera.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(ip);

        // Declares one H264 media stream for this device type that supports only the primary
        // stream type.
        var mp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(XSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = (NetworkConnectionTypes)1
        };
        mp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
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
        ip.StorageType = DeviceStorageType.DVR;

        
        // Differs from the X-series factory only in the live-stream and archive-playback classes.
        // ArchiveFragmentProvider5 is an alias of ArchiveProvider, so both series use the same
        // archive provider type.
        ip.GetCameraService = (conParam, subParams) =>
        {
            var ret = new CameraService(conParam, subParams) { ArchiveProvider = new ArchiveFragmentProvider5(conParam) };
            ret.StreamClasses[ChannelStreamTypes.Primary] = typeof(SubStreamSource2);
            ret.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(XmArchivePlaybackProvider);

            return ret;
        };

        // Same as the X-series settings logic, including the unconditional true result.
        ip.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.H264)
                PinetronCamera.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(ip);

        var mp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Xm3xxxGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = (NetworkConnectionTypes)1
        };
        mp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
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
        // Unlike the other two series, the capabilities here are named flags, and audio output is
        // backed by the codec assigned below.
        ip.Capabilities = DevType_Capabilities.ExternalNetworkPorts |
            DevType_Capabilities.Video |
            DevType_Capabilities.ForceEnablingOfRebootPowerOffDeviceFunctions |
            DevType_Capabilities.Audio;

        // A single default external network port descriptor, taken from the port catalog.
        ip.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // G.711 µ-law output codec; 8000 is that codec's standard sample rate.
        ip.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);

        ip.GetCameraService = (conParam, subParams) =>
        {
            // Uses the generic ONVIF frame provider with a digital-outputs alarm source created
            // for this connection; the adapter's second argument is passed as null.
            var ret = new OnvifFrameProvider(conParam, subParams) { AlarmSource = new DigitalOutputsAdapter2(conParam, null) };
            // Stream-type keys cast from raw numbers sit alongside named members. The key cast
            // from 16 gets the talkback audio sender, and every other key shares the ONVIF stream
            // connection class.
            ret.StreamClasses[(ChannelStreamTypes)16] = typeof(TalkbackAudioSender);
            ret.StreamClasses[(ChannelStreamTypes)32] = typeof(OnvifStreamConnection);
            ret.StreamClasses[(ChannelStreamTypes)64] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.Primary] = typeof(OnvifStreamConnection);
            ret.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(OnvifStreamConnection);
            
            // The extra live and extra archive streams are mapped only when exactly two substream
            // parameter sets are supplied. With one, or with more than two, those stream types get
            // no class.
            if (subParams.Length == 2)
            {
                ret.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]     = typeof(OnvifStreamConnection);

                ret.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(OnvifStreamConnection);
            }
            return ret;
        };

        host.RegisterDevType(ip);

        // Three media-stream descriptions follow: H264, MJPEG and JPEG. All use RTSP/RTP over UDP
        // and the same raw stream-type mask, so the device type offers each format for the same
        // set of stream types.
        var ps = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        ps.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(ps);

        var jp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        jp.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(jp);

        var jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PncSeriesGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp
        };
        jpeg.Capabilities.SupportedStreamTypes = (ChannelStreamTypes)127;
        host.RegisterMediaStreamInfo(jpeg);
    }
    #endregion
}
