/*
 * Registers a network video recorder device type with remote access, discovery and archive
 * support, then two media stream formats for it. RegisterNvrType builds the DevType_RegInfo in one
 * initializer, including a per-connection factory that maps stream types to recorder worker types.
 * It registers that record with the host and passes the same record to RegisterMediaStreams.
 * RegisterMediaStreams registers MJPEG directly through the host and hands RTSP to
 * MediaStreamRegistrar.RegisterIfKnownFormat, taking the device type GUID from the record.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;

/// <summary>
/// Регистрация регистраторов.
/// </summary>
internal static class NvrRegistrar
{
    /// <summary>
    /// Регистрация типа регистратора.
    /// </summary>
    /// <param name="host">Хост плагина.</param>
    /// <param name="deviceGuid">Guid регистратора.</param>
    /// <param name="vendor">Вендор устройства.</param>
    /// <param name="vendorModel">Модель устройства.</param>
    public static void RegisterNvrType(IPluginHost host, Guid deviceGuid, string vendor, string vendorModel)
    {
        // Recording is internal to the device. Archive playback speeds run from quarter speed to
        // 16x, each step doubling the previous one.
        var deviceTypeReg = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceGuid,
            DevTypeBrandName = vendor,
            DevTypeModelName = vendorModel,
            Capabilities =
                DevType_Capabilities.Remote
                | DevType_Capabilities.DeviceDiscovery
                | DevType_Capabilities.Archive,

            StorageType = DeviceStorageType.INTERNAL_RECORD,
            ArchivePlaybackSpeeds = new[] { 0.25, 0.5, 1, 2, 4, 8, 16 },
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { DefaultNetworkPortDescriptor.WebInterfaceNetPort, NetworkPortDescriptors.OnvifNetPort },
            GetCameraService = (connParams, subParams) =>
            {
                // Archive and live main streams share NvrVideoStream, while Verification and
                // RealLowLatency both go to NvrArchiveStream.
                var svc = new CameraServiceProvider(connParams, subParams)
                {
                    PlaybackController = new NvrPlaybackController(connParams),
                    UrlBuilder = new NvrStreamUrlBuilder(connParams),
                    FrameProviderFactory = new FrameProviderFactory(connParams, null),
                    StreamWorkerTypes =
                {
                    [ChannelStreamTypes.Archive] = typeof(NvrVideoStream),
                    [ChannelStreamTypes.Real] = typeof(NvrVideoStream),
                    [ChannelStreamTypes.IdMetadata] = typeof(NvrMetadataStream),
                    [ChannelStreamTypes.LprMetadata] = typeof(NvrMetadataStream),
                    [ChannelStreamTypes.Verification] = typeof(NvrArchiveStream),
                    [ChannelStreamTypes.RealLowLatency] = typeof(NvrArchiveStream)
                }
                };

                // Sub-stream archive and live types are mapped only when exactly two sub-stream
                // parameter sets are given. With none, one or three, only the main-stream mappings
                // exist.
                if (subParams.Length == 2)
                {
                    svc.StreamWorkerTypes[ChannelStreamTypes.SubStreamArchive] = typeof(NvrVideoStream);
                    svc.StreamWorkerTypes[ChannelStreamTypes.SubStreamReal] = typeof(NvrVideoStream);
                }

                return svc;
            }
        };

        host.RegisterDevType(deviceTypeReg);
        // Called after the device type itself has been passed to the host, using the same record
        // for its GUID.
        RegisterMediaStreams(host, deviceTypeReg);
    }
    
    /// <summary>
    /// Регистрация медиапотоков устройства.
    /// </summary>
    /// <param name="host">Хост плагина.</param>
    /// <param name="deviceTypeReg">Регистрационная информация для устройства.</param>
    static void RegisterMediaStreams(IPluginHost host, DevType_RegInfo deviceTypeReg)
    {
        // The MJPEG registration covers archive, live, low-latency, verification and both metadata
        // stream types, for main and sub-streams.
        var sdkMediaStreamReg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeReg.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.ONVIF | NetworkConnectionTypes.HTTP
        };

        sdkMediaStreamReg.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Archive |
            ChannelStreamTypes.SubStreamArchive |
            ChannelStreamTypes.Real |
            ChannelStreamTypes.SubStreamReal |

            ChannelStreamTypes.RealLowLatency |
            ChannelStreamTypes.Verification |

            ChannelStreamTypes.IdMetadata |
            ChannelStreamTypes.LprMetadata;

        host.RegisterMediaStreamInfo(sdkMediaStreamReg);


        // The RTSP registration lists the same stream types as MJPEG except IdMetadata and
        // LprMetadata.
        var mSdk2ChannelMediaStreamReg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeReg.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.RTSP,
            ConnectionType = NetworkConnectionTypes.ONVIF | NetworkConnectionTypes.HTTP
        };

        mSdk2ChannelMediaStreamReg.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Archive |
            ChannelStreamTypes.SubStreamArchive |
            ChannelStreamTypes.Real |
            ChannelStreamTypes.SubStreamReal |
            ChannelStreamTypes.RealLowLatency |
            ChannelStreamTypes.Verification;

        // Unlike MJPEG above, RTSP goes through MediaStreamRegistrar.RegisterIfKnownFormat rather
        // than straight to the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mSdk2ChannelMediaStreamReg);
    }
}
