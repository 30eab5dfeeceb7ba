/*
 * Registers one camera type with the host. The static constructor fills DeviceModels and registers
 * each model. Initialize then sets the log manager and calls RegisterDeviceType, which builds the
 * type's registration with its capabilities and a factory delegate, and then registers two media
 * stream descriptions, one for H264 and one for MJPEG. The delegate assembles a CameraService with
 * PTZ, relay output and relay input support. It also picks the stream provider types from the
 * format of the first substream and of a second substream, if there is one.
 */
using System;
using System.Collections.Generic;
using Basic.Utils.Cgi;
using Gardalor.IpDevices;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

public class DevTypePlugin : IPlugin
{
    /// <summary>
    /// The same GUID keys the model dictionary, the device type registration and both media stream
    /// registrations.
    /// </summary>
    public const string DeviceTypeGuidText = "9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61";
    public const string BrandName = "Grandstream";
    /// <summary>
    /// Filled in the static constructor, which runs before any instance method, so the lookup by
    /// DeviceTypeGuidText in RegisterDeviceType finds its entry.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModels;
    private void RegisterDeviceType(IPluginHost host)
    {
        DevType_RegInfo c = new DevType_RegInfo();
        c.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        c.DevTypeModelName = DeviceModels[c.DeviceTypeGuid];
        c.DevTypeBrandName = BrandName;
        c.Capabilities =DevType_Capabilities.MultiformatStreamSupport |DevType_Capabilities.ExternalNetworkPortSupport |DevType_Capabilities.PresetsSupport |DevType_Capabilities.DeviceParamsSupport |DevType_Capabilities.RelaysPollingSupport |DevType_Capabilities.MotionSupport;
        c.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>{ NetworkPortCatalog.DefaultPortDescriptor };
        // The host calls this factory for each camera connection. subParams must hold at least one
        // element, because index 0 is read unconditionally.
        c.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var m = new CameraService(conParam, subParams);
            m.PtzController = new PtzController7(conParam);
            m.DigitalOutputsController = new AlarmOutputController3(conParam);
            // The IO stream always uses AlarmInputStream, whatever the video format.
            m.StreamProviderTypes[ChannelStreamTypes.IO] = typeof (AlarmInputStream);
            // MJPEG maps to StreamWithoutTrackInfo and H264 to StreamWithTrackInfo. For any other
            // format, no Primary or PrimarySecondary provider is assigned here.
            if (subParams[0].StreamFormat ==VideoStreamFormats.MJPEG)
            {
                m.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(StreamWithoutTrackInfo);
                m.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(StreamWithoutTrackInfo);
            }
            else if (subParams[0].StreamFormat ==VideoStreamFormats.H264)
            {
                m.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof (StreamWithTrackInfo);
                m.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof (StreamWithTrackInfo);
            }
            // The second substream is used only when exactly two are supplied, and it fills the
            // Extra and ExtraArchive entries by the same format rule.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat ==VideoStreamFormats.MJPEG)
                {
                    m.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(StreamWithoutTrackInfo);
                    m.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(StreamWithoutTrackInfo);
                }
                else if (subParams[1].StreamFormat ==VideoStreamFormats.H264)
                {
                    m.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof (StreamWithTrackInfo);
                    m.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (StreamWithTrackInfo);
                }
            }
            return m;
        };
        host.RegisterDevType(c);
        {
            MediaStream_RegInfo d = new MediaStream_RegInfo();
            d.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
            d.StreamFormat =VideoStreamFormats.H264;
            d.ConnectionType =NetworkConnectionTypes.TCP | NetworkConnectionTypes.UDP;
            d.Capabilities.SupportedStreamTypes =ChannelStreamTypes.Primary |ChannelStreamTypes.ExtraStream |ChannelStreamTypes.PrimarySecondary |ChannelStreamTypes.ExtraArchiveStream |ChannelStreamTypes.IO;
            // Both parameter arrays have two elements, each left at its default value.
            d.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            d.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(d);
        }
        {
            MediaStream_RegInfo d = new MediaStream_RegInfo();
            d.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
            d.StreamFormat = VideoStreamFormats.MJPEG;
            d.ConnectionType =NetworkConnectionTypes.TCP | NetworkConnectionTypes.UDP;
            d.Capabilities.SupportedStreamTypes =ChannelStreamTypes.Primary |ChannelStreamTypes.ExtraStream |ChannelStreamTypes.PrimarySecondary |ChannelStreamTypes.ExtraArchiveStream |ChannelStreamTypes.IO;
            d.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            d.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(d);
        }
    }
    /// <summary>
    /// Every key in DeviceModels is registered with DeviceTypeRegistry; at present that is the
    /// single GXVxxxx entry.
    /// </summary>
    static DevTypePlugin()
    {
        DeviceModels = new Dictionary<Guid, string>();
        DeviceModels.Add(new Guid(DeviceTypeGuidText), "GXVxxxx");
        foreach (var e in DeviceModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(e, DeviceModels[e]);
        }
    }
    public Guid Id
    {
        // The plugin's own identity, separate from the device type GUID. A new Guid is built on
        // each read, but it always has the same value.
        get { return new Guid("30A6FF70-E450-4C58-BBB7-8FD3E4F8A649"); }
    }

    public string Name
    {
        get { return BrandName; }
    }
    public string PlatformName
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is assigned before the device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();
        //Регистрируем поддержку камеры с проводным соединением (TCP и UDP)
        RegisterDeviceType(host);
    }
}
