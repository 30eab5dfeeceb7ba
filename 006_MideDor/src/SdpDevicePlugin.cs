/// <summary>
/// Registers three SDP camera models with the plugin host. The static constructor builds a
/// GUID-to-model-name map from the type id strings and registers each name with DeviceTypeRegistry.
/// This runs once, before any member is used, so the map is always filled before the Register
/// methods read it. Initialize registers the types in a fixed order. Version 2 goes through the
/// shared CameraRegistrar helper. Version 1 and SDP-849 each build their own DevType_RegInfo with a
/// camera-service factory, register it, then register MJPEG and H264 media streams over HTTP or
/// RTSP. The two differ only in the stream provider type they map.
/// </summary>
class SdpDevicePlugin: Gardalor.IPlugin
{
    #region Private

    /// <summary>
    /// Each id is parsed with new Guid in the static constructor and again in its Register method.
    /// A malformed string throws FormatException during type initialization. Both places must use
    /// the same constant, or the SdpModelNames lookup throws KeyNotFoundException.
    /// </summary>
    private const string Sdp825Version1TypeId = "A177E8A9-8788-4294-BFF6-954E84FC89C4";
      // "SDP_825_1"
    private const string Sdp849TypeId = "28CAB476-93F4-420B-9B63-039DBEE52AF6";
      // "SDP_849"
    private const string Sdp825Version2TypeId = "D6431CFA-C9A3-43C1-AD9D-F03305D98397";
      // "SDP_825_2"
    private const string VendorName = "StilSoft";

    // MideDor-SDP-823, MideDor-SDP-825 version 1
    // MideDor-SDP-849
    // MideDor-SDP-825 version 2

    private static readonly System.Collections.Generic.Dictionary<System.Guid, string> SdpModelNames;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so the three type ids must stay distinct.
    /// </summary>
    static SdpDevicePlugin()
    {
        SdpModelNames = new System.Collections.Generic.Dictionary<System.Guid, string>();
        SdpModelNames.Add(new System.Guid(Sdp825Version1TypeId), 
            "SDP-823, SDP-825 version 1");
        SdpModelNames.Add(new System.Guid(Sdp849TypeId), "SDP-849");
        SdpModelNames.Add(new System.Guid(Sdp825Version2TypeId), "SDP-825 version 2");

        // Every mapped GUID gets its display name in the global DeviceTypeRegistry, so a model
        // added to the map is registered there too.
        foreach (System.Guid guid in SdpModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, SdpModelNames[guid]);
        }
    }

    #endregion

    public System.Guid Id
    {
        // A new Guid is built on every call, but it always has the same value, so the plugin
        // identity stays stable.
        get { return new System.Guid("134A74E8-279D-4821-9400-A8B3B5050B18"); }
    }

    /// <summary>
    /// Имя производителя
    /// </summary>
    public string Name
    {
        get { return VendorName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// Registers SDP-823/825 version 1 first, then SDP-849, then SDP-825 version 2.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        this.RegisterSdp825Version1(host);
        this.RegisterSdp849(host);
        this.RegisterSdp825Version2(host);
    }

    /// <summary>
    /// Unlike the other two models, version 2 builds no DevType_RegInfo or stream mapping here. It
    /// passes only the vendor and the mapped model name to CameraRegistrar, with the last two
    /// arguments left null.
    /// </summary>
    private void RegisterSdp825Version2(Gardalor.IPluginHost host)
    {
        var typeGuid = new System.Guid(Sdp825Version2TypeId);
        CameraRegistrar.RegisterCameraDevice(host, typeGuid, 
            VendorName, SdpModelNames[typeGuid], null, null);
    }

    private void RegisterSdp825Version1(Gardalor.IPluginHost host)
    {
        var typeGuid = new System.Guid(Sdp825Version1TypeId);

        // The port list holds only the default port descriptor from NetworkPortCatalog.
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = typeGuid,
            DevTypeModelName = SdpModelNames[typeGuid],
              // "SDP-823, SDP-825 version 1"
            DevTypeBrandName = VendorName,
            Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Video | 
                Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | 
                Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts,//0x10005
            ExternalNetworkPortDescriptors = new System.Collections.Generic.List<
                Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
                NetworkPortCatalog.DefaultPortDescriptor },
        };

        // The host calls this factory with one connection's parameters and its sub-stream
        // parameter array. Primary and PrimarySecondary always use Mpeg4StreamProvider6, which
        // picks the main or sub RTSP path from each sub-stream's type.
        devType.GetCameraService = delegate(
            Gardalor.RealTimeFrameProviding.ConnectionParameters conParam,
            Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams
            )
        {
            var cameraService = new Gardalor.IpDevices.Registration.CameraService(conParam, subParams)
            {
            };
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] =
                typeof(Mpeg4StreamProvider6);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] =
                typeof(Mpeg4StreamProvider6);

            // The extra and extra-archive streams are mapped only when exactly two sub-stream sets
            // arrive. With one set, or with three, only the two primary entries exist.
            if (subParams.Length == 2)
            {
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] =
                    typeof(Mpeg4StreamProvider6);
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] =
                    typeof(Mpeg4StreamProvider6);
            }

            return cameraService;
        };

        // The media stream registration below refers to the same typeGuid as this device type.
        host.RegisterDevType(devType);

        // Advertises both formats over HTTP or RTSP with all four stream types. The factory above
        // adds the two extra types only in the two-sub-stream case.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host, typeGuid,
            new Gardalor.Config.VideoStreamFormats[] {
                Gardalor.Config.VideoStreamFormats.MJPEG, 
                Gardalor.Config.VideoStreamFormats.H264
            },
            Gardalor.IpDevices.Registration.NetworkConnectionTypes.Http | 
                Gardalor.IpDevices.Registration.NetworkConnectionTypes.Rtsp,//0x05 = 5
            new Gardalor.IpDevices.Registration.MediaStream_Capabilities()
            {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | 
                    Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | 
                    Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | 
                    Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream,//0x0F = 15
            }
        );
    }

    /// <summary>
    /// Same registration shape as version 1, with the same capabilities, port list, formats and
    /// stream types. Only the provider differs: PsiaStreamProvider instead of Mpeg4StreamProvider6.
    /// </summary>
    private void RegisterSdp849(Gardalor.IPluginHost host)
    {
        var typeGuid = new System.Guid(Sdp849TypeId);

        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = typeGuid,
            DevTypeModelName = SdpModelNames[typeGuid],
              // "SDP-849"
            DevTypeBrandName = VendorName,
            Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Video | 
                Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | 
                Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts,//0x10005
            ExternalNetworkPortDescriptors = new System.Collections.Generic.List<
                Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
                NetworkPortCatalog.DefaultPortDescriptor },
        };

        // Maps PsiaStreamProvider to both primary stream types. The extra and extra-archive types
        // are added only when exactly two sub-stream parameter sets are passed.
        devType.GetCameraService = delegate(
            Gardalor.RealTimeFrameProviding.ConnectionParameters conParam,
            Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams
            )
        {
            var cameraService = new Gardalor.IpDevices.Registration.CameraService(conParam, subParams)
            {
            };
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] =
                typeof(PsiaStreamProvider);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] =
                typeof(PsiaStreamProvider);

            if (subParams.Length == 2)
            {
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] =
                    typeof(PsiaStreamProvider);
                cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] =
                    typeof(PsiaStreamProvider);
            }

            return cameraService;
        };

        host.RegisterDevType(devType);

        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host, typeGuid,
            new Gardalor.Config.VideoStreamFormats[] {
                Gardalor.Config.VideoStreamFormats.MJPEG, 
                Gardalor.Config.VideoStreamFormats.H264
            },
            Gardalor.IpDevices.Registration.NetworkConnectionTypes.Http | 
                Gardalor.IpDevices.Registration.NetworkConnectionTypes.Rtsp,//0x05 = 5
            new Gardalor.IpDevices.Registration.MediaStream_Capabilities()
            {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | 
                    Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | 
                    Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | 
                    Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream,//0x0F = 15
            }
        );
    }

} // SdpDevicePlugin
