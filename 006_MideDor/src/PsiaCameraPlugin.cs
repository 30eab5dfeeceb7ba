/*
 * Registers one camera device type with the host under a fixed type GUID. The static constructor
 * records the model name and registers it first. Initialize then points logging at the host's
 * camera log manager and registers the device type. That registration carries a factory that
 * builds a CameraService per connection, wiring control objects and mapping channel stream types
 * to provider classes. It also declares the video formats, connection types and stream types
 * supported for that GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.PSIA.IO;

public class PsiaCameraPlugin : IPlugin
{
    public const string PsiaDeviceTypeGuid = "CCC8B8FA-E814-4371-86AE-24D74368A675";
    public const string BrandName = "PSIA";

    private static readonly Dictionary<Guid, string> _deviceModels;

    /// <summary>
    /// Runs once before the type is first used, so the model table is filled before
    /// RegisterDeviceType reads it; each key and name pair is passed to DeviceTypeRegistry.
    /// </summary>
    static PsiaCameraPlugin()
    {
        _deviceModels = new Dictionary<Guid, string>();
        _deviceModels.Add(new Guid(PsiaDeviceTypeGuid), "PSIA camera");
        foreach (Guid def in _deviceModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(def, _deviceModels[def]);
        }
    }

    public Guid Id => new Guid("8B9D67C6-BDBC-403A-ADCE-2FC5E263226E");

    public string Name => BrandName;

    public string Description => string.Empty;

    public void Initialize(IPluginHost host)
    {
        // Assigned before RegisterDeviceType so that logging already goes to the host's camera log
        // manager while registration runs.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost b)
    {
        DevType_RegInfo c = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(PsiaDeviceTypeGuid)
        };
        // Looks up the name added in the static constructor; the dictionary indexer throws if that
        // GUID is missing.
        c.DevTypeModelName = _deviceModels[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities = DevType_Capabilities.Audio | DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.MotionDetection | DevType_Capabilities.MotionDetection;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>{ NetworkPortCatalog.DefaultPortDescriptor };
        // Each invocation builds a new CameraService whose alarm and archive-source objects are
        // created from the same connection parameters passed in.
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService psiaDeviceService = new CameraService(conParam, subParams)
            {
                AlarmSource = new PsiaIoPortControl(conParam),
                ArchiveSourceProvider = new PsiaPtzControl(conParam)
            };
            psiaDeviceService.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
            psiaDeviceService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
            SubStreamParameters[] array = subParams;
            // For every substream, both the primary and the secondary channel type derived from
            // its stream type map to PsiaStreamProvider. An empty array adds nothing, and a null
            // array throws when Length is read.
            for (int i = 0; i < array.Length;i++)
            {
                SubStreamParameters subStreamParameters = array[i];
                ChannelStreamTypes channelStreamTypes = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
                ChannelStreamTypes channelStreamTypes2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
                psiaDeviceService.StreamProviderTypes[channelStreamTypes] = typeof(PsiaStreamProvider);
                psiaDeviceService.StreamProviderTypes[channelStreamTypes2] = typeof(PsiaStreamProvider);
            }
            return psiaDeviceService;
        };
        b.RegisterDevType(c);
        // Declares H.264, H.265 and MJPEG for the same device type GUID, with the connection types
        // and supported stream types each combined as bit flags.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, new Guid(PsiaDeviceTypeGuid), new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MJPEG }, NetworkConnectionTypes.Axis | NetworkConnectionTypes.DiscoveryWS, new MediaStream_Capabilities
        {
            SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Event),
            SupportedExtraParameters = new DeviceParameters[4],
            SupportedDeviceParameters = new DeviceParameters[4]
        });
    }
}
