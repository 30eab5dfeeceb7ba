/*
 * Registers an ONVIF camera device type with discovery, event input, direct audio output and two
 * media formats. The static constructor fills ModelNamesByGuid and records its entry in
 * DeviceTypeRegistry. Initialize calls RegisterDeviceType, which reads the model name back by
 * GUID, attaches CreateDiscoveryKit as the discovery factory, and publishes the device type
 * followed by two media stream entries. Video streams resolve through OnvifStream, events through
 * EventStreamProvider, and outgoing sound through G711AudioStream, whose G711A content type
 * matches the output codec registered here.
 */
using System;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor.Extensions;
using Gardalor.Config;

public class ThreeDEyesPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "56523A12-8526-4DAC-8F90-AD8199C91A70";
    public const string BrandName = "PCC ELEKTRONIK";
    public static Dictionary<System.Guid, string> ModelNamesByGuid;

    static ThreeDEyesPlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "3DEyes");
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    public System.Guid Id
    {
        get
        {
            return new Guid("01CB6620-7B9C-4A27-A49B-721ED3B2E7B3");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string VendorName
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost b)
    {
        var regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(DeviceTypeGuidText) };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = "PCC ELEKTRONIK";
        // This is a method group, so the kit is built only when the host invokes it, not during
        // registration.
        regInfo.GetDiscoveryKit = CreateDiscoveryKit;
        regInfo.Capabilities = DevType_Capabilities.OnvifDevEvents | DevType_Capabilities.SupportBrightness |
        DevType_Capabilities.SupportContrast | DevType_Capabilities.OutputSound;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParam, subParams);

            cameraService.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(OnvifStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(OnvifStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.IO] = typeof(EventStreamProvider);

            // Each camera service gets its own AudioFrameSource for the same connection
            // parameters.
            cameraService.AudioSource = new AudioFrameSource(conParam);

            // Archive variants of both video streams are mapped only for exactly two substream
            // parameter sets; the IO and AudioDirect mappings do not depend on the count.
            if (subParams.Length == 2)
            {
                cameraService.StreamTypeMap[ChannelStreamTypes.MainArchiveStream] = typeof(OnvifStream);
                cameraService.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] = typeof(OnvifStream);
            }

            cameraService.StreamTypeMap[ChannelStreamTypes.AudioDirect] = typeof(G711AudioStream);

            return cameraService;
        };

        // The registered codec is G711A, the same format G711AudioStream declares in its POST
        // header.
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec();
        b.RegisterDevType(regInfo);

        var mediaStreamManager = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP
        };
        mediaStreamManager.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraStream |
        ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
        b.RegisterMediaStreamInfo(mediaStreamManager);

        // The second entry repeats the same stream types for MJPEG, so the type is registered for
        // both MPEG4 and MJPEG over RTSP/TCP.
        var mediaStreamManager1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP
        };
        mediaStreamManager1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraStream |
        ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO;
        b.RegisterMediaStreamInfo(mediaStreamManager1);
    }

    /// <summary>
    /// This instance field is initialized before the constructor body, so it exists whenever
    /// CreateDiscoveryKit runs. Matching is case-insensitive and succeeds when "3DEyes" appears
    /// anywhere in the tested text.
    /// </summary>
    private readonly Regex ModelRegex = new Regex("3DEyes", RegexOptions.IgnoreCase);

    private DiscoveryKit CreateDiscoveryKit()
    {
        var discoveryKit = new DiscoveryKit();
        // The one model pattern fills both pattern arguments of the verificator, with no extra
        // verification flags.
        discoveryKit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(
            ModelRegex, ModelRegex, RegexVerificationFlags.None));

        // Discovery authenticates with a fixed credential pair set here rather than user-supplied
        // values.
        discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
        return discoveryKit;
    }
}
