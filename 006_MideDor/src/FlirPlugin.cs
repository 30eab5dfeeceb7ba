/*
 * Registers two camera device types, D-Series and AX, with the plugin host. A static constructor
 * maps each fixed device type GUID to a model name and records it in the device type registry.
 * Initialize then sets the log manager and registers D-Series before AX. Each registration
 * supplies a discovery kit factory, a per-camera service factory that binds video, PTZ or analyst
 * provider types, and one media stream record per supported video format.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using DeviceFinder = UpnpFinder;
using WebServerVersionVerificator = RegexVerificator;
using NetworkPortDescriptors = NetworkPortCatalog;
using BuiltInAnalystDescription = ThermalAlarmAnalystDescription;
using AnalystRtspStream = ThermalAlarmAnalyst;
using AltRtspStream = BrilavioPrimeProvider;

public class FlirPlugin : IPlugin
{
    #region "PRIVATE CONSTANTS"

    private const string PcamDSeriesDeviceTypeId = "5E494B8A-CB2B-4156-BCC9-E2B4B282AC27";

    private const string PcamAxDeviceTypeId = "95E427F1-7326-4759-AA71-9031DB15F360";

    private const string BrandName = "FLIR";

    #endregion

    #region "PRIVATE VARIABLES"

    /// <summary>
    /// The static constructor and both registration methods look up model names here by GUID, so
    /// both GUIDs must be present before either registration runs.
    /// </summary>
    private static Dictionary<Guid, string> _deviceModelNames;

    private readonly Regex _folrDiscoveryRegex = new Regex("flir", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly Regex _pcamDSeriesNameDiscoveryRegex = new Regex("d-series", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly Regex _pcamAxNameDiscoveryRegex = new Regex("ax", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    #endregion

    #region "CONSTRUCTORS"

    /// <summary>
    /// Runs once before the type is first used, so the model names exist by the time Initialize
    /// calls the registration methods.
    /// </summary>
    static FlirPlugin()
    {
        _deviceModelNames = new Dictionary<Guid, string>();

        _deviceModelNames.Add(new Guid(PcamDSeriesDeviceTypeId), "D-Series");
        _deviceModelNames.Add(new Guid(PcamAxDeviceTypeId), "AX");

        // Iterating the keys and indexing back gives the registry the same names that the
        // DevType_RegInfo objects use.
        foreach (Guid deviceTypeId in _deviceModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, _deviceModelNames[deviceTypeId]);
        }
    }

    #endregion

    #region Implementation of IPlugin

    /// <summary>
    /// Builds a new Guid from the same fixed string on every read, so all reads compare equal.
    /// </summary>
    public Guid PluginId
    {
        get
        {
            return new Guid("540C004E-768E-4850-A553-718AF453B49C");
        }
    }

    /// <summary>
    /// Explicit interface member that forwards to PluginId, so both routes report one identifier.
    /// </summary>
    Guid IPlugin.Id
    {
        get
        {
            return PluginId;
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string Description
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Stores the host's camera log manager before any device type is registered.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterPCamDSeriesDevice(host);
        RegisterPCamAxDevice(host);
    }

    private void RegisterPCamAxDevice(IPluginHost host)
    {
        Guid deviceTypeGuid = new Guid(PcamAxDeviceTypeId);

        // The same analyst instance goes into the description array, and its Id keys the result
        // provider inside GetCameraService, which keeps the two linked.
        BuiltInAnalystDescription analyst = new BuiltInAnalystDescription();

        DevType_RegInfo pCamAxDevTypeHTTPS = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeModelName = _deviceModelNames[deviceTypeGuid],
            DevTypeBrandName = BrandName,
            GetDiscoveryKit = () =>
            {
                // Invoked through the delegate, so each call builds a fresh kit: a UPnP finder,
                // then a regex verificator built from the brand and AX patterns with
                // FillDevModelProperty set.
                var discoveryKit = new DiscoveryKit();
                discoveryKit.AddTools(new DeviceFinder(),
                                        new WebServerVersionVerificator(_folrDiscoveryRegex, _pcamAxNameDiscoveryRegex, RegexVerificationFlags.FillDevModelProperty));
                discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
                return discoveryKit;
            },
            Capabilities = DevType_Capabilities.SupportsMainStream |
                            DevType_Capabilities.MotionDetection,
            CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[]
            {
                analyst
            },
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
            {
                NetworkPortDescriptors.DefaultPortDescriptor
            },
            GetCameraService = (conParam, subParams) =>
            {
                // Stores provider types rather than instances: the primary channel gets
                // AltRtspStream, and the analyst's Id gets AnalystRtspStream.
                CameraServiceProvider cmg = new CameraServiceProvider(conParam, subParams);
                cmg.DefaultVideoProviders[ChannelStreamTypes.Primary] = typeof(AltRtspStream);
                cmg.DefaultBuiltInAnalystResultProviders[((CameraBuiltInAnalystDescription)analyst).Id] = typeof(AnalystRtspStream);
                return cmg;
            },
        };

        host.RegisterDevType(pCamAxDevTypeHTTPS);

        // AX declares only H.264 on the primary stream, matching its single main-stream
        // capability.
        RegisterMediaStream(host, deviceTypeGuid, VideoStreamFormats.H264, ChannelStreamTypes.Primary);
    }

    private void RegisterPCamDSeriesDevice(IPluginHost host)
    {
        // Compared with AX, D-Series adds sub-stream and PTZ capabilities and has no built-in
        // analyst.
        DevType_RegInfo pCamV2DevTypeHTTPS = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(PcamDSeriesDeviceTypeId),
            DevTypeBrandName = BrandName,
            DevTypeModelName = _deviceModelNames[new Guid(PcamDSeriesDeviceTypeId)],
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new DiscoveryKit();
                discoveryKit.AddTools(new DeviceFinder(),
                                        new WebServerVersionVerificator(_folrDiscoveryRegex, _pcamDSeriesNameDiscoveryRegex, RegexVerificationFlags.FillDevModelProperty));

                discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");

                return discoveryKit;
            },
            Capabilities = DevType_Capabilities.SupportsMainStream |
                            DevType_Capabilities.SupportsSubStream |
                            DevType_Capabilities.Ptz |
                            DevType_Capabilities.MotionDetection,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
            {
                NetworkPortDescriptors.DefaultPortDescriptor
            },
            GetCameraService = (conParam, subParams) =>
            {
                // Each camera service gets its own PtzController, so the last continuous action it
                // tracks is kept per camera.
                CameraServiceProvider cmg = new CameraServiceProvider(conParam, subParams)
                {
                    PtzService = new PtzController(conParam)
                };
                cmg.DefaultVideoProviders[ChannelStreamTypes.Primary] = typeof(RtspStream);

                // The extra stream is mapped only when exactly two sub-stream parameter sets
                // arrive. With any other count, only the primary stream is mapped.
                if (subParams.Length == 2)
                {
                    cmg.DefaultVideoProviders[ChannelStreamTypes.ExtraStream] = typeof(RtspStream);
                }

                return cmg;
            },
        };

        host.RegisterDevType(pCamV2DevTypeHTTPS);

        Guid deviceTypeGuid = new Guid(PcamDSeriesDeviceTypeId);
        // These flags are combined, so each of the three format records below declares both
        // primary and secondary stream support.
        ChannelStreamTypes streamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

        RegisterMediaStream(host, deviceTypeGuid, VideoStreamFormats.H264, streamTypes);
        RegisterMediaStream(host, deviceTypeGuid, VideoStreamFormats.MPEG4, streamTypes);
        RegisterMediaStream(host, deviceTypeGuid, VideoStreamFormats.MJPEG, streamTypes);
    }

    /// <summary>
    /// Builds one record per call that allows either TCP or UDP transport. The stream types are set
    /// on the Capabilities object the record exposes, after the initializer.
    /// </summary>
    private static void RegisterMediaStream(IPluginHost host, Guid deviceTypeGuid, VideoStreamFormats streamFormat, ChannelStreamTypes streamTypes)
    {
        MediaStream_RegInfo mediaStreamInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = streamFormat,
            ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp,
        };
        mediaStreamInfo.Capabilities.SupportedStreamTypes = streamTypes;

        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    #endregion
}
