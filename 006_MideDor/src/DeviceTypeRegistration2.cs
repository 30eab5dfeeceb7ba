/*
 * Registers one camera device type with the plugin host, then three stream-format records for the
 * same device type GUID. The device record's capabilities, codec, port descriptors and cloud
 * storage type are fixed, and only the GUID, names, discovery kit and alternative GUIDs come from
 * the caller. Its GetCameraService lambda builds a CameraService from connection and sub-stream
 * parameters, mapping each channel stream type to the class that serves it. H264 and IP_MPEG2
 * records go straight to the host, while the MJPEG record is passed through
 * MediaStreamRegistrar.RegisterIfKnownFormat.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx;

internal class DeviceTypeRegistration2
{
    /// <summary>
    /// When discoveryKit is omitted, the captured GetDiscoveryKit lambda returns null. When
    /// alternativeGuids is omitted, null is stored as it stands.
    /// </summary>
    public static void RegisterDevice(Gardalor.IPluginHost host, Guid devTypeGuid, string brand, string model, Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = null, Guid[] alternativeGuids = null)
    {
        var devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = () => discoveryKit,
            DevTypeModelName = model,
            DevTypeBrandName = brand,
            DeviceAlternativeGuids = alternativeGuids,
            SupportedOutputSoundCodec = new G711AOutputSoundCodec(320),
            Capabilities = DevType_Capabilities.SingleChannelStreamCapable |
                           DevType_Capabilities.RequestsUserCredentials |
                           DevType_Capabilities.SupportsArchivePlayback |
                           DevType_Capabilities.SupportsRecording |
                           DevType_Capabilities.LiveSoundCapable |
                           DevType_Capabilities.AudioBackChannelOutputCapable,
            ArchivePlaybackSpeeds = ArchivePlaybackStream2.ArchivePlaybackSpeeds,
            StorageType = Gardalor.Config.DeviceStorageType.Cloud,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
                LtvCameraPlugin.DataPortDescriptor,
            },
            GetCameraService = (conParam, subParams) =>
            {
                // Archive access for this service goes through an ArchiveOnlyStream built from the
                // same connection parameters.
                var camSrv = new CameraService(conParam, subParams)
                {
                    ArchiveProvider = new ArchiveOnlyStream(conParam)
                };
                // PTZ, event and metadata streams all share one sub-stream class, and primary live
                // video and sound both use RtspStreamSource4.
                camSrv.SubStreamTypes[ChannelStreamTypes.PtzStream] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);
                camSrv.SubStreamTypes[ChannelStreamTypes.EventStream] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);
                camSrv.SubStreamTypes[ChannelStreamTypes.MetaData] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);
                camSrv.SubStreamTypes[ChannelStreamTypes.ArchiveVideoStream] = typeof(ArchivePlaybackStream2);
                camSrv.SubStreamTypes[ChannelStreamTypes.LiveVideoStream] = typeof(RtspStreamSource4);
                camSrv.SubStreamTypes[ChannelStreamTypes.LiveSoundStream] = typeof(RtspStreamSource4);

                // Secondary live streams are mapped only when exactly two sub-stream parameter
                // sets arrive. With one set, or with three, these two entries are not added.
                if (subParams.Length == 2)
                {
                    camSrv.SubStreamTypes[ChannelStreamTypes.SecondaryLiveVideoStream] = typeof(RtspStreamSource4);
                    camSrv.SubStreamTypes[ChannelStreamTypes.SecondaryLiveSoundStream] = typeof(RtspStreamSource4);
                }

                return camSrv;
            },
        };

        host.RegisterDevType(devTypeRegInfo);

        var mediaStreamRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.D3_P_D4,
        };
        // The H264 record claims every stream type through AnyStream.
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AnyStream;
        host.RegisterMediaStreamInfo(mediaStreamRegInfo);

        var mediaStreamJpegRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.D3_P_D4,
        };
        mediaStreamJpegRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AnyStream;
        // Unlike the other two records, the MJPEG record is not passed to
        // host.RegisterMediaStreamInfo directly.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaStreamJpegRegInfo);

        var mediaStreamRegInfoIp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.IP_MPEG2,
            ConnectionType = NetworkConnectionTypes.D3_P_D4,
        };
        // IP_MPEG2 is declared only for secondary live streams, metadata, PTZ and events. Primary
        // live and archive streams are not in this set.
        mediaStreamRegInfoIp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SecondaryLiveVideoStream | ChannelStreamTypes.SecondaryLiveSoundStream | ChannelStreamTypes.MetaData
                                                                 | ChannelStreamTypes.PtzStream | ChannelStreamTypes.EventStream;
        host.RegisterMediaStreamInfo(mediaStreamRegInfoIp);
    }
}
