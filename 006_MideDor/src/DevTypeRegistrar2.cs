/*
 * Registers one camera device type with the plugin host from a caller-supplied id, brand, model
 * name and PTZ factory, then registers three media-stream descriptions for that same id. The
 * device-type record carries a camera-service factory lambda that the host calls for each
 * connection. Each call builds a CameraService, wires its own PTZ and output controllers, and maps
 * stream types to frame-provider classes. The media-stream records refer back to the device type
 * only through the shared cameraId, so every registration made here uses the same GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SeeCom.Models.SNP.Alarm;
using ChannelStreamTypes = Gardalor.IpDevices.ChannelStreamTypes;
using SeeComSnpAfSeekingSubStream = SeeComSnpRtspStream;

/// <summary>
/// Holds no state, so its one method can be called for any number of device ids, and each call
/// produces an independent set of registrations.
/// </summary>
internal static class DevTypeRegistrar2
{
    /// <summary>
    /// ptzControllerCreator is not called here. The service factory captures it and invokes it once
    /// for each CameraService it creates, so each service gets a controller built from its own
    /// connection parameters.
    /// </summary>
    public static void InitializeClone(IPluginHost host, 
                                       Guid cameraId,
                                       string brandName,
                                       string modelName,
                                       Func<ConnectionParameters, IPtzController> ptzControllerCreator)
    {
        // The capabilities advertise video, PTZ, digital inputs and outputs, and external ports
        // together. The single default port descriptor is the only external port offered.
        var devTypeRegInfo = new DevType_RegInfo
                                 {
                                     DeviceTypeGuid = cameraId,
                                     DevTypeModelName = modelName,
                                     DevTypeBrandName = brandName,
                                     Capabilities = DevType_Capabilities.CheckMediaConnection
                                                    | DevType_Capabilities.Video
                                                    | DevType_Capabilities.Ptz
                                                    | DevType_Capabilities.DigitalInputs
                                                    | DevType_Capabilities.DigitalOutputs
                                                    | DevType_Capabilities.ExternalNetworkPorts,

                                     ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                                          {
                                                                              NetworkPortCatalog.DefaultPortDescriptor
                                                                          },

                                     GetCameraService = (conParam, subParams) =>
                                                            {
                                                                // Built fresh on each host request. The controller
                                                                // returned by ptzControllerCreator is assigned to
                                                                // ArchiveSourceProvider, and a new
                                                                // SeeComSnpAfOutputsController for the same
                                                                // connection becomes AlarmSource, so no controller
                                                                // is shared between services.
                                                                var cameraSrvrProvider =
                                                                    new CameraService(conParam,
                                                                                      subParams)
                                                                        {
                                                                            ArchiveSourceProvider =
                                                                                ptzControllerCreator(conParam),

                                                                            AlarmSource =
                                                                                new SeeComSnpAfOutputsController(
                                                                                conParam)
                                                                        };

                                                                // SeeComSnpAfSeekingSubStream is an alias of
                                                                // SeeComSnpRtspStream, so primary video and main
                                                                // sound both come from that RTSP provider, which
                                                                // uses the plain media path for the main stream.
                                                                cameraSrvrProvider.
                                                                    StreamClasses[ChannelStreamTypes.Primary] =
                                                                    typeof (SeeComSnpAfSeekingSubStream);

                                                                cameraSrvrProvider.
                                                                    StreamClasses[ChannelStreamTypes.SoundMainStream
                                                                        ] =
                                                                    typeof (SeeComSnpAfSeekingSubStream);

                                                                // Both overlay stream types are served by
                                                                // SeeComSnpAfAlarmSubStream rather than by the RTSP
                                                                // provider.
                                                                cameraSrvrProvider.
                                                                    StreamClasses[ChannelStreamTypes.
                                                                                         MainVideoOverlay]
                                                                    =
                                                                    typeof (SeeComSnpAfAlarmSubStream);
                                                                cameraSrvrProvider.
                                                                    StreamClasses[ChannelStreamTypes.
                                                                                         MainPrimaryOverlay]
                                                                    =
                                                                    typeof (SeeComSnpAfAlarmSubStream);


                                                                // Extra video and alternate sound are mapped only
                                                                // when exactly two sub-stream parameter sets are
                                                                // passed. With any other count the service exposes
                                                                // just primary, main sound and the two overlays,
                                                                // while the media-stream records below still list
                                                                // the extra and alternate types.
                                                                if (subParams.Length == 2)
                                                                {
                                                                    cameraSrvrProvider.
                                                                        StreamClasses[
                                                                        ChannelStreamTypes.ExtraStream
                                                                        ] =
                                                                        typeof (SeeComSnpAfSeekingSubStream);

                                                                    cameraSrvrProvider.
                                                                        StreamClasses[
                                                                            ChannelStreamTypes.SoundAltStream
                                                                        ] =
                                                                        typeof (SeeComSnpAfSeekingSubStream);
                                                                }

                                                                return cameraSrvrProvider;
                                                            }
                                 };

        // Registered before the media-stream records that reference the same cameraId.
        host.RegisterDevType(devTypeRegInfo);

        // The three records differ only in StreamFormat (MPEG-4, JPEG, H.264). Each uses RTSP over
        // HTTP and lists the same six stream types, so choosing a format does not narrow which
        // channels are available.
        var mediaStreamInfo1 = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid
                                           = cameraId,

                                       StreamFormat
                                           = VideoStreamFormats.Mpeg4,

                                       ConnectionType
                                           = NetworkConnectionTypes.StandardRtspOverHttp,
                                   };

        // The flags are OR-ed into one mask, and the six types listed are exactly the ones the
        // service factory can map.
        mediaStreamInfo1.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary
              | ChannelStreamTypes.ExtraStream
              | ChannelStreamTypes.SoundMainStream
              | ChannelStreamTypes.SoundAltStream
              | ChannelStreamTypes.MainVideoOverlay
              | ChannelStreamTypes.MainPrimaryOverlay;

        host.RegisterMediaStreamInfo(mediaStreamInfo1);

        var mediaStreamInfo2 = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid
                                           = cameraId,

                                       StreamFormat
                                           = VideoStreamFormats.Jpeg,

                                       ConnectionType
                                           = NetworkConnectionTypes.StandardRtspOverHttp,
                                   };

        mediaStreamInfo2.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary
              | ChannelStreamTypes.ExtraStream
              | ChannelStreamTypes.SoundMainStream
              | ChannelStreamTypes.SoundAltStream
              | ChannelStreamTypes.MainVideoOverlay
              | ChannelStreamTypes.MainPrimaryOverlay;

        host.RegisterMediaStreamInfo(mediaStreamInfo2);

        var mediaStreamInfo3 = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid
                                           = cameraId,

                                       StreamFormat
                                           = VideoStreamFormats.H264,

                                       ConnectionType
                                           = NetworkConnectionTypes.StandardRtspOverHttp,
                                   };

        mediaStreamInfo3.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary
              | ChannelStreamTypes.ExtraStream
              | ChannelStreamTypes.SoundMainStream
              | ChannelStreamTypes.SoundAltStream
              | ChannelStreamTypes.MainVideoOverlay
              | ChannelStreamTypes.MainPrimaryOverlay;

        // Unlike the MPEG-4 and JPEG records, the H.264 record goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat rather than straight to
        // host.RegisterMediaStreamInfo.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaStreamInfo3);
    }
}
