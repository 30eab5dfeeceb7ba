/*
 * Registers the single NetPing device type with the plugin host. The static constructor fills
 * DeviceModelNames and registers the model name with DeviceTypeRegistry. Initialize sets the log
 * manager and then calls RegisterNetPingDevice, which reads that name. The registration declares
 * digital inputs and outputs and supplies discovery through NetPingDeviceFinder with a fixed
 * credential pair. Its service factory attaches a NetPingOutputsDevice and maps both the IO and
 * Primary stream types to NetPing_AlarmSubStream. A media-stream record then declares MJpeg over
 * HTTP for those same two stream types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.NetPing.NetPing_Device;
using MideDor.DevCon.NetPing.NetPing_Device.DigitalInputs;

public class NetPingPlugin : IPlugin {
    public const string NetPingDeviceGuid = "0A1D2838-3BEF-436C-8A48-FA4D830D6B7B";
    public const string BrandName = "NetPing";

    #region Constructors

    /// <summary>
    /// Runs before the first use of the type, so the dictionary is filled before
    /// RegisterNetPingDevice reads it.
    /// </summary>
    static NetPingPlugin() {
        DeviceModelNames=new Dictionary<Guid, string>();
        DeviceModelNames.Add(new Guid(NetPingDeviceGuid), "NetPing Device");

        foreach (var typeId in DeviceModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(typeId, DeviceModelNames[typeId]);
        }
    }
    #endregion

    #region IPlugin Members

    public Guid Id => new Guid("5F0055C3-C17E-4C43-8ADB-BEE426EAB2A3");

    public string Name => BrandName;

    public string VendorName => "Macroscop";

    public void Initialize(IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterNetPingDevice(host);
    }

    #endregion

    /// <summary>
    /// Has no initializer; the static constructor assigns it, even though the declaration comes
    /// later in the class.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames;
    
    private void RegisterNetPingDevice(IPluginHost host) {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(NetPingDeviceGuid);
        devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs;

        //General parameters
        devTypeRegInfo.GetDiscoveryKit =
            () => new SingleFinderDiscoveryKit(new NetPingDeviceFinder(), new NetworkCredential("visor", "ping"));
        //Delegate for control service get
        devTypeRegInfo.GetCameraService =
            (conParam, subParams) => {
                var controlService = new CameraService(conParam,subParams);

                // Each service gets its own outputs controller. That controller's constructor
                // queries the device type over the network.
                controlService.DigitalOutputsController = new NetPingOutputsDevice(conParam);

                controlService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(NetPing_AlarmSubStream);
                // IO and Primary share one class, so either stream type yields alarm data rather
                // than video.
                controlService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(NetPing_AlarmSubStream);
                return controlService;
            };

        host.RegisterDevType(devTypeRegInfo);

        MediaStream_RegInfo mainStreamRegInfo = new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid(NetPingDeviceGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.HTTP

        };
        // Declares the same two stream types that the factory above maps.
        mainStreamRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.IO | ChannelStreamTypes.Primary;

        host.RegisterMediaStreamInfo(mainStreamRegInfo);
    }
}
