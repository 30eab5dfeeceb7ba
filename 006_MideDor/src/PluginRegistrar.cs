/*
 * Builds and registers one complete device type from a GUID, a brand, a model name and a discovery
 * kit; HilloPlugin calls it from its registration step. The registration info declares archive on
 * device storage and a camera service factory that wires the capabilities provider, the archive
 * fragment reader and the stream classes. Media stream entries for three formats over HTTP are
 * then registered for the same GUID.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using MideDor;

public static class PluginRegistrar
{
    public static void RegisterDevice(IPluginHost host, Guid deviceTypeGuid, string brandName, string modelName, DiscoveryKit discoveryKit)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = brandName,
            DevTypeModelName = modelName,
            GetDiscoveryKit = () => discoveryKit,
            Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.EventStreamSupported | DevType_Capabilities.Archive
                | DevType_Capabilities.AgeCommand | DevType_Capabilities.ExternalNetworkPorts,
            StorageType = DeviceStorageType.OnDevice,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = (conParams, subParams) =>
            {
                // Each invocation creates its own capabilities provider and
                // ArchiveFragmentReader5, and that reader in turn builds its own
                // RecordsUrlBuilder.
                CameraService cameraService = new CameraService(conParams, subParams);
                cameraService.CapabilitiesProvider = new DeviceCapabilitiesProvider2(conParams);
                cameraService.ArchiveFragmentProvider = new ArchiveFragmentReader5(conParams);
                // Both archive channels use the same reader type, but only PrimaryArchive appears in
                // the supported types registered below.
                cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream3);
                cameraService.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream3);
                // Primary and PrimarySecondary are bound whatever the substream count is.
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(SubStreamSource);
                cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(SubStreamSource);
                // ExtraStream and ExtraArchiveStream are bound only when exactly two substreams are supplied.
                if (subParams.Length == 2)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SubStreamSource);
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(SubStreamSource);
                }
                return cameraService;
            }
        };
        host.RegisterDevType(regInfo);
        // Audio, motion, IO and event channel types are not listed here, and none of them is bound
        // in the map above.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, regInfo.DeviceTypeGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.Mjpeg, VideoStreamFormats.H265 },
            NetworkConnectionTypes.Http,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimaryArchive,
                SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.Resolution, DeviceParameters.Resolution }
            });
    }
}
