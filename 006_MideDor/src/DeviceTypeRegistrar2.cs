/*
 * Registers one device type with the plugin host and then its media stream formats. The
 * device-type record carries brand, model, capabilities, the RTSP port, a sound codec factory and
 * a camera service factory that maps each channel stream type to the substream class handling it.
 * Four stream formats follow under the same device type guid: MJPEG without archive types, and
 * H264, H265 and MPEG4 with main and sub archive.
 */
using System;
using System.Collections.Generic;
using Basic;
using Basic.Attributes;
using Basic.Exceptions;
using Basic.Configurator;
using Basic.EnumerationAttributes;
using Basic.Utils;
using Basic.Crypto;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Caching;
using Gardalor.IpDevices.NetworkInterfaces;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Storage;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.DelayProviding;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices.Diagnostics;
using Gardalor.IpDevices.Enums;

using System.Streaming;
using System.Streaming.Samplers;
using System.Web;

using Basic.Data.Sql;
using Gardalor.IpDevices.Streaming;
using Newtonsoft.Json;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;

internal class DeviceTypeRegistrar2
{
    /// <summary>
    /// discoveryKit and deviceAlternativeGuids may be null; the kit is captured by the lambda and
    /// handed back on each call.
    /// </summary>
    public static void RegisterDeviceType(IPluginHost host, Guid deviceTypeGuid, string brand, string model, DiscoveryKit discoveryKit = null, Guid[] deviceAlternativeGuids = null)
    {
       var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            GetDiscoveryKit = () => discoveryKit,
            DeviceAlternativeGuids = deviceAlternativeGuids,
            DevTypeModelName = model,
            DevTypeBrandName = brand,
            ArchivePlaybackSpeeds = ArchiveStreamBase.MediumPlaybackSpeeds,
            Capabilities = DevType_Capabilities.SoundSupport |
                           DevType_Capabilities.ArchiveSoundSupport |
                           DevType_Capabilities.SoundNoiseFilter |
                           DevType_Capabilities.PtzSupport |
                           DevType_Capabilities.DisplayTime |
                           DevType_Capabilities.NetworkMotionDetection,
            StorageType = DeviceStorageType.Remote,
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = cp =>
            {
                // A new SoundCodecFactory is built on each call from the connection parameters
                // passed in, so the codec is chosen per device connection.
                var pm = new SoundCodecFactory(cp);
                return pm.GetSupportedOutputSoundCodec();
            },
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { CommonNetworkPorts.RtspPort },
            GetCameraService = (cp, subParams) =>
            {
                // A fresh service is built on each call, with PTZ, device and archive drivers all
                // bound to the same connection parameters.
                var service = new IsapiCameraService(cp, subParams)
                {
                    PtzControlDriver = new PtzChannelController(cp),
                    DeviceDriver = new IsapiDeviceService(cp),
                    ArchiveDriver = new ArchiveFragmentProvider(cp, null, null),
                };

                /*substreams of the service*/
                service.SubStreamTypes[ChannelStreamTypes.Alarm] = typeof(IsapiAlarmSubstream);
                // Sound maps to AlarmSubstream, which sends frames to the device rather than
                // receiving them.
                service.SubStreamTypes[ChannelStreamTypes.Sound] = typeof(AlarmSubstream);
                service.SubStreamTypes[ChannelStreamTypes.Event] = typeof(AlertStreamService);
                service.SubStreamTypes[ChannelStreamTypes.MainArchive] = typeof(IsapiVideoSubstream);
                service.SubStreamTypes[ChannelStreamTypes.SubArchive] = typeof(IsapiVideoSubstream);
                // MainArchive and SubArchive share IsapiVideoSubstream with live video, while
                // RawArchive gets its own class.
                service.SubStreamTypes[ChannelStreamTypes.RawArchive] = typeof(ArchivePlaybackService);

                // Primary and SubVideo get a class only when exactly two substream parameter
                // entries are passed; otherwise those keys are left as the service already has
                // them.
                if (subParams.Length == 2)
                {
                    service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(IsapiVideoSubstream);
                    service.SubStreamTypes[ChannelStreamTypes.SubVideo] = typeof(IsapiVideoSubstream);
                }

                return service;
            }
        };

        // The device type is registered before its stream formats, which refer to it by the same
        // guid.
        host.RegisterDevType(devTypeInfo);

        /*params for video streaming*/
        var mainVideoStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http
        };

        // MJPEG lists live, sound, event and alarm types but no archive types.
        mainVideoStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SubVideo | ChannelStreamTypes.Sound | ChannelStreamTypes.Event | ChannelStreamTypes.Alarm;

        host.RegisterMediaStreamInfo(mainVideoStreamInfo);

        /*params for video streaming*/
        var videoStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http
        };

        // H264 adds MainArchive and SubArchive to the MJPEG set; H265 and MPEG4 below use the same
        // set.
        videoStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SubVideo | ChannelStreamTypes.Sound | ChannelStreamTypes.Event | ChannelStreamTypes.Alarm | ChannelStreamTypes.MainArchive | ChannelStreamTypes.SubArchive;

        host.RegisterMediaStreamInfo(videoStreamInfo);

        /*params for video streaming*/
        var h265StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Http
        };

        h265StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SubVideo | ChannelStreamTypes.Sound | ChannelStreamTypes.Event | ChannelStreamTypes.Alarm | ChannelStreamTypes.MainArchive | ChannelStreamTypes.SubArchive;

        host.RegisterMediaStreamInfo(h265StreamInfo);

        /*params for video streaming*/
        var mpeg4StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http
        };

        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SubVideo | ChannelStreamTypes.Sound | ChannelStreamTypes.Event | ChannelStreamTypes.Alarm | ChannelStreamTypes.MainArchive | ChannelStreamTypes.SubArchive;

        // Unlike the other three formats, MPEG4 goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat instead of a direct host call.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mpeg4StreamInfo);
    }
}
