/*
 * Registers one camera model with the device type registry when the class is first used, then, on
 * Initialize, points logging at the host and registers the device type and its media streams. The
 * static constructor fills the GUID-to-name dictionary before RegisterDeviceTypes reads the model
 * name from it by the same GUID. The device type supplies a discovery kit that matches by
 * manufacturer and model patterns, the camera capabilities, a default network port, and a factory
 * that builds a camera service. That service maps each channel stream type to the class that
 * provides it. Media streams are then registered under the same model GUID with three video
 * formats.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;

using MideDor.DevCon.Bosch.Alarm.Detection;
using MideDor.DevCon.Bosch.Alarm.DigitalInputs;

public class BoschCameraPlugin : IPlugin
{
    /// <summary>
    /// One GUID serves as the device type id, the dictionary key and the key for media stream
    /// registration.
    /// </summary>
    public const string DevModelGuidNameCppEnc = "2155851A-06A6-4944-915B-F71C7777C71F";
    public const string AlternativeDevTypeGuid = "A4C7884A-93BB-41D0-A6A8-8B7D54D13786";
    public const string DevTypeBrandName = "Bosch";

    public System.Guid Id
    {
        // A new Guid is built on each read, but its value never changes.
        get { return new Guid("BF7B5197-5E98-4015-A8D8-3FC7F98586A5"); }
    }

    public string Name
    {
        get { return DevTypeBrandName; }
    }

    public string CamerasLogName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Известные модели камер и их GUIDы универсального формата.
    /// </summary>
    public static Dictionary<Guid, string> KnownDevTypeGuidsAndNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Matches, case-insensitively, a "2" followed by two digits, whitespace and "series", or the
    /// second model name followed by an 8 and two digits.
    /// </summary>
    private static readonly Regex BoschDevModels = new Regex("(2\\d\\d\\sseries)|(AutoDome\\sJr\\s8\\d\\d)", RegexOptions.IgnoreCase);

    private static readonly Regex BoschManufacturer = new Regex("BOSCH", RegexOptions.IgnoreCase);

    static BoschCameraPlugin()
    {
        // Only one model is added, so the loop below registers exactly one model.
        KnownDevTypeGuidsAndNames.Add(new Guid(DevModelGuidNameCppEnc), "CPP(3,4,5,6), CPP-ENC");

        foreach (Guid guid in KnownDevTypeGuidsAndNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, KnownDevTypeGuidsAndNames[guid]);
        }
    }

    #region Инициализация.

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before the device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceTypes(host);
    }

    private static void RegisterDeviceTypes(IPluginHost host)
    {
        // GetDiscoveryKit builds a new kit with fixed default credentials on every call, so
        // discovery state is not shared between calls.
        DevType_RegInfo boschDevTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new System.Guid(DevModelGuidNameCppEnc),
            GetDiscoveryKit =
                () =>
                    new OnvifDiscoveryKit(BoschManufacturer, BoschDevModels, new NetworkCredential("admin", "admin"), default(RegexVerificationFlags)),

        };
        // This lookup would throw KeyNotFoundException without the entry added in the static
        // constructor.
        boschDevTypeInfo.DevTypeModelName = KnownDevTypeGuidsAndNames[boschDevTypeInfo.DeviceTypeGuid];
        boschDevTypeInfo.DevTypeBrandName = DevTypeBrandName;
        boschDevTypeInfo.DeviceAlternativeGuids = new[] { Guid.Parse(AlternativeDevTypeGuid) };
        boschDevTypeInfo.Capabilities = DevType_Capabilities.IsCamera |
                                        DevType_Capabilities.SupportsAlarms |
                                        DevType_Capabilities.SupportsEncryptedStreamTransmitting;

        boschDevTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Called once per connection; the alarm source is the relay output controller, not an
        // input reader.
        boschDevTypeInfo.GetCameraService = (connectionParameters, substreamParameters) =>
        {
            CameraService serviceModel = new CameraService(connectionParameters, substreamParameters)
            {
                AlarmSource = new BoschAlarmOutputs(connectionParameters),
                ArchiveSourceProvider = new PtzController10(connectionParameters)
            };


            serviceModel.StreamClasses[ChannelStreamTypes.Motion] = typeof(Bosch_DetectionSubStream);
            serviceModel.StreamClasses[ChannelStreamTypes.DigitalInput] = typeof(Bosch_DigitalInputSubStream);
            serviceModel.StreamClasses[ChannelStreamTypes.Primary] = typeof(BoschRtspSubStream);
            serviceModel.StreamClasses[ChannelStreamTypes.Secondary] = typeof(BoschRtspSubStream);

            // InfoBit and AdditionalStopCadr are mapped only when exactly two substream parameters
            // are given, and both use the same RTSP class as the video streams.
            if (substreamParameters.Length == 2)
            {
                serviceModel.StreamClasses[ChannelStreamTypes.InfoBit] = typeof(BoschRtspSubStream);
                serviceModel.StreamClasses[ChannelStreamTypes.AdditionalStopCadr] = typeof(BoschRtspSubStream);
            }

            return serviceModel;
        };

        host.RegisterDevType(boschDevTypeInfo);

        // These formats match the cases MediaPathBuilder2 accepts; any other format would throw
        // there when the path is built.
        VideoStreamFormats[] mediaStreamSupportedFormats =
        {
            VideoStreamFormats.H264,
            VideoStreamFormats.H265,
            VideoStreamFormats.MJPEG
        };
        MediaStream_Capabilities mediaStreamCapabilities = new MediaStream_Capabilities
        {
            SupportedStreamTypes = ChannelStreamTypes.Primary |
                                   ChannelStreamTypes.Secondary |
                                   ChannelStreamTypes.DigitalInput |
                                   ChannelStreamTypes.Motion |
                                   ChannelStreamTypes.InfoBit |
                                   ChannelStreamTypes.AdditionalStopCadr,
        };
        // Stream types registered here include InfoBit and AdditionalStopCadr even when the
        // service factory leaves them unmapped.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(DevModelGuidNameCppEnc), mediaStreamSupportedFormats,
            NetworkConnectionTypes.ServerList, mediaStreamCapabilities);
    }

    #endregion
}
