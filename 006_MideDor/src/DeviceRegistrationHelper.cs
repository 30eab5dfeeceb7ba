/*
 * Describes one device type to the plugin host and returns that description. The method fills a
 * DevType_RegInfo with identity, capabilities and a sound codec. It attaches a factory that builds
 * a CameraService and picks a reader type for each channel stream from the formats of the
 * requested sub-streams. It then registers the type, followed by two media-stream entries, MJPEG
 * and Jpeg, that point back to it through the same deviceTypeGuid. The factory runs only when
 * GetCameraService is invoked, so its sub-stream checks happen on each call rather than at
 * registration.
 */
using System;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public static class DeviceRegistrationHelper
{
    /// <summary>
    /// modelName and brandName are copied onto the description as given, with no check for null or
    /// empty values.
    /// </summary>
    public static DevType_RegInfo RegisterDevTypeWithStreams(IPluginHost host, Guid deviceTypeGuid, string modelName, string brandName)
    {
        var devType = new DevType_RegInfo
            {                    
                DeviceAlternativeGuids = new Guid[] {Guid.Parse("EABB057F-8DE4-4E6F-9545-897A7E758596"), Guid.Parse("05FE9282-0CD0-4469-B4C6-6AEAF29987D6"), Guid.Parse("B39F93B0-3229-488D-A6CD-58C9C3AB6AB6") },

                DeviceTypeGuid = deviceTypeGuid,
                DevTypeModelName = modelName,
                DevTypeBrandName = brandName,

                Capabilities = DevType_Capabilities.AllowMultipleSubStreams | DevType_Capabilities.GetDevicesStreams
                                   | DevType_Capabilities.ListeningInputEvents,

                SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1400),

            };

        // subParams[0] is read without a length check, so an empty array throws
        // IndexOutOfRangeException when the factory runs.
        devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>

            {
                var cameraService = new CameraService(conParam, subParams)
                                        {
                                            ArchiveProvider = new ArchiveSource2(conParam),
                                            EventProvider = new EventSource(conParam)
                                        };
                // The Events stream gets the same reader whatever the sub-stream formats are.
                cameraService.StreamClasses[ChannelStreamTypes.Events] = typeof(StreamType16Reader);

                // A first sub-stream in any format other than MJPEG or Jpeg leaves Video0, Video2,
                // Video4 and Video5 without a reader class.
                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.Video0] = typeof(FormatOneStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video2] = typeof(FormatOneStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video4] = typeof(FormatOneStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video5] = typeof(FormatOneStreamReader);
                }
                else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.Video0] = typeof(FormatThreeStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video2] = typeof(FormatThreeStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video4] = typeof(FormatThreeStreamReader);
                    cameraService.StreamClasses[ChannelStreamTypes.Video5] = typeof(FormatThreeStreamReader);
                }

                // Only an array of exactly two entries reaches this block; with three or more, the
                // second entry is not consulted. This block runs after the first-stream block, so
                // its Video4 and Video5 assignments replace the earlier ones. For example, a first
                // MJPEG and a second Jpeg sub-stream give FormatOneStreamReader on Video0 and
                // Video2, and FormatThreeStreamReader on Video1, Video3, Video4 and Video5.
                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                    {
                        cameraService.StreamClasses[ChannelStreamTypes.Video1] = typeof(FormatOneStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video3] = typeof(FormatOneStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video4] = typeof(FormatOneStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video5] = typeof(FormatOneStreamReader);
                    }
                    else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.Jpeg)
                    {
                        cameraService.StreamClasses[ChannelStreamTypes.Video1] = typeof(FormatThreeStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video3] = typeof(FormatThreeStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video4] = typeof(FormatThreeStreamReader);
                        cameraService.StreamClasses[ChannelStreamTypes.Video5] = typeof(FormatThreeStreamReader);
                    }
                }

                return cameraService;
            };

        host.RegisterDevType(devType);

        // The two media-stream entries differ only in StreamFormat; both declare the same seven
        // stream types, Video0 to Video5 plus Events, for Lan10.
        var mediaStreamInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = deviceTypeGuid,
                StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.Lan10
            };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video0 | ChannelStreamTypes.Video1 | ChannelStreamTypes.Video2 | ChannelStreamTypes.Video3 | ChannelStreamTypes.Events | ChannelStreamTypes.Video4 | ChannelStreamTypes.Video5;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediaStreamInfo);

        // The second entry is a new object, so setting its fields leaves the MJPEG entry already
        // passed to the host as it was.
        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
            ConnectionType = NetworkConnectionTypes.Lan10
        };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video0 | ChannelStreamTypes.Video1 | ChannelStreamTypes.Video2 | ChannelStreamTypes.Video3 | ChannelStreamTypes.Events | ChannelStreamTypes.Video4 | ChannelStreamTypes.Video5;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediaStreamInfo);

        // Returns the description already handed to RegisterDevType, factory included.
        return devType;
    }
}
