/*
 * Builds and registers a device type with the plugin host, along with two media stream
 * descriptions for it, all tied to the caller's device type GUID. The device type carries a camera
 * service factory lambda that the host can invoke later with connection and substream parameters.
 * That lambda picks a frame source class for each channel stream type from the video format of the
 * first and, if present, second substream. The populated device registration is returned to the
 * caller after both media stream registrations have been submitted.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public static class DevTypeRegistrar
{
    /// <summary>
    /// Registers the device type first and then the MJPEG and H264 stream descriptions, all under
    /// devTypeGuid; host, devTypeGuid and the two names are stored or passed on as given.
    /// </summary>
    public static DevType_RegInfo BuildDevTypeRegInfo(IPluginHost host, Guid devTypeGuid, string devModelName, string devBrandName)
    {
        //Register device type
        DevType_RegInfo regInfoNVR = new DevType_RegInfo()
        {
            DeviceAlternativeGuids = new Guid[] {  
                Guid.Parse("EABB057F-8DE4-4E6F-9545-897A7E758596"),
                Guid.Parse("05FE9282-0CD0-4469-B4C6-6AEAF29987D6"),
                Guid.Parse("B39F93B0-3229-488D-A6CD-58C9C3AB6AB6") } , 
            DeviceTypeGuid = devTypeGuid ,
            DevTypeModelName = devModelName,
            DevTypeBrandName = devBrandName,
            //We can not detect ptz state for all devices/channels, so we think, that all cams may be ptz cams.
            Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.Video | DevType_Capabilities.Audio | DevType_Capabilities.Ptz,
            SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(8000,1400),
            GetCameraService = (conParam, subParams) =>
            {
                // The factory runs on each invocation of GetCameraService, so every call yields a
                // new CameraService with its own archive and alarm helpers built from the same
                // connection parameters.
                CameraService streamFactory = new CameraService(conParam, subParams)
                {
                    ArchiveSourceProvider = new FwPtzController(conParam),
                    AlarmSource = new StreamHelper2(conParam)
                };

                // Sound is mapped whatever the video formats are, so a substream in an unhandled
                // format still leaves the sound stream registered.
                streamFactory.StreamClasses[ChannelStreamTypes.Sound] = typeof(FirstStreamHandler);


                // subParams[0] is read without a length check, so the factory expects at least one
                // substream; a first substream format other than H264 or MJPEG leaves the primary
                // group without a frame source class.
                if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                {
                    streamFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof (H264FrameSource);
                    streamFactory.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(H264FrameSource);
                    streamFactory.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(H264FrameSource);
                    streamFactory.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(H264FrameSource);
                }
                else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    streamFactory.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegFrameSource2);
                    streamFactory.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(MjpegFrameSource2);
                    streamFactory.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(MjpegFrameSource2);
                    streamFactory.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(MjpegFrameSource2);
                }

                // The extra group is configured only when there are exactly two substreams; one
                // substream leaves ExtraStream and ExtraArchiveStream unmapped, and three or more
                // skip this block.
                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                    {
                        streamFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264FrameSource);
                        streamFactory.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264FrameSource);
                        // Extra2Stream and Extra3Stream were set by the first-substream block and
                        // are overwritten here, so the second substream's format wins; for
                        // example, H264 then MJPEG gives Primary and PrimarySecondary H264 but
                        // ExtraStream, ExtraArchiveStream, Extra2Stream and Extra3Stream MJPEG.
                        streamFactory.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(H264FrameSource);
                        streamFactory.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(H264FrameSource);      
                    }
                    else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        streamFactory.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegFrameSource2);
                        streamFactory.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(MjpegFrameSource2);
                        streamFactory.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(MjpegFrameSource2);
                        streamFactory.StreamClasses[ChannelStreamTypes.Extra3Stream] = typeof(MjpegFrameSource2);
                    }
                }
                return streamFactory;
                        
            } 
        };

        // The device type is registered before the stream descriptions, which reference it only
        // through the shared devTypeGuid.
        host.RegisterDevType(regInfoNVR);

        //Register the list of supported streams
        MediaStream_RegInfo mStreamRegInfoMjpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp,
        };

        // Both the MJPEG and H264 descriptions advertise the same seven stream types, matching
        // every key the camera service factory can map.
        mStreamRegInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Sound
                                                                | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
        // Both parameter arrays hold two elements left at their default values; nothing here fills
        // them.
        mStreamRegInfoMjpeg.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mStreamRegInfoMjpeg.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mStreamRegInfoMjpeg);

        // Same shape as the MJPEG description, differing only in StreamFormat, over RTSP/RTP on
        // UDP.
        MediaStream_RegInfo mStreamRegInfo264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RtspRtpUdp,
        };

        mStreamRegInfo264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Sound
                                                          | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream;
        mStreamRegInfo264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mStreamRegInfo264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mStreamRegInfo264);
        // The returned object is the same instance already handed to RegisterDevType, so later
        // changes to it are not made on a copy.
        return regInfoNVR;
    }
}
