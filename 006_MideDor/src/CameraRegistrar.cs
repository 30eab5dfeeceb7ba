/*
 * Builds a camera device type, registers it with the plugin host, then registers its media
 * streams. RegisterCameraType fills a DevType_RegInfo with identity, capabilities, ports, sound
 * codec, built-in analyst descriptions and resolutions. It also attaches two lambdas: one
 * assembles a CameraServiceProvider per connection, and one configures video streams on the
 * device. After host.RegisterDevType, the same DeviceTypeGuid is used to register MJPEG, RTSP and
 * UNIVIEW_HTTP_LIVE with one shared stream capability set. GetAllVideoResolutions supplies the
 * fixed resolution list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Uniview;
using MideDor.DevCon.Uniview.Models.UniviewCam;
using MideDor.DevCon.Uniview.Models.UniviewCam.Detection;

/// <summary>
/// Регистрация видеокамер.
/// </summary>
public static class CameraRegistrar
{
    /// <summary>
    /// Регистрация для видеокамер.
    /// </summary>
    /// <param name="host">Хост плагина.</param>
    /// <param name="deviceGuid">Guid для устройства.</param>
    /// <param name="vendor">Вендор для устройства.</param>
    /// <param name="vendorModel">Модель устройства.</param>
    /// <param name="disoveryKit">Набор средств обнаружения.</param>
    public static void RegisterCameraType(IPluginHost host, Guid deviceGuid, string vendor, string vendorModel, DiscoveryKit disoveryKit = null)
    {
        // Identity fields come straight from the caller; the device type GUID set here is read
        // back later when the media streams are registered.
        var deviceTypeReg = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceGuid,
            DevTypeBrandName = vendor,
            DevTypeModelName = vendorModel
        };

        // When no kit is passed, GetDiscoveryKit keeps whatever value DevType_RegInfo gives it by
        // default.
        if (disoveryKit != null)
        {
            // The lambda captures the caller's kit, so every call returns that same instance.
            deviceTypeReg.GetDiscoveryKit = () => disoveryKit;
        }


        deviceTypeReg.Capabilities =
                DevType_Capabilities.PtzSupport
                | DevType_Capabilities.IndicatorForwarding
                | DevType_Capabilities.DeviceDiscovery;

        // The camera type records nothing itself, unlike the recorder type registered by
        // NvrRegistrar, which uses INTERNAL_RECORD.
        deviceTypeReg.StorageType = DeviceStorageType.NO_RECORD_SUPPORT;

        deviceTypeReg.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { DefaultNetworkPortDescriptor.WebInterfaceNetPort, NetworkPortDescriptors.OnvifNetPort };
        deviceTypeReg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();

        // Method group: the host resolves the output sound codec through RtspUrlResolver each time
        // it asks.
        deviceTypeReg.GetOutputSoundCodec = RtspUrlResolver.GetOutputSoundCodec;

        var lcd = new LineCrossingAnalystDescription();
        var md = new MotionAnalystDescription();
        var ad = new IntrusionAnalystDescription();

        // The three description objects are created once here and referenced by the one array
        // stored for this device type.
        deviceTypeReg.CameraBuiltInAnalystDescriptions = new Gardalor.IpDevices.Registration.CameraBuiltInAnalystDescription[] { lcd, md, ad };

        // Per-connection factory that builds a CameraServiceProvider from connection and
        // sub-stream parameters and wires its capability, frame, URL and playback helpers.
        deviceTypeReg.GetCameraService =
            ((conParams, subParams) =>
                {
                var ser = new CameraServiceProvider(conParams, subParams);

                ser.CapabilitiesProvider = new DeviceCapabilitiesProvider(conParams);
                ser.FrameProviderFactory = new FrameProviderFactory(conParams, null);
                ser.UrlBuilder = new StreamUrlBuilder(conParams);
                ser.PlaybackController = new PlaybackController(conParams);

                // Fixed stream-type mappings: Metadata, IdMetadata and LprMetadata all use
                // MetadataStream, while Verification uses LiveVideoStream.
                ser.StreamWorkerTypes[ChannelStreamTypes.Verification] = typeof(LiveVideoStream);
                ser.StreamWorkerTypes[ChannelStreamTypes.Metadata] = typeof(MetadataStream);
                ser.StreamWorkerTypes[ChannelStreamTypes.RealLowLatency] = typeof(MideDor.DevCon.Uniview.Models.UniviewCam.Detection.Uniview_Cam_DetectionSubStream);
                ser.StreamWorkerTypes[ChannelStreamTypes.IdMetadata] = typeof(MetadataStream);
                ser.StreamWorkerTypes[ChannelStreamTypes.LprMetadata] = typeof(MetadataStream);

                // Each sub-stream yields a live and an archive stream type, both served by
                // AnalystStreamProvider. If a mapped type equals one set above, the mapping above
                // is overwritten. An empty subParams leaves only the fixed mappings.
                foreach (var sp in subParams)
                {
                    var strType = StreamTypeMapper.MainLevelVideoStreamTypeToStreamType(sp.StreamType);
                    var archType = StreamTypeMapper.StreamTypeVideoToArchive(sp.StreamType);

                    ser.StreamWorkerTypes[strType] = typeof(AnalystStreamProvider);
                    ser.StreamWorkerTypes[archType] = typeof(AnalystStreamProvider);
                }
                return ser;
            });

        // Each width/height pair becomes a Resolution in the same order, e.g. (1920, 1080) gives
        // Resolution(1920, 1080).
        deviceTypeReg.AvailableResolutions = GetAllVideoResolutions().Select(x => new Gardalor.IpDevices.Util.Resolution(x.Key, x.Value)).ToList();

        // Applies stream settings through CameraVideoConfigurator and returns true whenever
        // ConfigureVideoStreams completes without throwing.
        deviceTypeReg.SetDeviceParameters = (conParams, subParams) =>
        {
            var dev = new CameraVideoConfigurator(conParams, subParams);
            dev.ConfigureVideoStreams();

            return true;
        };

        host.RegisterDevType(deviceTypeReg);

        #region MediaStream

        // rtsp
        var rtspMediaStrReg = new MediaStream_Capabilities()
        {
            SupportedStreamTypes =
                ChannelStreamTypes.RealMpeg4Part2 |
                ChannelStreamTypes.SubStreamRealMpeg4Part2 |
                ChannelStreamTypes.ThirdStreamRealMpeg4Part2 |

                ChannelStreamTypes.RealH264 |
                ChannelStreamTypes.SubStreamRealH264 |
                ChannelStreamTypes.ThirdStreamRealH264 |

                ChannelStreamTypes.RealH265 |
                ChannelStreamTypes.SubStreamRealH265 |
                ChannelStreamTypes.ThirdStreamRealH265 |

                ChannelStreamTypes.JpegPhoto
        };

        rtspMediaStrReg.SupportedDeviceParameters = new[]
        {
            DeviceParameters.SubStream,
            DeviceParameters.SubStream,
            DeviceParameters.SubStream,
            DeviceParameters.SubStream
        };

        // Each of the three formats is registered for the same device GUID, with ONVIF or HTTP
        // connections and the capability set built above.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host,
            deviceTypeReg.DeviceTypeGuid,
            new[]
            {
                Gardalor.Config.VideoStreamFormats.MJPEG,
                Gardalor.Config.VideoStreamFormats.RTSP,
                Gardalor.Config.VideoStreamFormats.UNIVIEW_HTTP_LIVE
            },
            NetworkConnectionTypes.ONVIF | NetworkConnectionTypes.HTTP,
            rtspMediaStrReg);

        #endregion MediaStream
    }

    /// <summary>
    /// Возможные варианты разрешения видеопотока для камер Uniview
    /// </summary>
    /// <returns>возможные варианты разрешения</returns>
    private static List<KeyValuePair<int, int>> GetAllVideoResolutions()
    {
        // Pairs hold width then height, listed from widest to narrowest; a new list is built on
        // each call.
        var resolutions = new List<KeyValuePair<int, int>>
        {
            new KeyValuePair<int, int>(2592, 1520),
            new KeyValuePair<int, int>(2560, 1440),
            new KeyValuePair<int, int>(2048, 1520),
            new KeyValuePair<int, int>(1920, 1080),
            new KeyValuePair<int, int>(1280, 960),
            new KeyValuePair<int, int>(1280, 720),
            new KeyValuePair<int, int>(720, 576),
            new KeyValuePair<int, int>(704, 288),
            new KeyValuePair<int, int>(352, 288)
        };

        return resolutions;
    }
}
