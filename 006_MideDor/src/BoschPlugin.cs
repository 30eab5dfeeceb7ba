/*
 * Registers a camera device type with the host: its model name, a discovery kit that matches
 * devices by regex, its capabilities, built-in analyst descriptions, a factory for per-connection
 * camera services, and the media stream formats it accepts. The static constructor fills
 * modelNames and registers each model before Initialize can run, and _Initialize then reads the
 * model name back from that dictionary. The service factory attaches the relay-output alarm
 * controller and a PTZ controller, and maps each stream type to the class that handles it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Bosch.Alarm.Detection;
using MideDor.DevCon.Bosch.Alarm.DigitalInputs;
using CameraBuiltInAnalystDescription = Gardalor.IpDevices.Registration.CameraBuiltInAnalystDescription;
using DiscoveryKit2 = OnvifDiscoveryKit;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using Cgipost_Ptz_ControlService = PtzController10;
using CameraAnalystOne = AreaMonitoringAnalystDescription;
using CameraAnalystTwo = LeftAndRemovedObjectsAnalystDescription;
using CameraAnalystThree = LeftAndRemovedObjectsAnalystDescription;
using CameraAnalystFour = CameraBuiltInObjectDetectionAnalystDescription;
using CameraAnalystFive = FogDetectionAnalystDescription;

public class BoschPlugin : IPlugin
{
    public const string DeviceTypeGuid = "2155851A-06A6-4944-915B-F71C7777C71F";
    public const string AlternativeDeviceTypeGuid = "A4C7884A-93BB-41D0-A6A8-8B7D54D13786";
    public const string BrandName = "Bosch";
    public static Dictionary<Guid, string> modelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Model pattern passed as the second regex to the discovery kit; the first, s_myRegex2,
    /// matches the brand name. Both ignore case.
    /// </summary>
    private readonly static Regex s_myRegex = new Regex("(2\\d\\d\\sseries)|(AutoDome\\sJr\\s8\\d\\d)", RegexOptions.IgnoreCase);
    private readonly static Regex s_myRegex2 = new Regex("BOSCH", RegexOptions.IgnoreCase);

    /// <summary>
    /// Runs once before the type is first used, so modelNames already holds the main device GUID
    /// when _Initialize looks it up; the loop registers every entry with the model registry.
    /// </summary>
    static BoschPlugin()
    {
        modelNames.Add(new Guid(DeviceTypeGuid), "CPP(3,4,5,6), CPP-ENC");

        foreach (var guid in modelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, modelNames[guid]);
        }
    }

    #region IPlugin interface

    public Guid Id
    {
        get
        {
            // Parses a fixed GUID on each call, so every read returns an equal value.
            return new Guid("BF7B5197-5E98-4015-A8D8-3FC7F98586A5");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string ProductFamily
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Installs the host's camera log manager globally before any registration runs.
        LogFacade.LogManager = host.GetCamerasLogManager();
        _Initialize(host);
    }

    #endregion

    private static void _Initialize(IPluginHost host)
    {
        var quantumDevType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuid),
            GetDiscoveryKit = () => new DiscoveryKit2(s_myRegex2, s_myRegex, new NetworkCredential("admin", "admin"), RegexVerificationFlags.None),
        };
        // This lookup depends on the entry added by the static constructor; without it, the lookup
        // throws KeyNotFoundException.
        quantumDevType.DevTypeModelName = modelNames[quantumDevType.DeviceTypeGuid];
        quantumDevType.DevTypeBrandName = BrandName;
        // Lists a second type id as an alternative for this same registration.
        quantumDevType.DeviceAlternativeGuids = new Guid[] { Guid.Parse(AlternativeDeviceTypeGuid) };
        // The DigitalOutputs flag matches the BoschAlarmOutputs controller that the service
        // factory attaches.
        quantumDevType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DigitalOutputs;
        quantumDevType.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        var behavDetect = new CameraAnalystOne();
        // CameraAnalystTwo and CameraAnalystThree alias the same description type, so two of the
        // array's five entries are separate instances of that one type.
        var abandonedObjectDetect = new CameraAnalystTwo();
        var orphanedObjectDetect = new CameraAnalystThree();
        var passiveObjectDetect = new CameraAnalystFour();
        var fogDetect = new CameraAnalystFive();
        quantumDevType.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { behavDetect, abandonedObjectDetect, orphanedObjectDetect, passiveObjectDetect, fogDetect };

        // Called once per connection; each service gets its own alarm-output controller and PTZ
        // controller built from the same connection parameters.
        quantumDevType.GetCameraService = (connectionParameters, subStreamParameterses) => {
                                              var service = new CameraServiceProvider(connectionParameters, subStreamParameterses)
                                              {
                                                  AlarmSource = new BoschAlarmOutputs(connectionParameters),
                                                  PtzService = new Cgipost_Ptz_ControlService(connectionParameters)
                                              };
                                              service.StreamClasses[ChannelStreamTypes.MdStream] = typeof (Bosch_DetectionSubStream);
                                              service.StreamClasses[ChannelStreamTypes.IO] = typeof (Bosch_DigitalInputSubStream);
                                              service.StreamClasses[ChannelStreamTypes.Primary] = typeof (BoschVideoStream);
                                              service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof (BoschVideoStream);
                                              // Extra and extra-archive streams are mapped only
                                              // when exactly two sub-stream parameter sets are
                                              // given; with one or three sets they stay unmapped.
                                              if (subStreamParameterses.Length == 2)
                                               {
                                                 service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof (BoschVideoStream);
                                                 service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof (BoschVideoStream);
                                               }

                                              return service;
                                          };

        host.RegisterDevType(quantumDevType);
        // Registers media streams under the main GUID for H264, H265 and MP4 over TCP or RTSP
        // multicast, listing the same six stream types that the factory maps.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(DeviceTypeGuid), new []{ VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MP4 }, NetworkConnectionTypes.Tcp | NetworkConnectionTypes.RtspMulticast, new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO });
    }
}
