/*
 * Registers one camera device type with the plugin host, then one media stream description for
 * each of four video formats under the same type Guid. The registration record carries a factory
 * lambda, GetCameraService, that the host can invoke per connection. The lambda builds a
 * CameraService, maps channel stream types to provider classes depending on which substreams the
 * caller supplies, and maps each built-in analyst Id to its handler class. The device type is
 * registered before any stream info, and all five registrations share devTypeGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.AudioCodecs;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.ProtocolCommandFormats;
using Gardalor.IpDevices.ProtocolCommands;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Responsing;
using Gardalor.RealTimeFrameProviding.H264;
using Gardalor.RealTimeFrameProviding.H265;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Finders.UpnpSSDP;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;

/// <summary>
/// Holds only the static registration routine and keeps no instance state.
/// </summary>
class CameraRegistrar
{
    /// <summary>
    /// discoveryKit is captured and handed back as-is by GetDiscoveryKit, so a null argument yields
    /// a null kit on every call; alternativeIds is passed through unchanged, null included.
    /// </summary>
    public static void RegisterCameraDevice(IPluginHost host, Guid devTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit = null, Guid[] alternativeIds = null)
    {
        // These four descriptions are captured by the GetCameraService lambda below, so the Id
        // each one carries is the same key in CameraBuiltInAnalystDescriptions and in
        // service.AnalystTypes. Creating a new description inside the lambda would break that
        // match.
        var primaryAnalyst = new ThermalAlarmAnalystDescription();
        var secondaryAnalyst = new LineCrossingDetectionAnalystDescription();
        var thirdAnalyst = new PlateRecognitionAnalystDescription();
        var fourthAnalyst = new AreaMonitoringAnalystDescription();
        var devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = () => discoveryKit,
            DeviceAlternativeGuids = alternativeIds,
            DevTypeModelName = modelName,
            DevTypeBrandName = brandName,
            ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps,
            Capabilities = DevType_Capabilities.WebCredentialsSupported | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters |
                           DevType_Capabilities.WebInterfaceSupported |
                           DevType_Capabilities.EventStreamSupported | DevType_Capabilities.EventStreamSupported

                           | DevType_Capabilities.EventStreamSupported | DevType_Capabilities.ExternalNetworkPorts |
                           DevType_Capabilities.EventStreamSupported,
            CameraBuiltInAnalystDescriptions =
                new CameraBuiltInAnalystDescription[] { primaryAnalyst, secondaryAnalyst, thirdAnalyst, fourthAnalyst },
            StorageType = DeviceStorageType.DVR,
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = param => new IsapiTwoWayAudioChannel(param).GetOutputSoundCodec(),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },
            GetCameraService = (connectionParams, subStreams) =>
            {
                // Runs once per call of GetCameraService, so each CameraService gets its own PTZ,
                // digital output and archive objects built from that call's connectionParams.
                var service = new CameraService(connectionParams, subStreams)
                {
                    PtzController = new PtzUrlTemplates(connectionParams),
                    DigitalOutputsController = new IsapiProtocolInfo(connectionParams),
                    ArchiveProvider = new ArchiveFragmentProvider3(connectionParams, null, null)
                };
                // These six entries are set for every service whatever substreams were passed;
                // Video and Hd use the same provider class as the primary and extra streams.
                service.StreamClasses[ChannelStreamTypes.IO] = typeof(IsapiAlarmSubstream);
                service.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
                service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(IsapiAnalystSubstream);
                service.StreamClasses[ChannelStreamTypes.Video] = typeof(SoundSubStreamProvider);
                service.StreamClasses[ChannelStreamTypes.Hd] = typeof(SoundSubStreamProvider);
                service.StreamClasses[ChannelStreamTypes.Event] = typeof(VeldeDorMetadataChannel);
                // Each group below is added only when at least one substream of that type is
                // present. Example: substreams of types Main and Extra yield Primary,
                // PrimarySecondary, ExtraArchiveStream and ExtraStream but no Extra2 keys. An
                // empty collection adds none of the three groups, and a null one makes Any throw.
                if (subStreams.Any(x => x.StreamType == StreamTypes.Main))
                {
                    service.StreamClasses[ChannelStreamTypes.Primary] = typeof(SoundSubStreamProvider);
                    service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(SoundSubStreamProvider);
                }

                if (subStreams.Any(x => x.StreamType == StreamTypes.Extra))
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(SoundSubStreamProvider);
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SoundSubStreamProvider);
                }

                if (subStreams.Any(x => x.StreamType == StreamTypes.Extra2))
                {
                    service.StreamClasses[ChannelStreamTypes.Extra2ArchiveStream] = typeof(SoundSubStreamProvider);
                    service.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(SoundSubStreamProvider);
                }

                // The first two analysts share IsapiAnalystSubstream, the same class mapped to
                // MdStream above; the third and fourth each get their own handler class.
                service.AnalystTypes[primaryAnalyst.Id] = typeof(IsapiAnalystSubstream);

                service.AnalystTypes[secondaryAnalyst.Id] = typeof(IsapiAnalystSubstream);
                service.AnalystTypes[thirdAnalyst.Id] = typeof(PlateEventProvider);
                service.AnalystTypes[fourthAnalyst.Id] = typeof(IsapiIntrusionSubstream);
                return service;
            }
        };

        // The device type is registered before its stream descriptions, each of which refers back
        // to it only through devTypeGuid.
        host.RegisterDevType(devRegInfo);
        // Each MediaStream_RegInfo ties one video format to devTypeGuid and allows both HTTP and
        // RTSP connections through the OR-combined connection flags.
        var streamInfoMjpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp
        };
        // The MJPEG entry leaves out Video and Hd, which the MPEG4, H264 and H265 entries list;
        // the other ten stream types are the same in all four.
        streamInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary
                                                            | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                            | ChannelStreamTypes.IO | ChannelStreamTypes.ExtraArchiveStream
                                                            | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Event;

        host.RegisterMediaStreamInfo(streamInfoMjpeg);

        var streamInfoMpeg4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp
        };
        streamInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Primary
                                                            | ChannelStreamTypes.Hd | ChannelStreamTypes.PrimarySecondary
                                                            | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                            | ChannelStreamTypes.IO | ChannelStreamTypes.ExtraArchiveStream
                                                            | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Event;

        host.RegisterMediaStreamInfo(streamInfoMpeg4);

        var streamInfoH264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp
        };
        streamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Primary
                                                           | ChannelStreamTypes.Hd | ChannelStreamTypes.PrimarySecondary
                                                           | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                           | ChannelStreamTypes.IO | ChannelStreamTypes.ExtraArchiveStream
                                                           | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.ExtraStream
                                                           | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Event;

        host.RegisterMediaStreamInfo(streamInfoH264);

        var streamInfoH265 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp
        };
        streamInfoH265.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Video | ChannelStreamTypes.Primary
                                                           | ChannelStreamTypes.Hd | ChannelStreamTypes.PrimarySecondary
                                                           | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream
                                                           | ChannelStreamTypes.IO | ChannelStreamTypes.ExtraArchiveStream
                                                           | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.ExtraStream
                                                           | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Event;
        // Unlike the three formats above, H265 is passed to
        // MediaStreamRegistrar.RegisterIfKnownFormat instead of directly to
        // host.RegisterMediaStreamInfo.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfoH265);
    }
}
