/*
 * Registers a camera device type and its video stream formats with the host. The static
 * constructor fills ModelNames and registers each model with DeviceTypeRegistry before any
 * instance is used. Initialize then points logging at the host's camera log and builds one
 * registration record: discovery, capabilities, network ports and a factory for per-camera
 * services. After that it registers three media stream records. All of these records are keyed by
 * PluginGuid, which is what ties them to the device type.
 */
using System;
using System.Collections.Generic;

using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;

using MacroscopSDK;

public class OnvifPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Key for the device type: it looks up the model name and is stamped on the device record and
    /// on each stream record.
    /// </summary>
    public static readonly Guid PluginGuid = Guid.Parse("D25F9C3D-FF11-4EA3-9049-532B0F4757AB");
    public const string BrandName = "ONVIF";
    /// <summary>
    /// Public and mutable, but the static constructor registers only the entries present when it
    /// runs, so entries added later are not passed to DeviceTypeRegistry here.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Runs once before the class is first used: it adds the single model, then registers every
    /// entry in the dictionary.
    /// </summary>
    static OnvifPlugin()
    {
        ModelNames.Add(PluginGuid, "Compatible device");

        foreach (Guid id in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id, ModelNames[id]);
        }
    }

    /// <summary>
    /// Plugin identity, separate from PluginGuid; a new Guid object is made on each read, but its
    /// value is always the same.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("42B992A7-385B-4E46-9520-59326538864B"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string PlatformName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The log manager is assigned before registration so that anything logged while registering
    /// goes to the host's camera log.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterMySelfInServer(host);
    }

    private void RegisterMySelfInServer(Gardalor.IPluginHost host)
    {
        //  Регистрация устройства  //
        DevType_RegInfo info = new DevType_RegInfo();
        // A lambda, so each call builds a fresh finder, verificator and default credential pair
        // rather than sharing one kit.
        info.GetDiscoveryKit = () =>
            new SingleFinderDiscoveryKit(new OnvifDeviceFinder(), new OnvifDeviceVerificator(), new System.Net.NetworkCredential("admin", "admin"));
        info.DeviceTypeGuid = PluginGuid;
        // Indexer lookup; it succeeds because the static constructor has already added PluginGuid.
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        // None is zero, so OR-ing it leaves the result unchanged; the real flags are the four that
        // follow.
        info.Capabilities = /* см. Gardalor.IpDevices.Registration.DevType_Capabilities */
            DevType_Capabilities.None |
                DevType_Capabilities.IpChannel |
                DevType_Capabilities.MediaProfileSupports |
                DevType_Capabilities.AdditionalCapabilitiesSupports |
                DevType_Capabilities.SupportsPTZ;
        // Declares TCP port 80 as the primary port, plus the shared long-lived TCP connection
        // descriptor.
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            new ExternalNetworkPortDescriptor(80, 80, "OnvifPort", "OnvifPortComment", NetworkPortType.FlagPrimary, System.Net.Sockets.ProtocolType.Tcp),
            PortDescriptors.LongLivedTcpConnectionDescriptor,
        };
        // The host calls this factory per camera; each call makes a new service with its own PTZ
        // and media adapters built from the same connection parameters.
        info.GetCameraService = (conParams, subParams) =>
            {
                OnvifDeviceService rez = new OnvifDeviceService(conParams, subParams)
                {
                    ptzAdapter = new OnvifPtzController(conParams),
                    mediaAdapter = new OnvifPtzAdapter(conParams)
                };

                // The four base stream types always map to the same handler type.
                rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.Object] = typeof(OnvifStreamHandler);
                rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.Device] = typeof(OnvifStreamHandler);
                rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.EnergyEfficient] = typeof(OnvifStreamHandler);
                rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.Server] = typeof(OnvifStreamHandler);

                // The extended types are mapped only when exactly two sub-stream parameter sets
                // arrive: a Length of 1 gives four entries, a Length of 2 gives six.
                if (subParams.Length == 2)
                {
                    rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.DeviceEx] = typeof(OnvifStreamHandler);
                    rez.registeredSubStreamAdapterTypes[ChannelStreamTypes.ObjectEx] = typeof(OnvifStreamHandler);
                }

                return rez;
            };
        info.GetAdditionalCapabilities = AdditionalCapabilitiesProvider.Get;
        host.RegisterDevType(info);

        MediaStream_RegInfo jpeg = new MediaStream_RegInfo();
        jpeg.DeviceTypeGuid = PluginGuid;
        jpeg.StreamFormat = Gardalor.Config.VideoStreamFormats.VsfBasicJpeg;
        jpeg.ConnectionType = NetworkConnectionTypes.Http;
        // The single-JPEG and MJPEG records both accept all six stream types.
        jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Object | ChannelStreamTypes.Device | ChannelStreamTypes.EnergyEfficient | ChannelStreamTypes.Server | ChannelStreamTypes.DeviceEx | ChannelStreamTypes.ObjectEx;
        jpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.VideoResolution, DeviceParameters.VideoResolution };
        host.RegisterMediaStreamInfo(jpeg);

        MediaStream_RegInfo mjpeg = new MediaStream_RegInfo();
        mjpeg.DeviceTypeGuid = PluginGuid;
        mjpeg.StreamFormat = Gardalor.Config.VideoStreamFormats.VsfSequentialJpeg;
        mjpeg.ConnectionType = NetworkConnectionTypes.Http;
        mjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Object | ChannelStreamTypes.Device | ChannelStreamTypes.EnergyEfficient | ChannelStreamTypes.Server | ChannelStreamTypes.DeviceEx | ChannelStreamTypes.ObjectEx;
        mjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.VideoResolution, DeviceParameters.VideoResolution };
        host.RegisterMediaStreamInfo(mjpeg);

        MediaStream_RegInfo rtp = new MediaStream_RegInfo();
        rtp.DeviceTypeGuid = PluginGuid;
        rtp.StreamFormat = Gardalor.Config.VideoStreamFormats.VsfMPEG4;
        rtp.ConnectionType = NetworkConnectionTypes.Http;
        // This record is narrower: it leaves out Object and Device, so those types use only the
        // JPEG formats.
        rtp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EnergyEfficient | ChannelStreamTypes.DeviceEx | ChannelStreamTypes.Server | ChannelStreamTypes.ObjectEx;
        rtp.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.VideoResolution, DeviceParameters.VideoResolution };
        host.RegisterMediaStreamInfo(rtp);
    }
}
