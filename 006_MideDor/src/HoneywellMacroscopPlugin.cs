/*
 * Registers two camera models of one brand with the host. A static constructor fills a
 * GUID-to-model-name table and records each entry in DeviceTypeRegistry, and Initialize then sets
 * the log manager and registers both device types. Each registration builds a device type
 * description whose model name is looked up in that table. It also supplies a factory that
 * assembles a camera service with a PTZ controller and stream classes, plus media stream
 * descriptions keyed by the same GUID. The two types differ in PTZ controller, stream class and
 * the formats they announce.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;

public class HoneywellMacroscopPlugin : IPlugin
{
    public const string VbDeviceTypeGuid = "EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B";
    public const string GoformDeviceTypeGuid = "8CD0D73B-9F5D-41FB-9011-21D78247F1FE";
    public const string BrandName = "Honeywell";
    
    /// <summary>
    /// Filled once by the static constructor; both Register methods index it by GUID, so a device
    /// type GUID missing here makes them throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    
    public Guid Id
    {
        get
        {
            // A new Guid is parsed on each read, but its value never changes, so the plugin's
            // identity stays stable across reads.
            return new Guid("3201141B-C5B9-4880-8D8F-FE13D1FCE1BE");
        }
    }


    public string Name
    {
        get
        {
            return BrandName;
        }
    }


    public string ServerProduct
    {
        get
        {
            return "Macroscop";
        }
    }


    /// <summary>
    /// Runs before the first use of the class, so the table is filled and every model is registered
    /// before Initialize or any static member is reached.
    /// </summary>
    static HoneywellMacroscopPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(VbDeviceTypeGuid), "CAIPSD334T-OW");
        ModelNames.Add(new Guid(GoformDeviceTypeGuid), "HISD-2201-WE");

        foreach(var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        } 
    }
    

    public void Initialize(IPluginHost host)
    {
        // Set before the registrations, so anything they log goes through the host's camera log
        // manager.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterHoneywell2(host);
        RegisterHoneywell3(host);
    }
    
    
    private void RegisterHoneywell2(IPluginHost host)
    {
       // The discovery lambda builds a new kit with a fixed default credential each time one is
       // requested.
       var devType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(VbDeviceTypeGuid),
            GetDiscoveryKit = () => new DiscoveryKit { AuthInformation = new NetworkCredential("admin","admin") }
        };
        // Indexing by the GUID set just above ties the model name to the static table.
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.Ptz | DevType_Capabilities.PresetsSupport;

        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Each call of this factory builds a new service and PTZ controller from the connection
        // parameters it is given.
        devType.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.PtzController = new GetRequestPtzController(conParam);
            service.StreamTypes[ChannelStreamTypes.Primary] = typeof(RtspPathStream);
            service.StreamTypes[ChannelStreamTypes.Extra2Stream] = typeof(RtspPathStream);
            // Only exactly two sub-parameters add ExtraStream and Extra3Stream; any other count
            // leaves just Primary and Extra2Stream mapped.
            if (subParams.Length == 2)
            {
                service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspPathStream);
                service.StreamTypes[ChannelStreamTypes.Extra3Stream] = typeof(RtspPathStream);
            }
            return service;
        };

        host.RegisterDevType(devType);

        var mediaRegInfo = new MediaStream_RegInfo
                             {
                                 DeviceTypeGuid = new Guid(VbDeviceTypeGuid),
                                 StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                                 ConnectionType = NetworkConnectionTypes.HTTP
                             };

        // MJPEG over HTTP is announced for all four stream types.
        mediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(mediaRegInfo);
        
        // A separate object is created rather than editing the one just registered; this one
        // announces MPEG4 only for ExtraStream and Extra3Stream.
        mediaRegInfo = new MediaStream_RegInfo
                       {
                           DeviceTypeGuid = new Guid(VbDeviceTypeGuid),
                           StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
                           ConnectionType = NetworkConnectionTypes.HTTP
                       };

        mediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(mediaRegInfo);
    }


    private void RegisterHoneywell3(IPluginHost host)
    {
        var devType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(GoformDeviceTypeGuid),
            GetDiscoveryKit = () => new DiscoveryKit { AuthInformation = new NetworkCredential("admin", "admin") }
        };
        
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.Ptz | DevType_Capabilities.PresetsSupport;
        
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            // This type pairs GoformPtzDevice with MjpegStream6 for every mapped stream, and the
            // same two-sub-parameter rule decides whether ExtraStream and Extra3Stream are mapped.
            service.PtzController = new GoformPtzDevice(conParam);
            service.StreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream6);
            service.StreamTypes[ChannelStreamTypes.Extra2Stream] = typeof(MjpegStream6);
            if (subParams.Length == 2)
            {
                service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MjpegStream6);
                service.StreamTypes[ChannelStreamTypes.Extra3Stream] = typeof(MjpegStream6);
            }
            return service;
        };
        host.RegisterDevType(devType);

        // This type gets a single media description: MJPEG over HTTP for all four stream types.
        var mediaRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GoformDeviceTypeGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.HTTP
        };

        mediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(mediaRegInfo);
    }
}
