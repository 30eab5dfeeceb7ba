using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;

public static class PluginRegistrar
{
    /// <summary>
    /// Shared registration for a device with embedded storage; the caller supplies the identity and
    /// discovery kit, and capabilities, archive and streams are fixed here.
    /// </summary>
    public static void RegisterDevice(IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = brandName,
            DevTypeModelName = modelName,
            GetDiscoveryKit = () => discoveryKit,
            Capabilities = DevType_Capabilities.TimeSync | DevType_Capabilities.Eventing | DevType_Capabilities.EmbeddedArchive
                | DevType_Capabilities.DeviceCapabilities | DevType_Capabilities.ExternalDevicesPorts,
            StorageType = DeviceStorageType.Embedded,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = (conParams, subParams) =>
            {
                CameraService cameraService = new CameraService(conParams, subParams);
                cameraService.CapabilitiesProvider = new DeviceCapabilitiesProvider2(conParams);
                cameraService.ArchiveFragmentProvider = new ArchiveFragmentReader2(conParams);
                // Both archive channels use the same reader type, but only ArchiveV1 appears in
                // the supported types registered below.
                cameraService.StreamClasses[ChannelStreamTypes.ArchiveV1] = typeof(ArchiveSubStream3);
                cameraService.StreamClasses[ChannelStreamTypes.ArchiveV2] = typeof(ArchiveSubStream3);
                cameraService.StreamClasses[ChannelStreamTypes.V1] = typeof(SubStreamSource);
                cameraService.StreamClasses[ChannelStreamTypes.V3] = typeof(SubStreamSource);
                // V2 and V4 are bound only when exactly two substreams are supplied.
                if (subParams.Length == 2)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.V2] = typeof(SubStreamSource);
                    cameraService.StreamClasses[ChannelStreamTypes.V4] = typeof(SubStreamSource);
                }
                return cameraService;
            }
        };
        host.RegisterDevType(regInfo);
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, regInfo.DeviceTypeGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.Mjpeg, VideoStreamFormats.H265 },
            NetworkConnectionTypes.Http,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = ChannelStreamTypes.V1 | ChannelStreamTypes.V2 | ChannelStreamTypes.V3 | ChannelStreamTypes.V4 | ChannelStreamTypes.ArchiveV1,
                SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Resolution, DeviceParameters.Resolution }
            });
    }
}
