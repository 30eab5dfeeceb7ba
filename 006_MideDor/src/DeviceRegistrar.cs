/*
 * Registers a camera model with the plugin host as two records keyed by the same GUID. The first
 * is a device-type record covering capabilities, on-device storage, playback speeds, the HTTP port
 * and sound codec handling. The second is a media-stream record for RTSP H.264. The device-type
 * record also carries factories the host calls later. One of them builds a camera service per
 * connection and maps each channel stream type to the stream class that serves it.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

internal class DeviceRegistrar
{
    public static void RegisterDeviceType(IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit = null)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = brandName,
            DevTypeModelName = modelName,
            Capabilities = DevType_Capabilities.Ptz
                           | DevType_Capabilities.Sound
                           | DevType_Capabilities.OutputSound
                           | DevType_Capabilities.Archive
                           | DevType_Capabilities.Detection,
            StorageType = DeviceStorageType.OnDevice,
            ArchivePlaybackSpeeds = PsiaArchiveFrameProvider.PlaybackSpeeds,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { HttpPortDescriptors.HttpPort },
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = conParam => new IsapiAudioChannelClient(conParam).GetOutputSoundCodec(),
            GetCameraService = (conParams, subStreamParams) =>
            {
                // One input-proxy client is made per camera service and handed to the archive
                // finder as its connection helper, so archive-channel lookups go through it
                // instead of a new plain ISAPI client.
                var inputProxy = new InputProxyService(conParams);
                var service = new CameraService(conParams, subStreamParams)
                {
                    ArchiveProvider = new ArchiveFragmentFinder(conParams, null, inputProxy)
                };
                // Map keys are requested stream types and values are the Type the service
                // instantiates for that request.
                service.StreamTypeMap[ChannelStreamTypes.Primary] = typeof(PrimaryLiveStream);
                service.StreamTypeMap[ChannelStreamTypes.PrimarySecondary] = typeof(PrimaryLiveStream);
                service.StreamTypeMap[ChannelStreamTypes.ArchiveVideo] = typeof(PlaybackStream);
                service.StreamTypeMap[ChannelStreamTypes.OutputSound] = typeof(TwoWayAudioStream);
                // Extra and extra-archive streams are mapped only when exactly two sub-stream
                // parameter sets are supplied; with any other count, those types get no entry in
                // this map.
                if (subStreamParams.Length == 2)
                {
                    service.StreamTypeMap[ChannelStreamTypes.ExtraStream] = typeof(PrimaryLiveStream);
                    service.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] = typeof(PrimaryLiveStream);
                }
                return service;
            }
        };
        // Without a kit, GetDiscoveryKit keeps whatever value the registration object already
        // holds.
        if (discoveryKit != null)
        {
            regInfo.GetDiscoveryKit = () => discoveryKit;
        }
        // The device type is registered before its media-stream info.
        host.RegisterDevType(regInfo);

        var mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            ConnectionType = NetworkConnectionTypes.Rtsp,
            StreamFormat = VideoStreamFormats.H264
        };
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                            | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.PrimarySecondary
                                                            | ChannelStreamTypes.ExtraArchiveStream
                                                            | ChannelStreamTypes.OutputSound;
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }
}
