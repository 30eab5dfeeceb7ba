/*
 * Registers two panoramic camera models under one brand with the plugin host. The static
 * constructor records both models in DeviceTypeRegistry from the ModelNames table. Initialize
 * registers the 8 Mp type first and then the 2 Mp type. Each Register method builds a
 * DevType_RegInfo with a camera service factory that maps channel stream types to provider types.
 * It then passes one list of three video formats to
 * MediaStreamRegistrationExtensions.RegisterMediaStreams over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using PanoramicStreamProvider = PanoramicAreaStreamProvider;

internal class PanoramicCameraPlugin : IPlugin
{
    private const string BrandName = "NIC-Tekhnologii";

    private const string Panoramic8MpGuid = "0B71FF59-3B04-45D3-AB41-AE255CE85CC0";

    private const string Panoramic2MpGuid = "B8D8876F-7E5D-4E36-BF57-071B2C57F65C";

    /// <summary>
    /// The keys are written as GUID literals, not through the constants above, so a GUID change
    /// must be made both here and in the matching Register method or the ModelNames lookup there
    /// throws.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string> { 
        { new Guid("0B71FF59-3B04-45D3-AB41-AE255CE85CC0"), "360+1° 8Mp, 12Mp" }, 
        { new Guid("B8D8876F-7E5D-4E36-BF57-071B2C57F65C"), "360+1° 2Mp, 4Mp, 5Mp" } 
    };

    /// <summary>
    /// The 2 Mp type has no discovery kit. Its factory uses the panoramic provider for video and
    /// the ONVIF live stream type for the IO channel.
    /// </summary>
    private static void RegisterPanoramic2Mp(IPluginHost b)
    {
        Guid guid = new Guid("B8D8876F-7E5D-4E36-BF57-071B2C57F65C");
        DevType_RegInfo info = new DevType_RegInfo
        {
            DeviceTypeGuid = guid,
            DevTypeModelName = ModelNames[guid],
            DevTypeBrandName = "NIC-Tekhnologii",
            Capabilities = DevType_Capabilities.MotionDetection | DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.ExternalNetworkPorts,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
                CameraService result;
                CameraService cameraService = new CameraService(conParam, subParams);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanoramicStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanoramicStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
                result = cameraService;
                // As in the other factories, the extra and extra-archive streams are added only
                // when exactly two sub-stream parameter sets arrive. Other counts keep just the
                // primary, secondary and IO mappings.
                if (subParams.Length == 2)
                {
                    result.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanoramicStreamProvider);
                    result.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanoramicStreamProvider);
                }
                return result;
            }
        };
        b.RegisterDevType(info);
        // One call covers MJPEG, H264 and Mpeg4 with a single connection type and capability set.
        // SupportedStreamTypes includes IO here, which the 8 Mp registration does not.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, guid, new VideoStreamFormats[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.Mpeg4 }, NetworkConnectionTypes.Http, new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO });
    }

    /// <summary>
    /// The 8 Mp type adds a discovery kit with default credentials and maps every video stream type
    /// to the AV stream source instead of the panoramic provider.
    /// </summary>
    private static void RegisterPanoramic8Mp(IPluginHost b)
    {
        Guid guid = new Guid("0B71FF59-3B04-45D3-AB41-AE255CE85CC0");
        DevType_RegInfo info = new DevType_RegInfo
        {
            DeviceTypeGuid = guid,
            DevTypeModelName = ModelNames[guid],
            DevTypeBrandName = "NIC-Tekhnologii",
            GetDiscoveryKit = delegate {
                // A fresh kit is created on every call, carrying only authentication details and
                // no matching patterns.
                return new DiscoveryKit { AuthInformation = new NetworkCredential("admin", "admin") };
            },
            Capabilities = DevType_Capabilities.MotionDetection | DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.ExternalNetworkPorts,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
                CameraService result;
                CameraService cameraService = new CameraService(conParam, subParams);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AvStreamSource);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AvStreamSource);
                result = cameraService;
                if (subParams.Length == 2)
                {
                    result.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AvStreamSource);
                    result.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AvStreamSource);
                }
                return result;
            }
        };
        b.RegisterDevType(info);
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, guid, new VideoStreamFormats[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.Mpeg4 }, NetworkConnectionTypes.Http, new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream });
    }

    /// <summary>
    /// Runs once before first use and copies each GUID/name pair from ModelNames into
    /// DeviceTypeRegistry. The static field initializer has already run by then, so the table is
    /// filled.
    /// </summary>
    static PanoramicCameraPlugin()
    {
        foreach (Guid item in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
        }
    }

    /// <summary>
    /// A fixed plugin identity, distinct from both device type GUIDs.
    /// </summary>
    public Guid Id =>
      new Guid("4011E69C-CD2D-4DDF-A907-524317B8B6FD");

    public string Name =>
      "NIC-Tekhnologii";

    public string Developer =>
      string.Empty;

    /// <summary>
    /// Both registrations use the same host. Unlike the other plugin, this method does not assign a
    /// log manager.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterPanoramic8Mp(host);
        RegisterPanoramic2Mp(host);
    }
}
