/*
 * Registers one camera device type with the plug-in host and describes how it is discovered, what
 * it can do and which stream classes serve it. Initialize calls RegisterDeviceType, which gives
 * the host a registration record holding two factories: one builds a discovery kit and one builds
 * a camera service per connection. The static constructor has to fill ModelNames first, because
 * the registration looks up the model name by the same device-type Guid. After the device type,
 * three media stream formats are registered for it, all over TCP and all with the same set of
 * stream types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.CameraCapabilities;
using Gardalor.IpDevices.Config;
using Gardalor.IpDevices.DefaultsProviding;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Discovery.EndpointResolving;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic.Device.Discovery;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Discovery.Verificators;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.ServiceModel;
using Basic.Device.Ptz.Enums;
// Kedacom's camera service, live stream and relay outputs are the built ones its NVR plug-in (MacroscopPlugin44) uses.
using KedacomCameraService = Gardalor.IpDevices.Registration.CameraService;
using VideoStream = MacroscopMediaStream;
using OnvifEventFrameProvider = DigitalOutputsAdapter2;

public class KedacomPlugin : IPlugin
{
    const string BrandName = "Kedacom";
    const string DeviceTypeId = "A608C127-1E8C-4F53-A012-C4FDAFAB4ADD";

    /// <summary>
    /// Maps each device-type Guid to its model name. The static constructor fills it once and
    /// RegisterDeviceType reads it; that lookup throws KeyNotFoundException if its Guid is absent.
    /// </summary>
    static readonly Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Matches the brand text anywhere in a string, in any letter case.
    /// </summary>
    static readonly Regex BrandRegex = new Regex(BrandName, RegexOptions.IgnoreCase);
    /// <summary>
    /// Matches "IPC" followed by one or more digits, in any case, so "ipc3201" matches while
    /// "IPC-3201" does not, because the hyphen breaks the sequence.
    /// </summary>
    static readonly Regex ModelRegex = new Regex(@"IPC\d+", RegexOptions.IgnoreCase);

    /// <summary>
    /// Runs once before the type is first used, so the model is already in ModelNames and
    /// DeviceTypeRegistry before Initialize can reach RegisterDeviceType. Guid keys compare by
    /// value, so the Guid built here and the one built later from DeviceTypeId find the same entry.
    /// </summary>
    static KedacomPlugin()
    {
        ModelNames.Add(new Guid(DeviceTypeId), "IPC-Series");

        foreach (var modelId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelId, ModelNames[modelId]);
        }
    }

    /// <summary>
    /// A new Guid is built on every read, but every read gives an equal value.
    /// </summary>
    public Guid Id => new Guid("52CCC86F-097E-4029-94D3-9DBE736CA33D");

    public string Name => BrandName;

    public string Category => "LtvGorizont";

    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }

    static void RegisterDeviceType(IPluginHost host)
    {
        var deviceTypeGuid = new Guid(DeviceTypeId);

        var devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeModelName = ModelNames[deviceTypeGuid],
            DevTypeBrandName = BrandName,
            GetDiscoveryKit = () =>
            {
                // The factory builds a new kit on each call, so finders and verificators are not
                // shared between calls. The kit carries default credentials for probing devices.
                var discoveryKit = new DiscoveryKit()
                {
                    AuthInformation = new NetworkCredential("admin", "admin"),
                };

                // The ONVIF pair verifies with RegexVerificationFlags.ModelOnly, while the UPnP
                // pair below passes RegexVerificationFlags.None with the same brand and model
                // patterns.
                discoveryKit.AddTools(
                      new OnvifDeviceFinder(),
                      new OnvifDeviceVerificator(BrandRegex, ModelRegex, RegexVerificationFlags.ModelOnly)
                );

                discoveryKit.AddTools(
                    new UpnpFinder(),
                    new RegexVerificator(BrandRegex, ModelRegex, RegexVerificationFlags.None)
                );

                return discoveryKit;
            }
        };

        // The combined flags advertise web credentials, media streams, video, presets and PTZ; the
        // PTZ controller attached in GetCameraService serves the last two.
        devTypeRegInfo.Capabilities =  DevType_Capabilities.None |
	        DevType_Capabilities.WebCredentialsSupported |
	        DevType_Capabilities.None              |
	        DevType_Capabilities.None              |
	        DevType_Capabilities.HasMediaStreams |
	        DevType_Capabilities.Video |
	        DevType_Capabilities.PresetsSupport           |
	        DevType_Capabilities.Ptz;

        // Only the default port descriptor from NetworkPortCatalog is exposed.
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Called per connection: each call builds a separate camera service with its own PTZ
        // controller and alarm source, both bound to the same connection parameters.
        devTypeRegInfo.GetCameraService = (conParams, subStreamParams) =>
        {
	        var cameraService = new KedacomCameraService(conParams, subStreamParams);

	        cameraService.PtzController = new KedacomPtzController(conParams);
	        cameraService.AlarmSource = new OnvifEventFrameProvider(conParams);
	        // Primary, Extra2Stream and Extra3Stream always get the VideoStream class, and
	        // MdStream gets OnvifLiveStream.
	        cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VideoStream);
	        cameraService.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(VideoStream);
	        cameraService.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(VideoStream);
	        cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(OnvifLiveStream);

	        // ExtraStream and VideoLive get a class only when exactly two sub-stream parameter
	        // sets are given; a length of 1 or 3 leaves both entries unset.
	        if (subStreamParams.Length == 2)
	        {
		        cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VideoStream);
		        cameraService.StreamClasses[ChannelStreamTypes.VideoLive] = typeof(VideoStream);
	        }

	        return cameraService;
        };

        // The stream records below carry the same DeviceTypeGuid, which ties them to this device
        // type.
        host.RegisterDevType(devTypeRegInfo);

        // H264 and JPEG are registered directly with the host, and each lists all six stream types
        // the camera service can fill.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                       ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream |
                                       ChannelStreamTypes.VideoLive | ChannelStreamTypes.MdStream
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.JPEG,
	        ConnectionType = NetworkConnectionTypes.TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                       ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream |
                                       ChannelStreamTypes.VideoLive | ChannelStreamTypes.MdStream
            }
        });

        // MJPEG goes through MediaStreamRegistrar.RegisterIfKnownFormat instead of the host call;
        // its fields are otherwise the same as in the two records above.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                       ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream |
                                       ChannelStreamTypes.VideoLive | ChannelStreamTypes.MdStream
            }
        });
    }
}
