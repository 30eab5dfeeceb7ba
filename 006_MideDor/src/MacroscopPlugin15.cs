/*
 * Registers a virtual camera device type with the host. The static constructor fills
 * DeviceModelNames and registers each model with DeviceTypeRegistry. Initialize first hands the
 * host's camera log manager to LogFacade and then calls RegisterDevice_Macroscop. That method
 * builds a DevType_RegInfo, with a factory that wires PTZ, archive, stream and analyst classes
 * into each new CameraService. It then registers the supported media formats and stream types
 * under the same device GUID.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices.IO;
using Gardalor.Config;

using Basic.Device;
using Basic.Device.PTZ;
using Basic.Device.Alarm.DigitalInputs;

using JsonRpc;
using MideDor.DevCon.Web2IpCam.Detection;
using MideDor.DevCon.Web2IpCam.IO;
using MobotixBuiltInAnalystDescription = TemperatureReceivingAnalystDescription;
using ObjectAnalystDescription = ThermalAlarmAnalystDescription;
using SecondaryAnalystDescription = LineCrossingDetectionAnalystDescription;
using AnalystDescriptor = PeopleCountingAnalystDescription;
using ArchiveFragmentProvider2 = VirtualCameraArchiveProvider;


public class MacroscopPlugin15 : Gardalor.IPlugin
{
    /// <summary>
    /// Filled only by the static constructor; RegisterDevice_Macroscop reads the model name from it
    /// by GUID, so that entry must be present.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// This string is parsed into a Guid for the model table, the registration info and the media
    /// stream registration, which keeps all three on the same device type.
    /// </summary>
    public const string MacroscopVirtualIpCamGUID = "85C2C08D-7D65-7302-7882-78D18720701A";
    /// <summary>
    /// Serves both as the plugin Name and as the brand name in the registration info.
    /// </summary>
    public const string _modelName = "Virtual Camera";

    //VirtualCamera
    static MacroscopPlugin15()
    {
        // Dictionary.Add throws on a duplicate key, so a second entry needs a different GUID.
        DeviceModelNames.Add(new Guid(MacroscopVirtualIpCamGUID), "Macroscop Virtual Ip Camera");

        foreach (Guid deviceTypeGuid in DeviceModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, DeviceModelNames[deviceTypeGuid]);
        }
    }
    /// <summary>
    /// Идентификатор плагина.
    /// </summary>
    public Guid Id
    {
        // A new Guid is built on each read, but from the same literal, so the value is stable.
        get { return new Guid("65539F4C-507C-5807-5BF9-5287D1D8A7DE"); }
    }
    /// <summary>
    /// Имя плагина.
    /// </summary>
    public string Name
    {
        get { return _modelName; }
    }
    public string VendorName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The port value is read from VirtualCameraStream.DefaultPort when this field is initialized,
    /// so later changes to that static are not reflected here.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor DataPortDescriptor = new ExternalNetworkPortDescriptor(
        VirtualCameraStream.DefaultPort,
        VirtualCameraStream.DefaultPort,
        "WapaDataPortName",
        "WapaDataPortComment",
        NetworkPortType.Main,
        System.Net.Sockets.ProtocolType.Tcp);

    /// <summary>
    /// Инициализация плагина
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        IMcLogMgr cameraLogManager = host.GetCamerasLogManager();

        // The log manager is set before registration, so anything logged during device
        // registration goes through the host's manager.
        LogFacade.LogManager = cameraLogManager;

        RegisterDevice_Macroscop(host);

        return;
    }

    private void RegisterDevice_Macroscop(IPluginHost host)
    {
        // Through the using aliases, these are temperature-receiving, thermal-alarm, line-crossing
        // and people-counting descriptions; their Id values become the keys of AnalystTypes in the
        // factory.
        CameraBuiltInAnalystDescription motionAnalyst = new MobotixBuiltInAnalystDescription();
        CameraBuiltInAnalystDescription objectAnalyst = new ObjectAnalystDescription();
        CameraBuiltInAnalystDescription trackingAnalyst = new SecondaryAnalystDescription();
        CameraBuiltInAnalystDescription countingAnalyst = new AnalystDescriptor();

        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(MacroscopVirtualIpCamGUID);
        regInfo.DevTypeModelName = DeviceModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = _modelName;
        // Capabilities are given as a raw numeric flags value cast to DevType_Capabilities.
        regInfo.Capabilities = (DevType_Capabilities)4268118L;
        regInfo.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { motionAnalyst, objectAnalyst, trackingAnalyst, countingAnalyst };
        regInfo.StorageType = DeviceStorageType.OnDevice;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { DataPortDescriptor };
        // Each invocation builds a fresh CameraService and its own PTZ controller and archive
        // provider for the given connection and sub-stream parameters.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService cameraServiceProvider = new CameraService(conParam, subParams);

            cameraServiceProvider.PtzController = new CameraPtzController(conParam);
            // Through the using alias at the top of the file, this name resolves to
            // VirtualCameraArchiveProvider.
            cameraServiceProvider.ArchiveFragmentProvider = new ArchiveFragmentProvider2(conParam, subParams);

            //Определение типов потоков и передачи их классу
            cameraServiceProvider.StreamClasses[ChannelStreamTypes.IO] = typeof(Web2IpCam_DigitalInputsSubStream);
            cameraServiceProvider.StreamClasses[ChannelStreamTypes.MotionDetection] = typeof(Web2IpCam_DetectionSubStream);
            cameraServiceProvider.StreamClasses[ChannelStreamTypes.Event] = typeof(Web2IpCam_AlarmSubStream);

            // For every sub-stream, both its primary and its secondary channel type map to
            // VirtualCameraStream. The indexer overwrites, so a type that maps onto IO,
            // MotionDetection or Event replaces the class set above.
            foreach(SubStreamParameters sm in subParams)
            {
                ChannelStreamTypes types = StreamTypeExtensions.ToPrimaryChannelType(sm.StreamType);
                ChannelStreamTypes types2 = StreamTypeExtensions.ToSecondaryChannelType(sm.StreamType);
                cameraServiceProvider.StreamClasses[types] = typeof(VirtualCameraStream);
                cameraServiceProvider.StreamClasses[types2] = typeof(VirtualCameraStream);
            }
            //Подсистемы обмена данными с устройством
            cameraServiceProvider.AnalystTypes[motionAnalyst.Id] = typeof(MotionAnalystStream);
            cameraServiceProvider.AnalystTypes[objectAnalyst.Id] = typeof(ObjectAnalystStream);
            cameraServiceProvider.AnalystTypes[trackingAnalyst.Id] = typeof(TrackingAnalystStream);
            cameraServiceProvider.AnalystTypes[countingAnalyst.Id] = typeof(PeopleCountingEventSimulator);

            return cameraServiceProvider;
        };
        // Always reports success without applying any parameters.
        regInfo.SetDeviceParameters = (conParams, subParams) =>
            {
                return true;
            };
        host.RegisterDevType(regInfo);

        // Each of these five formats has a matching case in VirtualCameraStream.GetMediaPath; a
        // format added here without one would throw there.
        VideoStreamFormats[] formats = new VideoStreamFormats[]{
            VideoStreamFormats.H264,
            VideoStreamFormats.H265,
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.MPEG4,
            VideoStreamFormats.MxPEG
            };

        ChannelStreamTypes streamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.Event;

        // Registered under the same GUID as the device type, so these formats and stream types
        // attach to that model.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host,
            new Guid(MacroscopVirtualIpCamGUID),
            formats,
            NetworkConnectionTypes.IP,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = streamTypes
            });
    }
}
