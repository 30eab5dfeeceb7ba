/*
 * Registers a multi-channel video server device type with the plugin host, then three stream
 * formats. The registration covers its model name, capabilities, HTTP port and a factory for the
 * camera service. The static constructor records the model name under the device-type GUID before
 * RegisterDeviceType reads it back. No settings hook or discovery kit is assigned, and Initialize
 * only performs this registration.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class VPortPlugin : IPlugin
{
    private const string BrandName = "Moxa";
    /// <summary>
    /// Private and holding one entry, this is filled by the static constructor before any instance
    /// or static method reads it.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;
    private const string DeviceTypeGuidText = "0CAC384A-FB81-428A-B9D6-8C6AC35C664E";

    static VPortPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "V-Port");

        // Registers every entry with the global model registry.
        foreach (Guid id in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id,
                ModelNames[id]);
        }
    }

    public Guid Id
    {
        get { return new Guid("5645BB0F-E6EF-4A91-A645-E76300163F5E"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }

    /// <summary>
    /// Registers the device type first, then each media stream format in turn.
    /// </summary>
    private static void RegisterDeviceType(IPluginHost host)
    {
        Guid deviceId = new Guid(DeviceTypeGuidText);
        // The capabilities add MultiChannel and VideoServer and leave out Discovery. The model
        // name lookup throws KeyNotFoundException if the GUID is missing from ModelNames.
        DevType_RegInfo devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceId,
            DevTypeBrandName = BrandName,
            DevTypeModelName = ModelNames[deviceId],
            Capabilities = DevType_Capabilities.ArchiveAccess |
                           DevType_Capabilities.ConnectionParameters |
                           DevType_Capabilities.ServiceAccess |
                           DevType_Capabilities.MultiChannel |
                           DevType_Capabilities.VideoServer,
            GetCameraService = delegate(ConnectionParameters conParams, SubStreamParameters[] subStreamParams)
            {
                // The first video slot always uses VPortVideoStream, and no audio or metadata
                // providers are set. PTZ commands go to VPortPtzController.
                CameraService stream = new CameraService(conParams, subStreamParams);
                stream.PtzController = new VPortPtzController(conParams);

                stream.StreamProviders[ChannelStreamTypes.Video
                    ] = typeof (VPortVideoStream
                        );

                // A second video slot uses the same provider type only when exactly two
                // sub-streams are given. One sub-stream, or three or more, leave it unset.
                if (subStreamParams.Length == 2)
                {
                    stream.StreamProviders[ChannelStreamTypes.SecondVideo
                        ] = typeof (VPortVideoStream);
                }

                return stream;
            },
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
            {
                HttpPortDescriptors.Http
            }
        };

        host.RegisterDevType(devTypeInfo);

        // Each of the three formats is registered for TCP only and supports just the first and
        // second video slots, which are the slots the factory fills.
        MediaStream_RegInfo h264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceId,
            ConnectionType = NetworkConnectionTypes.TcpOnly,
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg24
        };
        h264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video
                                                 | ChannelStreamTypes.SecondVideo;

        host.RegisterMediaStreamInfo(h264);

        MediaStream_RegInfo jpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceId,
            ConnectionType = NetworkConnectionTypes.TcpOnly,
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg
        };
        jpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video
                                                 | ChannelStreamTypes.SecondVideo;

        host.RegisterMediaStreamInfo(jpeg);

        MediaStream_RegInfo mpeg4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceId,
            ConnectionType = NetworkConnectionTypes.TcpOnly,
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg4
        };
        mpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video
                                                  | ChannelStreamTypes.SecondVideo;

        host.RegisterMediaStreamInfo(mpeg4);
    }
}
