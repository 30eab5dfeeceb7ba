/*
 * Registers one camera device type with the plugin host. The static constructor fills the
 * model-name table and records each entry with DeviceTypeRegistry. Initialize then builds the
 * device-type record, its camera-service factory and two media-format records, reading the model
 * name from that table. The factory is a delegate the host calls later with connection and
 * substream parameters, and it pairs a FormPtzController with VideoSubStreamSource for each mapped
 * stream type. Every record carries the same device-type GUID, which links the media formats to
 * the device type.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class BcseePlugin : IPlugin
{
    #region Properties

    /// <summary>
    /// Parsed with new Guid in several places, and the same value keys the model-name table, so a
    /// change here reaches every registration.
    /// </summary>
    public const string BcseeDeviceTypeId = "70D55B5C-EF96-4B78-AC49-961F27D02F13";

    public const string BrandName = "BCSEE";
    /// <summary>
    /// The device type model name collection.
    /// </summary>
    public static Dictionary<Guid, string> BcseeModelNames;

    #endregion

    #region Methods

    private void RegisterDeviceTypes(IPluginHost host)
    {
        var bcseeDevType = new DevType_RegInfo { DeviceTypeGuid = new Guid(BcseeDeviceTypeId) };
        // The static constructor has already run, so the entry exists; a GUID missing from the
        // table would throw KeyNotFoundException here.
        bcseeDevType.DevTypeModelName = BcseeModelNames[bcseeDevType.DeviceTypeGuid];
        bcseeDevType.DevTypeBrandName = BrandName;
        bcseeDevType.Capabilities = DevType_Capabilities.MultiStream |
                                    DevType_Capabilities.SubStream |
                                    DevType_Capabilities.Zoom |
                                    DevType_Capabilities.ManualFocus;
        bcseeDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // Each call builds a new CameraService, and Primary and PrimarySecondary are always mapped
        // to VideoSubStreamSource.
        bcseeDevType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParam, subParams)
                {
                    PtzController = new FormPtzController(conParam)
                };


            cameraService.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStreamSource);
            cameraService.StreamSourceTypes[ChannelStreamTypes.PrimarySecondary] = typeof(VideoSubStreamSource);

            // The extra and archive-extra streams are mapped only when exactly two substream
            // parameter sets are passed; with one or three they stay unmapped.
            if (subParams.Length == 2)
            {
                cameraService.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
                cameraService.StreamSourceTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(VideoSubStreamSource);
            }

            return cameraService;
        };

        host.RegisterDevType(bcseeDevType);

        // MJPEG and H264 are both declared for the Primary and ExtraStream types only, and
        // VideoSubStreamSource chooses its RTSP path from the stream format and type.
        var mjpegMediaFormat = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BcseeDeviceTypeId), StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg, ConnectionType = NetworkConnectionTypes.NetworkFile };
        mjpegMediaFormat.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(mjpegMediaFormat);

        var h264MediaFormat = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(BcseeDeviceTypeId), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.NetworkFile };
        h264MediaFormat.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(h264MediaFormat);
    }

    /// <summary>
    /// The runtime runs this before the first use of any static member or instance, so the table is
    /// filled before RegisterDeviceTypes indexes it; Dictionary.Add throws if the same GUID is
    /// added twice.
    /// </summary>
    static BcseePlugin()
    {
        BcseeModelNames = new Dictionary<Guid, string>();
        BcseeModelNames.Add(new Guid(BcseeDeviceTypeId), "BP10X-S70E");
        foreach (Guid guid in BcseeModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, BcseeModelNames[guid]);
        }
    }

    #endregion

    #region IPlugin

    public Guid Id
    {
        get { return new Guid("C03DCD30-A826-4C08-910B-D9D3D5FC6D20"); }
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
        // Registration is all this plugin does at start-up.
        RegisterDeviceTypes(host);
    }

    #endregion Properties
}
