/*
 * Registers one IP camera device type with the plugin host, then describes the video stream
 * formats that type offers. RegisterDeviceType fills a registration record with identity, names,
 * capability flags, four built-in analyst descriptions, audio output and an HTTP port. The record
 * also holds a factory delegate that the host calls to build a camera service for each connection.
 * That delegate maps channel stream types and analyst ids to the provider types that serve them,
 * and adds some mappings only when the requested sub-streams include certain stream types. Four
 * media stream records sharing the device type GUID are then registered, the last through a helper
 * that decides whether to register it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

internal class DeviceTypeRegistrar
{
    /// <summary>
    /// dk and devTypeAltGuids are optional. When dk is omitted, the registered discovery-kit
    /// delegate returns null. The alternative GUID array is stored as given, which may be null.
    /// </summary>
    public static void RegisterDeviceType(IPluginHost host,
                                          Guid devTypeGuid,
                                          string devTypeBrandName,
                                          string devTypeModelName,
                                          DiscoveryKit dk = null,
                                          Guid[] devTypeAltGuids = null)
    {
        var discoveryKit = dk;
        // The four analyst descriptions are created once per registration and captured by the
        // service factory below. This keeps the Ids keyed in every camera service matched to the
        // descriptions listed in the registration record.
        var motionAnalyst = new MotionAnalystDescription();
        var peopleAnalyst = new CameraAnalystDescription();
        var lineCrossingAnalyst = new LineCrossingAnalystDescription();
        var objectDetectionAnalyst = new BuiltInAnalystDescription();
        // GetDiscoveryKit hands back the same captured kit instance on every call.
        // GetOutputSoundCodec and GetCameraService instead build new objects on each call from the
        // connection parameters they receive.
        var devType_RegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = () => discoveryKit,
            DeviceAlternativeGuids = devTypeAltGuids,
            DevTypeModelName = devTypeModelName,
            DevTypeBrandName = devTypeBrandName,
            ArchivePlaybackSpeeds = ArchivePlaybackSpeedSet.Default,
            Capabilities = (DevType_Capabilities) 4808725L,
            CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[]
            {
                motionAnalyst,
                peopleAnalyst,
                lineCrossingAnalyst,
                objectDetectionAnalyst
            },
            StorageType = (DeviceStorageType) 1,
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = (conParam) => new OutputSoundCodecBuilder(conParam).Build(),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {NetworkPortDescriptors.HttpPort},
            GetCameraService = (conParam, subParams) =>
                               {
                                   // A fresh provider is built for each call. Its events handler,
                                   // ISAPI helper and audio handler are all bound to the same
                                   // connection parameters.
                                   var camServiceProv = new CameraServiceProvider(conParam, subParams)
                                                            {
                                                                EventsHandler = new CameraEventsHandler(conParam),
                                                                IsapiHelper = new IsapiPrefixedHelper(conParam),
                                                                AudioHandler = new CameraAudioHandler(conParam, null, null),
                                                            };
                                   // Each entry maps one channel stream-type value to the provider
                                   // type that serves it. These six mappings are set for every
                                   // connection, whatever sub-streams are requested.
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 64] = typeof(MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.IsapiAlarmSubstream);
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 16] = typeof(AlarmSubstream);
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 32] = typeof(IsapiBuiltInAnalystStream);
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 1] = typeof(DefaultStreamHandler);
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 4] = typeof(DefaultStreamHandler);
                                   camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 128] = typeof(FrameProviderBase4);
                                   // Extra mappings are added only when at least one requested
                                   // sub-stream has the matching stream type. For example,
                                   // sub-streams of types 1 and 3 but not 2 get the keys 2, 8,
                                   // 1024 and 4096, but neither 512 nor 2048.
                                   if (subParams.Any(x => x.StreamType == (StreamTypes) 1)) {
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 2] = typeof(DefaultStreamHandler);
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 8] = typeof(DefaultStreamHandler);
                                   }
                                   if (subParams.Any(x => x.StreamType == (StreamTypes) 2)) {
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 512] = typeof(DefaultStreamHandler);
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 2048] = typeof(DefaultStreamHandler);
                                   }
                                   if (subParams.Any(x => x.StreamType == (StreamTypes) 3)) {
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 1024] = typeof(DefaultStreamHandler);
                                       camServiceProv.RtspUrlProvider_FactoryMethodPairs[(ChannelStreamTypes) 4096] = typeof(DefaultStreamHandler);
                                   }
                                   // Analyst ids come from the descriptions captured above. Motion
                                   // and people analysis share one provider type, while line
                                   // crossing and object detection each get their own.
                                   camServiceProv.CameraBuiltInAnalystServiceProvider_FactoryMethodPairs[motionAnalyst.Id] = typeof(IsapiBuiltInAnalystStream);
                                   camServiceProv.CameraBuiltInAnalystServiceProvider_FactoryMethodPairs[peopleAnalyst.Id] = typeof(IsapiBuiltInAnalystStream);
                                   camServiceProv.CameraBuiltInAnalystServiceProvider_FactoryMethodPairs[lineCrossingAnalyst.Id] = typeof(LineCrossingSubstream);
                                   camServiceProv.CameraBuiltInAnalystServiceProvider_FactoryMethodPairs[objectDetectionAnalyst.Id] = typeof(AlertSubstream);
                                   return camServiceProv;
                               }
        };
        // The device type is registered before its stream formats. Each media stream record below
        // is tied to it only through the shared devTypeGuid.
        host.RegisterDevType(devType_RegInfo);
        var mjpegStreamInfo = new MediaStream_RegInfo()
                                  {
                                      DeviceTypeGuid = devTypeGuid,
                                      StreamFormat = VideoStreamFormats.MJpeg,
                                      ConnectionType = (NetworkConnectionTypes) 5
                                  };
        // SupportedStreamTypes is set after construction through the Capabilities object, so a new
        // record must already carry that object. The MJPEG record gets a different stream-type
        // mask from the three later formats, which all share one mask.
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes) 7802;
        host.RegisterMediaStreamInfo(mjpegStreamInfo);
        var secondFormatStreamInfo = new MediaStream_RegInfo()
                                         {
                                             DeviceTypeGuid = devTypeGuid,
                                             StreamFormat = (VideoStreamFormats) 2,
                                             ConnectionType = (NetworkConnectionTypes) 5
                                         };
        secondFormatStreamInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes) 7807;
        host.RegisterMediaStreamInfo(secondFormatStreamInfo);
        var h264StreamInfo = new MediaStream_RegInfo()
                                 {
                                     DeviceTypeGuid = devTypeGuid,
                                     StreamFormat = VideoStreamFormats.H264,
                                     ConnectionType = (NetworkConnectionTypes) 5
                                 };
        h264StreamInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes) 7807;
        host.RegisterMediaStreamInfo(h264StreamInfo);
        var h265StreamInfo = new MediaStream_RegInfo()
                                 {
                                     DeviceTypeGuid = devTypeGuid,
                                     StreamFormat = VideoStreamFormats.H265,
                                     ConnectionType = (NetworkConnectionTypes) 5
                                 };
        h265StreamInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes) 7807;
        // Unlike the other three formats, H265 goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat rather than straight to the host. Whether it
        // ends up registered depends on that helper's check.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, h265StreamInfo);
    }
}
