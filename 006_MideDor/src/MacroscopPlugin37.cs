/*
 * Registers two camera device types with the plugin host: MP736 and i2. The static constructor
 * runs first, filling DeviceModelNames with both type GUIDs and registering each model name with
 * DeviceTypeRegistry. Initialize then sets the log manager and calls RegisterMp736Device and
 * RegisterI2Device. Each of these reads its model name from that dictionary, builds a device-type
 * record, and registers it. Each record carries a factory delegate that maps stream types to
 * sub-stream classes. Each method then registers a media-stream record declaring H.264 over RTSP
 * for that type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.AK.Detection;

public class MacroscopPlugin37 : IPlugin {
    public const string Mp736DeviceGuid = "7FC5BF1D-C768-4B1D-ACD9-2032AB348795";
    public const string I2DeviceGuid = "F0BBEE97-6347-40D2-8640-AC6A8C9D623B";
    public const string BrandName = "MSB";


    /// <summary>
    /// Maps each device type GUID to its model name. It is filled once in the static constructor;
    /// the register methods use the indexer, so a GUID missing from it would throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames;

    /// <summary>
    /// Builds the i2 registration: a discovery kit with a fixed credential pair, sound output and
    /// HTTP port detection, and motion-detection, primary and extra streams.
    /// </summary>
    private void RegisterI2Device(IPluginHost host) {
        DevType_RegInfo devIRegInfo = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(I2DeviceGuid),
            GetDiscoveryKit = () => {
                var kit = new DiscoveryKit {
                        AuthInformation = new NetworkCredential("admin", "admin"),
                    };
                return kit;
            },
        };
        // The GUID is assigned in the object initializer above, so the lookup here already has a
        // key to use.
        devIRegInfo.DevTypeModelName = DeviceModelNames[devIRegInfo.DeviceTypeGuid];
        devIRegInfo.DevTypeBrandName = BrandName;
        devIRegInfo.Capabilities = DevType_Capabilities.OutputSound |
                                   DevType_Capabilities.HttpPortDetection;
        devIRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        // Motion-detection and primary streams are always mapped. The extra stream is mapped only
        // when exactly two sub-stream parameter sets arrive, so a single set yields a service
        // without it.
        devIRegInfo.GetCameraService =
            (conParam, subParams) => {
                var cS = new CameraService(conParam, subParams);
                cS.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AK_DetectionSubStream);
                cS.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(AkSubStream);
                if (subParams.Length == 2) {
                    cS.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
                }
                return cS;
            };
        host.RegisterDevType(devIRegInfo);

        MediaStream_RegInfo streamRegInfo = new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid(I2DeviceGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP
        };

        // Unlike MP736, MdStream is declared here, matching the AK_DetectionSubStream mapping in
        // the factory above.
        streamRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(streamRegInfo);
    }

    /// <summary>
    /// Runs once before the type is first used, so the dictionary is ready before Initialize reads
    /// it. Each model name is also registered globally.
    /// </summary>
    static MacroscopPlugin37() {
        DeviceModelNames = new Dictionary<Guid, string>();
        DeviceModelNames.Add(new Guid(Mp736DeviceGuid), "MP736");
        DeviceModelNames.Add(new Guid(I2DeviceGuid), "i2");

        foreach (var typeId in DeviceModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(typeId, DeviceModelNames[typeId]);
        }
    }

    #region IPlugin Members

    public Guid Id => new Guid("FE5AB355-C884-4696-BCA9-5A9196F64C7B");

    public string Name => BrandName;

    public string VendorName => "Macroscop";

    /// <summary>
    /// The log manager is assigned before either device type is registered.
    /// </summary>
    public void Initialize(IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterMp736Device(host);
        RegisterI2Device(host);
    }

    #endregion
    /// <summary>
    /// Builds the MP736 registration without a discovery kit. Capabilities are HTTP port detection
    /// and media streams in HTTP format.
    /// </summary>
    private void RegisterMp736Device(IPluginHost host) {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(Mp736DeviceGuid);
        devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.HttpPortDetection |
                                      DevType_Capabilities.MediaStreamsInHttpFormat;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        devTypeRegInfo.GetCameraService =
            (conParam, subParams) => {
                var controlService = new CameraService(conParam,subParams);

                // subParams[0] is read without a length check, so the factory expects at least one
                // parameter set. A stream is mapped only when its format is H.264; any other
                // format leaves that stream type unmapped.
                if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                    controlService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MacroscopSubStream);
                }

                if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    controlService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MacroscopSubStream);
                }

                return controlService;
            };

        host.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo();
        mediaStreamRegInfo.DeviceTypeGuid = new Guid(Mp736DeviceGuid);
        mediaStreamRegInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStreamRegInfo.ConnectionType = NetworkConnectionTypes.RTSP;
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(mediaStreamRegInfo);
    }
}
