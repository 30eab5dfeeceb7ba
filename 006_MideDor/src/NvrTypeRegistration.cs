/*
 * Registers a multi-channel NVR device type with on-device storage, then one H264 RTSP
 * stream-format record for it. The GetCameraService lambda maps live video and sound to
 * NvrLiveSubStream, and adds their auxiliary versions when two sub-stream parameter sets are
 * given. It also sets a MideDorArchiveSourceProvider and maps the primary archive to
 * RtspArchiveFrameProvider. The stream-format record lists only the live stream types.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using System.Net.Sockets;

internal partial class NvrTypeRegistration
{
    /// <summary>
    /// When discoveryKit is omitted, GetDiscoveryKit returns null. The alternative GUIDs are stored
    /// as passed, null included.
    /// </summary>
    public static void RegisterNvrDevice(Gardalor.IPluginHost host, Guid devTypeGuid, string brand, string model, Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = null, Guid[] alternativeGuids = null)
    {
        var devTypeRegInfo = new DevType_RegInfo();
            devTypeRegInfo.DeviceTypeGuid = devTypeGuid;
            devTypeRegInfo.GetDiscoveryKit = () => discoveryKit;
            devTypeRegInfo.DevTypeModelName = model;
            devTypeRegInfo.DevTypeBrandName = brand;
            devTypeRegInfo.DeviceAlternativeGuids = alternativeGuids;
            devTypeRegInfo.Capabilities = DevType_Capabilities.DevType_DoHaveMultipleChannels
                           | DevType_Capabilities.Archive
                           | DevType_Capabilities.Archive
                           | DevType_Capabilities.Can_SetUserNameAndPass
                           | DevType_Capabilities.Ptz;
            devTypeRegInfo.StorageType =  DeviceStorageType.OnDevice;
            // Only the default port descriptor is declared; there is no extra data port.
            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            };
            devTypeRegInfo.GetCameraService = (conParam, subParams) =>
                {
                    var camSrv = new CameraService(conParam, subParams);
                    camSrv.SubStreamTypes[ChannelStreamTypes.VideoLive] = typeof(NvrLiveSubStream);
                    camSrv.SubStreamTypes[ChannelStreamTypes.SoundLive] = typeof(NvrLiveSubStream);
                    // The archive provider is built from the same connection parameters as the
                    // service.
                    camSrv.ArchiveProvider = new MideDorArchiveSourceProvider(conParam);

                    // Auxiliary live streams are added only for exactly two sub-stream parameter
                    // sets.
                    if (subParams.Length == 2)
                    {
                        camSrv.SubStreamTypes[ChannelStreamTypes.VideoLiveAux] = typeof(NvrLiveSubStream);
                        camSrv.SubStreamTypes[ChannelStreamTypes.SoundLiveAux] = typeof(NvrLiveSubStream);
                    }
                    // DayArchiveStream (protected constructor) is the base of the out TimezoneArchiveStream.cs, built as
                    // RtspArchiveFrameProvider: the device-zone chID path with the plain ArchiveQueryBase2.
                    camSrv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(RtspArchiveFrameProvider);
                    return camSrv;
                };

        host.RegisterDevType(devTypeRegInfo);

        var mediaStreamRegInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = devTypeGuid,
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.Rtsp,
            };
        // Only the four live types are listed here, so PrimaryArchive is not part of this H264
        // RTSP record.
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.VideoLive |
                                                               ChannelStreamTypes.VideoLiveAux |
                                                               ChannelStreamTypes.SoundLive |
                                                               ChannelStreamTypes.SoundLiveAux;
        host.RegisterMediaStreamInfo(mediaStreamRegInfo);
    }
}
