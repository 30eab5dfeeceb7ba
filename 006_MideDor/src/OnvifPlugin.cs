/*
 * Registers one generic ONVIF camera device type with the host. The static constructor fills the
 * compatible-model table and registers each model before any member runs, so the lookup in
 * RegisterDevTypes always finds the type's model name. Initialize sets the log manager from the
 * host and then builds the registration record: discovery through OnvifDeviceFinder, capabilities,
 * network ports, on-device archive storage, and a factory that assembles the camera service for
 * each connection. Supported video formats and stream types are registered for the same type
 * afterward.
 */
using Gardalor;

using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;

using System;
using System.Collections.Generic;

using System.Net.NetworkInformation;

public class OnvifPlugin : IPlugin
{
    #region Данный плагин
    private static readonly Guid OnvifCameraDevTypeGuid = Guid.Parse("D25F9C3D-FF11-4EA3-9049-532B0F4757AB");
    private const string OnvifCameraBrandName = "ONVIF";
    /// <summary>
    /// A new Guid is parsed from the same literal on each read, so the value is always the same.
    /// </summary>
    public Guid Id { get { return new Guid("42B992A7-385B-4E46-9520-59326538864B"); } }
    public string Name { get { return OnvifCameraBrandName; } }
    public string ProductLine { get { return "Macroscop"; } }
    #endregion

    #region Моделипоставляемые вместе с данным плагином
    /// <summary>
    /// Maps device type id to model name and is filled only in the static constructor.
    /// </summary>
    static Dictionary<Guid, string> CompatibleModels = new Dictionary<Guid, string>();
    #endregion

    #region IP-порты

    /// <summary>
    /// TCP port descriptor named OnvifPort with 80 as both numeric arguments, listed first among
    /// the type's external ports.
    /// </summary>
    public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor OnvifPortDescriptor
        = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(80, 80, "OnvifPort", "OnvifPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.Default, System.Net.Sockets.ProtocolType.Tcp);
    #endregion

    static OnvifPlugin()
    {
        CompatibleModels.Add(OnvifCameraDevTypeGuid, "Compatible device");

        foreach (Guid guid in CompatibleModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, CompatibleModels[guid]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevTypes(host);
    }

    static void RegisterDevTypes(IPluginHost host)
    {
        // GetDiscoveryKit is a factory: each call makes a new finder, verificator and fixed
        // default credential, so kits share no search state.
        DevType_RegInfo devRegInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new OnvifDeviceFinder(), new OnvifDeviceVerificator(), new System.Net.NetworkCredential("admin", "admin")),
            DeviceTypeGuid = OnvifCameraDevTypeGuid
        };

        devRegInfo.DevTypeModelName = CompatibleModels[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = OnvifCameraBrandName;

        devRegInfo.Capabilities = DevType_Capabilities.MultiStream |
                                   DevType_Capabilities.OutputSound |
                                   DevType_Capabilities.Audio |
                                   DevType_Capabilities.PTZ |
                                   DevType_Capabilities.Ptz |
                                   DevType_Capabilities.Archive;

        devRegInfo.ExternalNetworkPortDescriptors
            = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { OnvifPortDescriptor, NetworkPortCatalog.DefaultPortDescriptor };

        // Archive playback is offered only at normal speed.
        devRegInfo.ArchivePlaybackSpeeds = new double[] { 1 };
        devRegInfo.StorageType = DeviceStorageType.OnDevice;
        devRegInfo.GetAdditionalCapabilities = OnvifCapabilityProbe.Get;

        // Called for each camera connection. Every mapped stream type uses OnvifStreamConnection
        // except PrimaryArchive, which uses OnvifArchiveStream.
        devRegInfo.GetCameraService = (conParams, subParams) =>
        {
            var onvifService = new OnvifFrameProvider(conParams, subParams);
            onvifService.CapabilitiesSource = new DeviceCapabilitiesProvider(conParams, subParams);
            onvifService.PtzController = new OnvifPtzController(conParams, false);
            onvifService.DigitalOutputsController = new DigitalOutputsAdapter2(conParams, null);
            onvifService.AnalystControllerSource = new OnvifArchiveFragmentSource(conParams, subParams);

            onvifService.StreamClasses[ChannelStreamTypes.Primary] = typeof(OnvifStreamConnection);
            onvifService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(OnvifStreamConnection);

            onvifService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(OnvifStreamConnection);
            onvifService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(OnvifStreamConnection);

            onvifService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(OnvifArchiveStream);


            // Motion detection and event streams are mapped only when exactly two sub-parameters
            // are given; with any other count those stream types get no class.
            if (subParams.Length == 2)
            {
                onvifService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(OnvifStreamConnection);
                onvifService.StreamClasses[ChannelStreamTypes.Event] = typeof(OnvifStreamConnection);
            }

            return onvifService;
        };

        host.RegisterDevType(devRegInfo);

        DeviceParameters[] extra_params = new DeviceParameters[]
            { DeviceParameters.DataLost, DeviceParameters.DataLost };

        // Registers four video formats over RTSP or ONVIF connections for the same type id; the
        // supported stream type flags are the same set mapped in GetCameraService.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host,
            OnvifCameraDevTypeGuid,
            new Gardalor.Config.VideoStreamFormats[]
            {
            Gardalor.Config.VideoStreamFormats.MJPEG,
            Gardalor.Config.VideoStreamFormats.MPEG4,
            Gardalor.Config.VideoStreamFormats.MPEG4_ISO,
            Gardalor.Config.VideoStreamFormats.H264
            },
           Gardalor.IpDevices.Registration.NetworkConnectionTypes.Rtsp  | NetworkConnectionTypes.Onvif,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream
                                        | ChannelStreamTypes.MdStream | ChannelStreamTypes.Event
                                        | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
                                        | ChannelStreamTypes.PrimaryArchive,

                SupportedExtraParameters = extra_params
            }
            );
    }
}
