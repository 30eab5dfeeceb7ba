/// <summary>
/// Registers one Sprut audio device type with the plugin host. The static constructor builds the
/// TCP audio port descriptor and the model-name map, and registers the name with
/// DeviceTypeRegistry. These public static fields are shared state: SprutAudioProvider reads
/// AudioPortDescriptor to find its port. Initialize sets the shared log manager and then registers
/// the device type, whose factory maps both primary stream types to SprutAudioProvider. It also
/// registers one H264-over-TCP media stream entry for the same type GUID.
/// </summary>
class SprutDevicePlugin : Gardalor.IPlugin
{
    #region Private

    public const string SprutTypeId = "7C90A9E7-2EC9-4B66-83E8-4041CE6C8383";
    public const string VendorName = "Sprut";
    /// <summary>
    /// Filled once in the static constructor. RegisterSprutDevice looks up the model name using the
    /// GUID parsed from SprutTypeId.
    /// </summary>
    public static System.Collections.Generic.Dictionary<System.Guid, string> SprutModelNames;
    private const int AudioPort = 9930;
    public static Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor AudioPortDescriptor;

    // MideDor ME312IP01-XL8/Sprut PMС-1, MideDor ME322IP03-XM29/Sprut PMS-3

    static SprutDevicePlugin()
    {
        SprutModelNames = new System.Collections.Generic.Dictionary<System.Guid, string>();

        // Port 9930 is passed as both port arguments, with TCP as both the port type and the
        // socket protocol. SprutAudioProvider resolves its connection port through this same
        // descriptor.
        AudioPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
            AudioPort, AudioPort,
            "EcholotAudioPortName", "EcholotAudioPortComment",
            Gardalor.IpDevices.NetworkPorts.NetworkPortType.Tcp, System.Net.Sockets.ProtocolType.Tcp);

        // This is the only entry, so the registry loop below registers a single model.
        SprutModelNames.Add(new System.Guid(SprutTypeId), "SR - series");

        foreach (System.Guid guid in SprutModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, SprutModelNames[guid]);
        }
    }

    #endregion

    public System.Guid Id
    {
        get { return new System.Guid("847A6CB5-FE11-4705-8D75-94FDA46D7403"); }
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

    public void Initialize(Gardalor.IPluginHost host)
    {
        // Assigned before the registration, so the shared LogFacade refers to the host's camera
        // log manager from then on.
        LogFacade.LogManager = host.GetCamerasLogManager();

        SprutDevicePlugin.RegisterSprutDevice(host);
    }

    private static void RegisterSprutDevice(Gardalor.IPluginHost host)
    {
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = new System.Guid(SprutDevicePlugin.SprutTypeId),
        };
        // The lookup succeeds because the key was built from the same SprutTypeId constant in the
        // static constructor.
        devType.DevTypeModelName = SprutDevicePlugin.SprutModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = SprutDevicePlugin.VendorName;
        // Capabilities are audio, sound input and external ports; video is not among them.
        devType.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Audio | 
            Gardalor.IpDevices.Registration.DevType_Capabilities.SoundIn | 
            Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts;
        // The audio port is the only external port declared for this type.
        devType.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<
            Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { 
                SprutDevicePlugin.AudioPortDescriptor
            };

        // Only Primary and PrimarySecondary are mapped, and the count of sub-stream parameter sets
        // does not matter. No extra or archive stream types are added.
        devType.GetCameraService = delegate(
            Gardalor.RealTimeFrameProviding.ConnectionParameters conParam,
            Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams
            )
        {
            var cameraService = new Gardalor.IpDevices.Registration.CameraService(conParam, subParams)
            {
            };
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] =
                typeof(SprutAudioProvider);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] =
                typeof(SprutAudioProvider);

            return cameraService;
        };

        host.RegisterDevType(devType);

        // This is the only media stream entry for the type: H264 over a plain TCP connection.
        var h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new System.Guid(SprutDevicePlugin.SprutTypeId),
                StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
                ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Tcp
        };
        // Declares the same two stream types that the camera-service factory maps to
        // SprutAudioProvider.
        h264Stream.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | 
            Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary;

        host.RegisterMediaStreamInfo(h264Stream);
    }
}
