/*
 * Registers one network-video-recorder device type with the plugin host, then the media stream
 * formats it offers. RegisterDeviceType fills a DevType_RegInfo with the names, capability flags,
 * storage type, playback speeds and the SOAP port. It attaches a factory delegate that builds a
 * CameraServiceProvider with stream, alarm and PTZ helpers and a map from channel stream type to
 * substream class. It then registers the device type, and last the MJPEG and MPEG4 formats over
 * the ICMP_WCFsoap connection type for the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.CALLEVEL.NVR.RNE_xxx_02.IO;

static class DeviceTypeRegistration
{
    /// <summary>
    /// The method reqisters the camera in the system
    /// </summary>
    /// <param name="host"></param>
    /// <param name="devTypeGuid"></param>
    public static void RegisterDeviceType(IPluginHost host, Guid devTypeGuid, string sBrandName, string sModelName)
    {
        // This GUID ties the device type to the media stream registration at the end of the
        // method, so both must use the same devTypeGuid.
        var devTypeRegInfo = new DevType_RegInfo { DeviceTypeGuid = devTypeGuid };
        devTypeRegInfo.DevTypeModelName = sModelName;
        devTypeRegInfo.DevTypeBrandName = sBrandName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.SecondaryStatuses |
                                      DevType_Capabilities.NativeMotionDetection |
                                      DevType_Capabilities.ArchiveVideoGrayscaleMode |
                                      DevType_Capabilities.NetworkConnectionTypeSetup |
                                      DevType_Capabilities.EnableDisableFacialUnblur |
                                      DevType_Capabilities.PtzMaintenance |
                                      DevType_Capabilities.CustomCommandsFromInterface |
                                      DevType_Capabilities.ArchiveVideo_Codec_Resolution_Fps_Compression_Settings;

        devTypeRegInfo.StorageType = DeviceStorageType.NetworkVideoRecorder;
        // Archive playback is offered at normal speed, 1.0, only.
        devTypeRegInfo.ArchivePlaybackSpeeds = new[] { 1.0 };
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
        {
            NetworkPortDescriptors.SoapCamExtPort
        };

        // The delegate is stored here, not run; each time it is invoked it builds a new provider,
        // and its three helpers all get the same connection parameters.
        devTypeRegInfo.GetCameraService = (conParam, subParams) => {
            var cameraServiceProvider = new CameraServiceProvider(conParam, subParams)
            {
                streamProvider = new DetectionStreamProvider(conParam),
                alarmController = new AlarmOutputController(conParam),
                ptzController = new DvrPtzController(conParam)
            };

            // Each stream type key selects the substream class created for it; Unknown and
            // Encoding share StandardSubStream, while UDP retransmission and motion zone
            // configuration each get their own class.
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Unknown] = typeof(StandardSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Encoding] = typeof(StandardSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInUdp] = typeof(AlternateSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.ConfigureMotionDetectionZones] = typeof(Ltv_Rne_DetectionSubStream);

            // History push and HTTP retransmission are mapped only when subParams has a length of
            // exactly two; with any other length those stream types get no substream class in this
            // provider.
            if (subParams.Length == 2)
            {
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.HistoryInPush] = typeof(StandardSubStream);
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInHttp] = typeof(StandardSubStream);
            }

            return cameraServiceProvider;
        };

        host.RegisterDevType(devTypeRegInfo);

        // Both formats are registered below with one shared capability set of six stream types
        // combined as flags.
        var mediaStreamFormats = new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 };

        MediaStreamRegistrationExtensions.RegisterMediaStreams(
             host,
             devTypeGuid,
             mediaStreamFormats,
             NetworkConnectionTypes.ICMP_WCFsoap,
             new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.RetransmissionInUdp |
                                ChannelStreamTypes.ConfigureMotionDetectionZones | ChannelStreamTypes.RetransmissionInHttp | ChannelStreamTypes.Encoding | ChannelStreamTypes.HistoryInPush
                 | ChannelStreamTypes.Unknown });
    }
};
