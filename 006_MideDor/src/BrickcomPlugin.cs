/*
 * Registers one discoverable camera device type with the plugin host, along with H264, MJPEG and
 * MPEG-4 media formats. The static constructor fills the model-name table before any use.
 * Initialize wires the host's camera log manager into LogFacade and then registers the types. The
 * registered record carries two delegates for the host to call: GetDiscoveryKit for finding
 * cameras on the network, and a camera-service factory that maps stream types to source types and
 * attaches PTZ and digital-output controllers. All registrations share one device-type GUID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class BrickcomPlugin : IPlugin
{
    #region Properties

    /// <summary>
    /// Also keys the model-name table; every registration below parses this same string.
    /// </summary>
    public const string BrickcomDeviceTypeId = "ECFB1734-EF8A-48C4-A237-FCCA331D4FF7";

    public const string BrandName = "Brickcom";

    /// <summary>
    /// The device type model name collection.
    /// </summary>
    public static Dictionary<Guid, string> BrickcomModelNames;

    #endregion

    #region Methods

    private void RegisterDeviceTypes(IPluginHost host)
    {
        var bcseeDevType = new DevType_RegInfo { DeviceTypeGuid = new Guid(BrickcomDeviceTypeId) };
        bcseeDevType.DevTypeModelName = BrickcomModelNames[bcseeDevType.DeviceTypeGuid];
        bcseeDevType.DevTypeBrandName = BrandName;
        // Discovery goes with the GetDiscoveryKit delegate assigned below, and Zoom and
        // ManualFocus match what CgiPtzController7 declares in its constructor.
        bcseeDevType.Capabilities = DevType_Capabilities.Discovery |
                                    DevType_Capabilities.MultiStream |
                                    DevType_Capabilities.SubStream |
                                    DevType_Capabilities.Zoom |
                                    DevType_Capabilities.ManualFocus;
        bcseeDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // Assigned as a method group, so the host gets a new kit built around this instance's
        // _brandRegex each time it asks.
        bcseeDevType.GetDiscoveryKit = GetDiscoveryKit;
        // Video, motion-detection and archive streams map to BrickcomMediaPlayerStream, while the
        // IO stream maps to Tantos_TSiC211F_AlarmSubStream.
        bcseeDevType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParam, subParams);
            cameraService.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(BrickcomMediaPlayerStream);
            cameraService.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(BrickcomMediaPlayerStream);
            cameraService.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(BrickcomMediaPlayerStream);
            cameraService.StreamSourceTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Tantos.Models.TSiC211F.IO.Tantos_TSiC211F_AlarmSubStream);
            // Digital outputs and PTZ each get their own controller, built from the same
            // connection parameters.
            cameraService.DigitalOutputsController = new TantosDigitalOutputController(conParam);
            cameraService.PtzController = new CgiPtzController7(conParam);
            // Extra and archive-extra streams are mapped only when exactly two substream parameter
            // sets are passed.
            if (subParams.Length == 2)
            {
                cameraService.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(BrickcomMediaPlayerStream);
                cameraService.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(BrickcomMediaPlayerStream);
            }
            return cameraService;
        };

        host.RegisterDevType(bcseeDevType);

        // All three formats declare the same six stream types, so the format chosen does not
        // change which stream types are declared.
        var h264MediaFormat = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BrickcomDeviceTypeId), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.NetworkFile };
        h264MediaFormat.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.PrimarySecondary |
            ChannelStreamTypes.ExtraArchiveStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.IO;

        host.RegisterMediaStreamInfo(h264MediaFormat);

        var mjpegMediaFormat = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BrickcomDeviceTypeId), StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg, ConnectionType = NetworkConnectionTypes.NetworkFile };
        mjpegMediaFormat.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.PrimarySecondary |
            ChannelStreamTypes.ExtraArchiveStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.IO;

        host.RegisterMediaStreamInfo(mjpegMediaFormat);

        var mpeg4MediaFormat = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BrickcomDeviceTypeId), StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4, ConnectionType = NetworkConnectionTypes.NetworkFile };
        mpeg4MediaFormat.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.PrimarySecondary |
            ChannelStreamTypes.ExtraArchiveStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.IO;

        host.RegisterMediaStreamInfo(mpeg4MediaFormat);

    }

    #endregion

    #region Constructor
    static BrickcomPlugin()
    {
        // Runs before the first static or instance use, so the table is ready when
        // RegisterDeviceTypes indexes it; Add throws if the same GUID is added twice.
        BrickcomModelNames = new Dictionary<Guid, string>();
        BrickcomModelNames.Add(new Guid(BrickcomDeviceTypeId), "IP camera");
        foreach (Guid guid in BrickcomModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, BrickcomModelNames[guid]);
        }
    }

    #endregion

    #region IPlugin

    public Guid Id
    {
        get { return new Guid("59E8F6FB-780D-480B-AE0B-B4CE03389603"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string ServerSoftwareName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Set before registering, so the log manager is in place before the host can call any
        // delegate registered below.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceTypes(host); 
    }

    #endregion Properties

    #region Discovery

    /// <summary>
    /// Case-insensitive, and the same instance fills both pattern arguments of the discovery kit.
    /// </summary>
    private readonly Regex _brandRegex = new Regex("Brickcom", RegexOptions.IgnoreCase);

    /// <summary>
    /// Builds a new kit on each call, with fixed default credentials and no extra regex
    /// verification flags.
    /// </summary>
    private DiscoveryKit GetDiscoveryKit()
    {
        return new OnvifDiscoveryKit(_brandRegex,
                                     _brandRegex,
                                     new NetworkCredential("admin", "admin"),
                                     RegexVerificationFlags.None);
    }

    #endregion
}
