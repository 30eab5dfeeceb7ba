/*
 * Registers a camera device type with the plugin host. The registration covers its model name,
 * discovery rule, capabilities and HTTP port, a factory that builds the camera service and a hook
 * that pushes settings to the device. Two media stream formats are registered after it. The static
 * constructor records the model name before any instance exists, and Initialize assigns the host's
 * log manager before registering. The service factory picks stream provider types for each
 * sub-stream from its format, and the settings hook forwards JPEG sub-streams to
 * JpegStream.SetCameraSettings.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class MobotixPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "AED2A65E-70E2-4e88-8F42-7E95BF8A4298";
    public const string BrandName = "Mobotix";
    /// <summary>
    /// Public and mutable, this holds one entry: the device-type GUID mapped to the brand name.
    /// RegisterDeviceType looks the model name up here by that GUID.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    static MobotixPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), BrandName);

        // Registers every entry with the global model registry, which is a single call for the one
        // entry.
        foreach (Guid id in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id,
                ModelNames[id]);
        }
    }

    public Guid Id
    {
        // Returns the same plugin identifier on every read, though a new Guid value is built each
        // time.
        get { return new Guid("64FAB448-620A-4d60-B3F6-23BEE7C6CED3"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Assigned before registration, so the registration steps run with the host's log manager
        // already in place.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost host)
    {
        // Discovery matches the brand name text case-insensitively with no verification flags. A
        // new kit is built each time the host invokes the delegate.
        DevType_RegInfo devTypeInfo = new DevType_RegInfo
        {
            GetDiscoveryKit =
                () =>
                    new RegexDiscoveryKit(new Regex("Mobotix", RegexOptions.IgnoreCase), null,
                        null,
                        RegexVerificationFlags.None),
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };

        // The lookup relies on the key added in the static constructor, and it throws
        // KeyNotFoundException if that key is absent.
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;

        devTypeInfo.Capabilities = DevType_Capabilities.ArchiveAccess |
                                   DevType_Capabilities.ConnectionParameters |
                                   DevType_Capabilities.ServiceAccess |
                                   DevType_Capabilities.Discovery;

        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            HttpPortDescriptors.Http
        };

        // Builds a service for one camera. PTZ goes through MobotixPtzController, metadata always
        // comes from the detection sub-stream, and the video and audio types are chosen from each
        // sub-stream's format. subParams[0] is read unconditionally, so an empty array throws
        // IndexOutOfRangeException. A format other than Jpeg or Mpeg24 leaves that stream's video
        // and audio slots unset.
        devTypeInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService stream = new CameraService(conParam, subParams);

            stream.PtzController = new MobotixPtzController(conParam);

            stream.StreamProviders[ChannelStreamTypes.Metadata
                ] =
                typeof (
                    MideDor.DevCon.Mobotix.Models.MobotixCam.Detection.MobotixDetectionSubStream
                    );

            // first stream
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg)
            {
                // For JPEG video, the G.726 audio slot is served by the MxPegStream provider type.
                stream.StreamProviders[ChannelStreamTypes.Video
                    ] = typeof (JpegStream);
                stream.StreamProviders[ChannelStreamTypes.AudioG726
                    ] = typeof (MxPegStream
                        );
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg24)
            {
                // For Mpeg24, the same RTSP provider type serves both the video and the audio
                // slot.
                stream.StreamProviders[ChannelStreamTypes.Video
                    ] = typeof (H264RtspStream);
                stream.StreamProviders[ChannelStreamTypes.AudioG726
                    ] = typeof (H264RtspStream);
            }

            // second stream
            if (subParams.Length == 2)
            {
                // The second sub-stream is mapped only when exactly two are passed. With one
                // sub-stream, or with three or more, no second-stream slots are set.
                if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg)
                {
                    stream.StreamProviders[ChannelStreamTypes.SecondVideo
                        ] = typeof (JpegStream);
                    stream.StreamProviders[ChannelStreamTypes.SecondAudioG726
                        ] = typeof (MxPegStream
                            );
                }
                else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Mpeg24)
                {
                    stream.StreamProviders[ChannelStreamTypes.SecondVideo
                        ] = typeof (H264RtspStream);
                    stream.StreamProviders[ChannelStreamTypes.SecondAudioG726
                        ] = typeof (H264RtspStream);
                }
            }

            return stream;
        };

        // Only JPEG sub-streams push settings to the camera, and other formats do nothing. The
        // hook returns true whenever it finishes without an exception.
        devTypeInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg)
            {
                JpegStream.SetCameraSettings(conParams, subParams);
            }

            return true;
        };

        host.RegisterDevType(devTypeInfo);

        // JPEG is reached over HTTP only. It supports the video and G.726 audio slots for both
        // streams plus metadata, which are the slots the factory fills.
        MediaStream_RegInfo jpegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
            ConnectionType = NetworkConnectionTypes.HttpOnly
        };

        jpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video
                                                     | ChannelStreamTypes.SecondVideo
                                                     | ChannelStreamTypes.AudioG726
                                                     | ChannelStreamTypes.SecondAudioG726
                                                     | ChannelStreamTypes.Metadata;

        jpegInfo.Capabilities.SupportedExtraParameters =
            new DeviceParameters[]
            {
                DeviceParameters.Compression, DeviceParameters.Compression
            };
        jpegInfo.Capabilities.SupportedDeviceParameters =
                        new DeviceParameters[]
            {
                DeviceParameters.Resolution | DeviceParameters.Compression | DeviceParameters.FrameRate
            };

        host.RegisterMediaStreamInfo(jpegInfo);

        // The Mpeg24 format is registered for TCP only, with the same stream types and no device
        // parameter capabilities.
        MediaStream_RegInfo h264Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mpeg24,
            ConnectionType = NetworkConnectionTypes.TcpOnly
        };

        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video
                                                     | ChannelStreamTypes.SecondVideo
                                                     | ChannelStreamTypes.AudioG726
                                                     | ChannelStreamTypes.SecondAudioG726
                                                     | ChannelStreamTypes.Metadata;

        host.RegisterMediaStreamInfo(h264Info);
    }
}
