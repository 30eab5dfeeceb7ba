/*
 * Registers three camera models of one brand with the plugin host. Initialize first points the
 * shared log facade at the host's camera log and then calls the three register methods. Each
 * method builds a device-type record, takes its model name from the static ModelNames table and
 * registers it. It then registers one media stream record per video format that model offers. The
 * camera-service delegate on each record maps stream channels to RtspTokenStream,
 * AlteronCodecStream or AlteronProfileStream. It adds the extra-channel entries only when exactly
 * two substream parameter sets arrive.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Alteron.Models.TypeTwo.Detection;
using System;
using System.Collections.Generic;

public class AlteronPlugin : IPlugin {
    /// <summary>
    /// The same constant feeds both the ModelNames key and every DeviceTypeGuid for that model, so
    /// lookups stay in step. new Guid throws FormatException on a malformed string, and the static
    /// constructor would then fail.
    /// </summary>
    public const string Type1ModelGuid = "4031AA1C-A23D-4661-97E2-CCE18FD4CE85";
    public const string Type2ModelGuid = "943D9B8D-8788-4863-8A1C-AD9F4B3F1650";
    public const string Type3ModelGuid = "823A6734-826F-4C4A-947C-B720137A9830";
    public const string BrandName = "Alteron";
    /// <summary>
    /// Filled by the static constructor before any register method can read it; the indexer lookups
    /// there throw KeyNotFoundException for a GUID that was never added.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Type 1 sends all four channels to RtspTokenStream. Its MJPEG record covers only ExtraStream
    /// and ExtraArchiveStream, while H264 covers all four, so MJPEG is offered only on the extra
    /// channels.
    /// </summary>
    public void RegisterType1(IPluginHost host) {
        DevType_RegInfo info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(Type1ModelGuid),
        };
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        info.Capabilities = DevType_Capabilities.NetCamSpecificDiscoveryUtility
                    | DevType_Capabilities.DualMediaStream;
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        info.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService camera = new CameraService(conParam, subParams);
            camera.StreamProviders[ChannelStreamTypes.PrimarySecondary] = typeof(RtspTokenStream);
            camera.StreamProviders[ChannelStreamTypes.Primary] = typeof(RtspTokenStream);
            // Exactly two sets are required: with one or three, the returned service holds only
            // the PrimarySecondary and Primary entries.
            if (subParams.Length == 2) {
                camera.StreamProviders[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspTokenStream);
                camera.StreamProviders[ChannelStreamTypes.ExtraStream] = typeof(RtspTokenStream);
            }
            return camera;
        };

        host.RegisterDevType(info);

        {
            // Each braced block scopes its own msInfo, so one record per format is built and
            // handed to the host after the device type is registered.
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type1ModelGuid),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
            host.RegisterMediaStreamInfo(msInfo);
        }

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type1ModelGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.ExtraStream;
            host.RegisterMediaStreamInfo(msInfo);
        }
    }
    /// <summary>
    /// Type 3 uses AlteronCodecStream, which picks its path from stream type and format. MJPEG,
    /// H264 and MPEG4 are each registered for all four channels.
    /// </summary>
    public void RegisterType3(IPluginHost host) {
        DevType_RegInfo info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(Type3ModelGuid),
        };
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        info.Capabilities = DevType_Capabilities.NetCamSpecificDiscoveryUtility
                    | DevType_Capabilities.DualMediaStream;
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        info.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService camera = new CameraService(conParam, subParams);
            camera.StreamProviders[ChannelStreamTypes.PrimarySecondary] = typeof(AlteronCodecStream);
            camera.StreamProviders[ChannelStreamTypes.Primary] = typeof(AlteronCodecStream);
            if (subParams.Length == 2) {
                camera.StreamProviders[ChannelStreamTypes.ExtraArchiveStream] = typeof(AlteronCodecStream);
                camera.StreamProviders[ChannelStreamTypes.ExtraStream] = typeof(AlteronCodecStream);
            }
            return camera;
        };

        host.RegisterDevType(info);

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type3ModelGuid),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.ExtraStream;
            host.RegisterMediaStreamInfo(msInfo);
        }

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type3ModelGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.ExtraStream;
            host.RegisterMediaStreamInfo(msInfo);
        }
        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type3ModelGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.ExtraStream;
            host.RegisterMediaStreamInfo(msInfo);
        }
    }
    /// <summary>
    /// Type 2 maps no PrimarySecondary or ExtraArchiveStream channel. Primary and ExtraStream go to
    /// AlteronProfileStream, and MdStream always goes to AlteronTypeTwoDetectionSubStream. H264
    /// covers Primary, ExtraStream and MdStream, while MJPEG covers only ExtraStream and MdStream.
    /// </summary>
    public void RegisterType2(IPluginHost host) {
        DevType_RegInfo info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(Type2ModelGuid),
        };
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        info.Capabilities = DevType_Capabilities.NetCamSpecificDiscoveryUtility
            | DevType_Capabilities.DualMediaStream;
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        info.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService camera = new CameraService(conParam, subParams);
            camera.StreamProviders[ChannelStreamTypes.Primary] = typeof(AlteronProfileStream);
            camera.StreamProviders[ChannelStreamTypes.MdStream] = typeof(AlteronTypeTwoDetectionSubStream);
            // ExtraStream needs exactly two substream sets, whereas MdStream is mapped for any
            // count.
            if (subParams.Length == 2) {
                camera.StreamProviders[ChannelStreamTypes.ExtraStream] = typeof(AlteronProfileStream);
            }
            return camera;
        };

        host.RegisterDevType(info);

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type2ModelGuid),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
            host.RegisterMediaStreamInfo(msInfo);
        }

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(Type2ModelGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.SecureHTTP,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
            host.RegisterMediaStreamInfo(msInfo);
        }
    }
    /// <summary>
    /// Runs once, before the first instance is created or a non-constant static member is used, so
    /// ModelNames is ready before any register method indexes it. Each model also goes to
    /// DeviceTypeRegistry here, independent of Initialize. A duplicate key in Add would throw and
    /// surface as TypeInitializationException.
    /// </summary>
    static AlteronPlugin() {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Type1ModelGuid), "Type 1");
        ModelNames.Add(new Guid(Type2ModelGuid), "Type 2");
        ModelNames.Add(new Guid(Type3ModelGuid), "Type 3");
        foreach (Guid key in ModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }
    /// <summary>
    /// Parsed on each read, but it always yields the same value.
    /// </summary>
    public Guid Id => Guid.Parse("D7B0820D-A590-4D6A-889F-553CEF5642F8");
    public string Name => BrandName;
    public string ProductFamily => "Macroscop";
    /// <summary>
    /// The log manager is set before any registration, and the models register in the order Type 1,
    /// Type 2, Type 3.
    /// </summary>
    public void Initialize(IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterType1(host);
        RegisterType2(host);
        RegisterType3(host);
    }
}
