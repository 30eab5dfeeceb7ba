/*
 * Registers one device model with the plugin host: first its device type, with capabilities,
 * archive speeds, RTSP port, output sound codec and a factory for camera services, then three
 * media stream formats for that same type. The factory runs per call and maps each stream type to
 * the class that serves it, adding two extra mappings only for dual-stream setups. A discovery kit
 * is attached only when one is passed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices.Storage;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices.Discovery;

// ReSharper disable RedundantCommaInArrayInitializer
internal class DeviceTypeRegistrar
{
    public static void RegisterDevice(IPluginHost pluginHost, Guid devTypeGuid, string modelBrand, string modelName, DiscoveryKit discoveryKit = null)
    {
        // The capability flags are combined with OR; StorageType is NotClear, and the archive
        // speed list is the same one ArchivePlaybackService matches requested speeds against.
        var devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DevTypeBrandName = modelBrand,
            DevTypeModelName = modelName,

            Capabilities = DevType_Capabilities.FrameProvider |
                           DevType_Capabilities.Archive |
                           DevType_Capabilities.SubStreams |
                           DevType_Capabilities.InputSoundSupport |
                           DevType_Capabilities.OutputSoundSupport,
            StorageType = DeviceStorageType.NotClear,
            ArchivePlaybackSpeeds = ArchiveStreamBase.AVAILABLE_SPEEDS,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
            {
                CommonNetworkPorts.RtspTcpPort
            },
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = (conParam) => (new SoundCodecFactory(conParam))._GetSuitableOutputsoundCodec(),
            GetCameraService = (conParams, subStreamParams) =>
            {
                // This lister serves as the archive provider's connection helper; the null archive
                // helper makes the provider create its own ArchiveSearchHelper.
                var connector = new InputProxyChannelLister(conParams, null);
                var cameraService = new DS_2xxxxxx_CameraService(conParams, subStreamParams)
                {
                    ArchiveProvider = new ArchiveFragmentProvider(conParams, null, connector)
                };

                // Both main substreams are served by MainStreamService, the archive substream by
                // ArchiveSubStreamService, and detection by AlarmSubstream.
                cameraService._ObjectTypeByStreamType[ChannelStreamTypes.SubStream0] = typeof(MainStreamService);
                cameraService._ObjectTypeByStreamType[ChannelStreamTypes.SubStream1] = typeof(MainStreamService);
                cameraService._ObjectTypeByStreamType[ChannelStreamTypes.ArchiveSubStream0] = typeof(ArchiveSubStreamService);
                cameraService._ObjectTypeByStreamType[ChannelStreamTypes.DetectionSubStream] =
                    typeof(AlarmSubstream);

                // Only exactly two substream parameter sets add the SubStream32 and SubStream64
                // mappings; with any other count those types get no class here.
                if (subStreamParams.Length == 2)
                {
                    //растры для дуального потока
                    cameraService._ObjectTypeByStreamType[ChannelStreamTypes.SubStream32] = typeof(MainStreamService);
                    cameraService._ObjectTypeByStreamType[ChannelStreamTypes.SubStream64] = typeof(MainStreamService);
                }

                return cameraService;
            }
        };

        // Without a kit, GetDiscoveryKit is left unset; with one, the lambda captures it and
        // returns the same instance on every call.
        if (discoveryKit != null)
        {
            devTypeRegInfo.GetDiscoveryKit = () => discoveryKit;
        }

        // Each stream registration below reuses devTypeGuid, which ties it to the type registered
        // here.
        pluginHost.RegisterDevType(devTypeRegInfo);

        var octetStreamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            ConnectionType = NetworkConnectionTypes.UdpAndTcp,
            StreamFormat = VideoStreamFormats.OctetStream,
        };
        // The archive substream is not in this set, so these formats cover only the live and
        // detection streams.
        octetStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SubStream0
                                                            | ChannelStreamTypes.SubStream1
                                                            | ChannelStreamTypes.SubStream32
                                                            | ChannelStreamTypes.SubStream64
                                                            | ChannelStreamTypes.DetectionSubStream;
        pluginHost.RegisterMediaStreamInfo(octetStreamRegInfo);

        var mjpegRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            ConnectionType = NetworkConnectionTypes.UdpAndTcp,
            StreamFormat = VideoStreamFormats.MJPEG,
        };
        // Same stream types as the octet stream entry, for MJPEG.
        mjpegRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SubStream0
                                                            | ChannelStreamTypes.SubStream1
                                                            | ChannelStreamTypes.SubStream32
                                                            | ChannelStreamTypes.SubStream64
                                                            | ChannelStreamTypes.DetectionSubStream;
        pluginHost.RegisterMediaStreamInfo(mjpegRegInfo);

        var mpeg4RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            ConnectionType = NetworkConnectionTypes.UdpAndTcp,
            StreamFormat = VideoStreamFormats.MPEG4
        };
        mpeg4RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SubStream0
                                                            | ChannelStreamTypes.SubStream1
                                                            | ChannelStreamTypes.SubStream32
                                                            | ChannelStreamTypes.SubStream64
                                                            | ChannelStreamTypes.DetectionSubStream;
        // Unlike the two registrations above, MPEG4 goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat rather than a direct call on the plugin host.
        MediaStreamRegistrar.RegisterIfKnownFormat(pluginHost, mpeg4RegInfo);
    }

}
