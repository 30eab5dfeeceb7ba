/*
 * Registers two device types with the plugin host, each with its model name, capabilities, network
 * ports, camera-service factory and supported stream formats. The static constructor builds the
 * control-port descriptor and the GUID-to-model map, and registers both models with
 * DeviceTypeRegistry before any member of the plugin is used. Initialize runs the AD series setup,
 * shared through ADSeriesCommon, and then the ATN setup. Each camera-service factory maps channel
 * stream types to the provider classes the host will create, and adds extra-stream providers only
 * when exactly two sub-stream parameter sets are passed.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.AxyCam.Models.Alarm;
using MideDor.DevCon.AxyCam.Models.ATN_Series.Detection;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class AxyCamPlugin : IPlugin
{
    #region ManEigenschaften

    public Guid Id
    {
        get { return new Guid("D39E0594-B487-4F7E-9B32-132CFA7CA828"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Brirarel"; }
    }

    #endregion ManEigenschaften

    #region Init

    /// <summary>
    /// Both register methods index ModelNamesByGuid, which the static constructor has already
    /// filled by the time this runs.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterADSeries(host);
        RegisterATNSeries(host);
    }

    private void RegisterADSeries(IPluginHost host)
    {
        var deviceTypeGuid = new Guid(AdSeriesGuid);
        // The model-name lookup cannot miss here, because the static constructor adds the AD
        // series GUID to the map.
        ADSeriesCommon.RegisterDeviceType(host, deviceTypeGuid, ModelNamesByGuid[deviceTypeGuid], BrandName);
    }


    private void RegisterATNSeries(IPluginHost host)
    {
        var deviceTypeGuid = new Guid(AtnSeriesGuid);
        {
            // The ATN device type pairs the default port with the fixed control-port descriptor
            // and declares the discovery, network-parameter and credential capabilities.
            var devTypeRegInfo = new DevType_RegInfo
            {
                DeviceTypeGuid = deviceTypeGuid,
                DevTypeModelName = ModelNamesByGuid[deviceTypeGuid],
                DevTypeBrandName = BrandName,
                Capabilities =
                    DevType_Capabilities.Can_SetNetParam |
                    DevType_Capabilities.ExternalNetworkPorts |
                    DevType_Capabilities.Discovery |
                    DevType_Capabilities.Can_SetUserNameAndPass,

                ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    FixedDescriptor,
                },

                GetCameraService =
                    (conParam, subParams) =>
                    {
                        // The motion-detection stream and the primary stream get a provider for
                        // every parameter set the factory receives.
                        var cameraService = new CameraService(conParam, subParams);

                        // Stream functions
                        cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AxyCamAtnSeriesDetectionSubStream);
                        cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspAudioStream);
                        // The extra stream is mapped only when exactly two sub-stream parameter
                        // sets are passed; with any other count, only the primary and detection
                        // streams have providers.
                        if (subParams.Length == 2)
                        {
                            cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspAudioStream);
                        }

                        return cameraService;
                    },
            };

            host.RegisterDevType(devTypeRegInfo);
        }
        {
            // The ATN media registration declares H264 only, for the primary and extra streams.
            var tmp = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(AtnSeriesGuid),
                StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.IP,
                Capabilities =
                {
                    SupportedStreamTypes =
                        ChannelStreamTypes.Primary |
                        ChannelStreamTypes.ExtraStream,
                },
            };

            host.RegisterMediaStreamInfo(tmp);
        }
    }

    #endregion

    public const string AdSeriesGuid = "3295B695-2D85-497C-AAE0-C6B61A90D662";
    public const string AtnSeriesGuid = "695240F5-70C0-46CB-8176-3FA49B21B242";
    public const string BrandName = "AxyCam";
    /// <summary>
    /// Has the same port key and default as ADSeriesCommon.TcpPortDescriptor and differs only in
    /// its name and comment keys.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor FixedDescriptor;
    /// <summary>
    /// Filled once by the static constructor with one entry per series, and indexed by GUID in both
    /// register methods.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    static AxyCamPlugin()
    {
        FixedDescriptor = new ExternalNetworkPortDescriptor(
            portKey: BvtProtocolClient.ControlPortKey,
            defaultPortValue: BvtProtocolClient.ControlPortKey,
            nameKey: "OmnyControlPortName",
            commentKey: "OmnyControlPortComment",
            portType: NetworkPortType.Tcp,
            protocolType: System.Net.Sockets.ProtocolType.Tcp);

        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid(AdSeriesGuid), "AD-Series");
        ModelNamesByGuid.Add(new Guid(AtnSeriesGuid), "ATN-Series");

        foreach (var guid in ModelNamesByGuid.Keys)
        {
            // Each model is registered with DeviceTypeRegistry when the type is first initialised,
            // separately from the host registration done in Initialize.
            DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
        }
    }
}

/// <summary>
/// Registers a device type with the AD series configuration. The brand, model and probing text come
/// from the caller, so the same setup can serve other device-type GUIDs.
/// </summary>
static class ADSeriesCommon
{
    /// <summary>
    /// The port key matches BvtProtocolClient.ControlPortKey, so the port value set through this
    /// descriptor is the one that BvtProtocolClient.Connect reads.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor TcpPortDescriptor = new ExternalNetworkPortDescriptor(
            portKey: BvtProtocolClient.ControlPortKey,
            defaultPortValue: BvtProtocolClient.ControlPortKey,
            nameKey: "MelnonexTcpPortName",
            commentKey: "MelnonexTcpPortComment",
            portType: NetworkPortType.Tcp,
            protocolType: System.Net.Sockets.ProtocolType.Tcp);

    public static void RegisterDeviceType(IPluginHost host, Guid deviceTypeGuid, string deviceModel,
        string deviceProfucer, string probingData = "")
    {
        var brandName = deviceProfucer;

        {
            // Discovery uses ONVIF and treats the brand and the probing text as case-insensitive
            // regular expressions, so any regex metacharacters in them act as pattern syntax and
            // are not matched literally.
            var devTypeRegInfo = new DevType_RegInfo
            {
                DeviceTypeGuid = deviceTypeGuid,
                DevTypeModelName = deviceModel,
                DevTypeBrandName = brandName,
                Capabilities =
                    DevType_Capabilities.Can_SetNetParam |
                    DevType_Capabilities.ExternalNetworkPorts |
                    DevType_Capabilities.Discovery |
                    DevType_Capabilities.Can_SetUserNameAndPass,

                ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    TcpPortDescriptor,
                },

                GetDiscoveryKit = () =>
                    new OnvifDiscoveryKit(new Regex(brandName), new Regex(probingData), null, RegexVerificationFlags.IgnoreCase)
                    {
                        AuthInformation = new System.Net.NetworkCredential("admin", "admin"),
                    },

                SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(1024),


                GetCameraService =
                    (conParam, subParams) =>
                    {
                        // Recording-source access goes through an ONVIF PTZ controller. The
                        // primary and primary-secondary streams share the RTSP provider, I/O uses
                        // the alarm sub-stream, and direct audio uses BvtLiveStream over the
                        // control port described above.
                        var cameraService = new CameraService(conParam, subParams)
                        {
                            ArchiveSourceProvider = new OnvifPtzController(conParam, false),
                        };

                        // Stream functions
                        cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspLiveStream2);
                        cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspLiveStream2);
                        cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(AxyCamAdSeriesAlarmSubStream);
                        cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(BvtLiveStream);
                        // When exactly two sub-stream parameter sets are passed, the extra and
                        // extra-archive streams are also served by RtspLiveStream2; with any other
                        // count they stay unmapped.
                        if (subParams.Length == 2)
                        {
                            cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspLiveStream2);
                            cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspLiveStream2);
                        }

                        return cameraService;
                    },
            };

            host.RegisterDevType(devTypeRegInfo);
        }

        {

            // Three media registrations follow for this GUID: MJPEG for the primary and extra
            // streams, then H264 and H265 for all six stream types the factory can map.
            var mediaStream = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(deviceTypeGuid.ToString()),
                StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.IP,
                Capabilities =
                {
                    SupportedStreamTypes =
                        ChannelStreamTypes.Primary |
                        ChannelStreamTypes.ExtraStream,
                },
            };

            host.RegisterMediaStreamInfo(mediaStream);
        }

        {
            var mediaStream = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(deviceTypeGuid.ToString()),
                StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.IP,
                Capabilities =
                {
                    SupportedStreamTypes =
                        ChannelStreamTypes.Primary |
                        ChannelStreamTypes.ExtraStream |
                        ChannelStreamTypes.PrimarySecondary |
                        ChannelStreamTypes.ExtraArchiveStream |
                        ChannelStreamTypes.AudioDirect |
                        ChannelStreamTypes.IO,
                },
            };

            host.RegisterMediaStreamInfo(mediaStream);
        }

        {
            var mediaStream = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(deviceTypeGuid.ToString()),
                StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
                ConnectionType = NetworkConnectionTypes.IP,
                Capabilities =
                {
                    SupportedStreamTypes =
                        ChannelStreamTypes.Primary |
                        ChannelStreamTypes.ExtraStream |
                        ChannelStreamTypes.PrimarySecondary |
                        ChannelStreamTypes.ExtraArchiveStream |
                        ChannelStreamTypes.AudioDirect |
                        ChannelStreamTypes.IO,
                },
            };

            // Unlike the MJPEG and H264 entries, H265 goes through
            // MediaStreamRegistrar.RegisterIfKnownFormat rather than a direct host call, so that
            // helper decides whether it is registered.
            MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaStream);
        }
    }

}
