/*
 * Registers one device type with the plugin host, then registers a media stream description that
 * reuses its GUID. The device type reports archive support on internal storage, a detection
 * network port and G.711 A-law output sound. Its factory delegate builds a fresh CameraService for
 * each connection, with its own archive provider and a map from channel stream types to provider
 * classes.
 */
using System;
using System.Runtime.InteropServices;
using Basic;
using Basic.Device.CameraService;
using Basic.Server.CameraSettings;
using Basic.Server.Devices.IpDevices;
using Basic.Utils.Common.Logging;
using Basic.Utils.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;

namespace MideDor.DevCon.Protect
{
    internal class DeviceRegistration
    {
        /// <summary>
        /// The device type GUID comes from c, the brand name from e and the model name from f, and
        /// both registrations are made on b.
        /// </summary>
        public static void RegisterDeviceType(IPluginHost b, Guid c, string e, string f)
        {
            var _RegInfo = new DevType_RegInfo()
            {
                DeviceTypeGuid = c
            };
            _RegInfo.DevTypeModelName = f;
            _RegInfo.DevTypeBrandName = e;

            // The flags are combined as long values and cast back, which adds SupportsArchive to
            // the default capability set.
            _RegInfo.Capabilities = (DevType_Capabilities)((long)DevType_Capabilities.Default
                                                            | (long)DevType_Capabilities.SupportsArchive);
            _RegInfo.StorageType = DeviceStorageType.InternalStorage;
            // Playback speeds come from ArchiveSubStream4, the same class mapped to the Audio and
            // Rtsp3 stream types below.
            _RegInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;

            _RegInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor> { DetectionPortDescriptors.CaldabexDetectionPort };

            _RegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);

            // The delegate receives one connection's parameters and substream set, and every call
            // builds a new CameraService and a new ArchiveFragmentProvider11.
            _RegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                var iPeNet = new CameraService(conParam, subParams);
                iPeNet.ArchiveProvider = new ArchiveFragmentProvider11(conParam);

                // Smart, Smart1 and Smart2 all map to the detection substream class, and Mjpeg1
                // and Mjpeg2 map to FrameStreamProvider.
                iPeNet.SubStreamTypes[ChannelStreamTypes.Smart1] = typeof(iTech_IPe_PTZ_DetectionSubStream);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Smart2] = typeof(iTech_IPe_PTZ_DetectionSubStream);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Smart] = typeof(iTech_IPe_PTZ_DetectionSubStream);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Mjpeg1] = typeof(FrameStreamProvider);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Mjpeg2] = typeof(FrameStreamProvider);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Audio] = typeof(ArchiveSubStream4);
                iPeNet.SubStreamTypes[ChannelStreamTypes.Rtsp3] = typeof(ArchiveSubStream4);

                // Mpeg2 and Mpeg4 get a provider only when exactly two substream parameter sets
                // are passed, so with one or three sets neither key is added.
                if (subParams.Length == 2)
                {
                    iPeNet.SubStreamTypes[ChannelStreamTypes.Mpeg2] = typeof(FrameStreamProvider);
                    iPeNet.SubStreamTypes[ChannelStreamTypes.Mpeg4] = typeof(FrameStreamProvider);
                }
                return iPeNet;
            };
            // The device type is registered before the media stream info that points back to its
            // GUID.
            b.RegisterDevType(_RegInfo);

            // Both RTSP over TCP and RTSP over UDP are declared for the MPEG-1 stream format.
            MediaStream_RegInfo regInfo = new MediaStream_RegInfo()
            {
                DeviceTypeGuid = _RegInfo.DeviceTypeGuid,
                StreamFormat = VideoStreamFormats.Mpeg1,
                ConnectionType = NetworkConnectionTypes.RtspTcp | NetworkConnectionTypes.RtspUdp,
            };
            // The supported stream types are combined as bit flags into a single value.
            regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg1 | ChannelStreamTypes.Mpeg2 | ChannelStreamTypes.Mjpeg2 |
                                                        ChannelStreamTypes.Smart | ChannelStreamTypes.Smart1 | ChannelStreamTypes.Smart2 |
                                                        ChannelStreamTypes.Audio | ChannelStreamTypes.Rtsp3;
            b.RegisterMediaStreamInfo(regInfo);
        }
    }
}
