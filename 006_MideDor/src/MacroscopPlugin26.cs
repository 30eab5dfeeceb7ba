/*
 * Describes six camera models to a plugin host. A static table pairs each model GUID with a
 * display name and is pushed into DeviceTypeRegistry when the class is first used, and Initialize
 * then calls one registration method per model. Each registration method builds a DevType_RegInfo
 * whose GetCameraService lambda creates a CameraService and maps channel stream types to the
 * sub-stream classes that serve them. It registers that record with the host and then registers
 * one or two MediaStream_RegInfo entries listing the formats and stream types offered over ONVIF.
 * The model GUID is the key shared by the table, the device type and its media stream entries, so
 * all three must agree.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using MideDor.DevCon.AK.Detection;
using J2000DviDetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using J2000PviDetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO;
using BcPwAlarmSubStream = MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO.J2000_Dwv120_AlarmSubStream;
using SecondarySubStream2 = GarvolixLiveSubStream;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class MacroscopPlugin26 : IPlugin
{
    /// <summary>
    /// Builds a new Guid from the fixed string on every read; the results compare equal, so callers
    /// see a stable identifier, but the string is parsed again on each call.
    /// </summary>
    public Guid PluginId { get { return new Guid("65E00308-69EB-402E-887D-77D712033600"); } }
    /// <summary>
    /// Explicit interface member that forwards to PluginId, so the interface identifier and the
    /// public property cannot diverge.
    /// </summary>
    Guid IPlugin.Id { get { return PluginId; } }
    /// <summary>
    /// Returns the brand constant, the same value that every registration method below puts in
    /// DevTypeBrandName.
    /// </summary>
    public string Name { get { return BrandName; } }
    public string Manufacturer { get { return "Macroscop"; } }

    // External network ports for master connections, typically, detection and control
    public static readonly ExternalNetworkPortDescriptor CaldabexNetworkPortDetection =
        new ExternalNetworkPortDescriptor(
            ExternalPortProvider.DetectionPort,
            ExternalPortProvider.DetectionPort,
            "Caldabex6xxxDetectionPortName",
            "Caldabex6xxxDetection",
            NetworkPortType.Output,
            ProtocolType.Tcp);

    // External Network ports
    public static ExternalNetworkPortDescriptor J2000ControlPort =
        new ExternalNetworkPortDescriptor(
            J2000_Dwv120_AlarmSubStream.ControlHostPortDefault,
            J2000_Dwv120_AlarmSubStream.ControlHostPortDefault,
            "J2000ControlPortName",
            "J2000ControlPortComment",
            NetworkPortType.Output,
            ProtocolType.Tcp);

    #region DeviceTypeGuid
    /// <summary>
    /// Each string is parsed with new Guid wherever it is used, so it must be valid GUID text; a
    /// bad value would throw FormatException while the ModelNames initializer runs, that is, during
    /// type initialization.
    /// </summary>
    public const string BcPwModelGuid = "9046D056-7913-4EDF-8C13-BD158FB036B0";
    public const string Dwv120ModelGuid = "E68680C1-A356-497F-B55B-9195DFE9CDE1";
    public const string Sdw121ModelGuid = "02466DC6-110B-4041-AC4E-72CD5C9D3C2B";
    public const string J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID = "3311A6ED-3E31-47EB-82D1-CDB42F5F3187";

    public const string Hdip24Pvi40PAModelGuid = "3EC43938-54FE-4780-A6A9-61460B006F4E";
    public const string Hdip24Dvi20ModelGuid = "66611497-2C8C-47F2-8EA3-2A5B40CBE641";

    public const string BrandName = "J2000ip";
    #endregion

    /// <summary>
    /// Filled by a collection initializer that calls Add once per entry, so two entries with the
    /// same GUID would throw during type initialization. Each registration method indexes this map
    /// with its own GUID, so a model registered below but missing here throws KeyNotFoundException
    /// when Initialize runs.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames =
        new Dictionary<Guid, string>
       {
            {new Guid(BcPwModelGuid), "(B,C,PW)-xxx"},
            {new Guid(Dwv120ModelGuid), "DWV-120"},
            {new Guid(Sdw121ModelGuid), "SDW-121"},
            {new Guid(J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID), "HDIP24xi2xP"},
            {new Guid(Hdip24Pvi40PAModelGuid), "HDIP24Pvi40PA"},
            {new Guid(Hdip24Dvi20ModelGuid), "HDIP24Dvi20"},
       };

    /// <summary>
    /// Runs once, before the class is first used; static field initializers, ModelNames among them,
    /// run before this body, so the map is already filled when the loop reads it.
    /// </summary>
    static MacroscopPlugin26()
    {
       // Registers every map entry with DeviceTypeRegistry in the dictionary's enumeration order;
       // because Initialize is an instance method, this always happens before any Initialize call.
       foreach (var item in ModelNames)
            DeviceTypeRegistry.RegisterModel(item.Key, item.Value);
    }

    /// <summary>
    /// Sets up logging first and then registers the six models one after another; if one
    /// registration throws, the models after it in this sequence are not registered.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // Points the shared log facade at the host's camera log manager before any device type is
        // registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegDevType_CALDABEX_2XXXP_LIGHT_DEVICE_TYPE_HDMI(host);

        RegDevType_J2000_DWV120_AK(host);

        RegDevType_J2000_SDW121(host);

        RegDevType_J2000_HDIP24Xi2xP_DEVICE(host);

        RegDevType_J2000_HDIP24Pvi40PA_DEVICE(host);

        RegDevType_J2000_HDIP24Dvi20_DEVICE(host);
    }

    /// <summary>
    /// Registers a model whose MdStream uses the detection sub-stream alias and whose video streams
    /// use AkSubStream, and which lists the detection port descriptor declared in this class among
    /// its external ports.
    /// </summary>
    private void RegDevType_J2000_HDIP24Dvi20_DEVICE(IPluginHost host)
    {
        // Capability flags are combined with bitwise OR; this model declares event stream, camera
        // and extended parameters, but not device parameter support.
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Dvi20ModelGuid),
            DevTypeModelName = ModelNames[new Guid(Hdip24Dvi20ModelGuid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.EventStreamSupported |
            DevType_Capabilities.IsCamera |
            DevType_Capabilities.ExtendedParameters,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
                CaldabexNetworkPortDetection
            },

            GetCameraService = (conParam, subParams) =>
            {
                // The lambda is stored in the registration record, so its body runs only when the
                // record's GetCameraService is invoked, not while this method executes.
                CameraService deviceEntry = new CameraService(conParam, subParams);

                // Both detection aliases at the top of the file resolve to the same class, so this
                // model and the next one share one detection sub-stream type.
                deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000DviDetectionSubStream);

                // Primary and PrimarySecondary share one class and are mapped whatever the
                // sub-stream formats are.
                deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(AkSubStream);
                deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AkSubStream);

                // Extra mappings are added only when exactly two sub-stream parameters are passed.
                // For example, Length 2 gives four video mappings and Length 1 gives two; with
                // more than two entries the extra streams also get no class here.
                if (subParams.Length == 2)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AkSubStream);
                }

                return deviceEntry;
            }
        };

        // The device type is registered before its media stream entries, which refer back to it
        // through the same GUID.
        host.RegisterDevType(dreg);

        // The nested initializer Capabilities = { ... } sets SupportedStreamTypes on the object
        // the Capabilities property already holds rather than assigning a new one, so that
        // property must be non-null after construction or this throws NullReferenceException.
        MediaStream_RegInfo devStreamOnvifHigh = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Dvi20ModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary 
                                                    | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream }
        };

        // The MJPEG entry is handed straight to the host.
        host.RegisterMediaStreamInfo(devStreamOnvifHigh);

        MediaStream_RegInfo devStreamOnvifMediumDynamic = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Dvi20ModelGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Onvif,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary 
                                                    | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream }
        };

        // The H264 entry goes through MediaStreamRegistrar.RegisterIfKnownFormat with the host
        // instead of host.RegisterMediaStreamInfo, so whether it is registered depends on that
        // helper.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, devStreamOnvifMediumDynamic);
    }

    /// <summary>
    /// Same layout as the previous model, but the video streams use StanderLiveStream, and the
    /// second external port comes from MbkLightPlugin.DetectionPort instead of the descriptor
    /// declared in this class.
    /// </summary>
    private void RegDevType_J2000_HDIP24Pvi40PA_DEVICE(IPluginHost host)
    {
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Pvi40PAModelGuid),
            DevTypeModelName = ModelNames[new Guid(Hdip24Pvi40PAModelGuid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.EventStreamSupported |
            DevType_Capabilities.IsCamera |
            DevType_Capabilities.ExtendedParameters,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
                MbkLightPlugin.DetectionPort
            },

            GetCameraService = (conParam, subParams) =>
            {
                CameraService deviceEntry = new CameraService(conParam, subParams);

                deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(StanderLiveStream);
                deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(StanderLiveStream);
                // The detection alias used here names the same class as the previous model's
                // MdStream mapping.
                deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000PviDetectionSubStream);

                // Same exactly-two rule as above: the extra and extra archive streams are mapped
                // only for two sub-stream parameters.
                if (subParams.Length == 2)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StanderLiveStream);
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StanderLiveStream);
                }

                return deviceEntry;
            }
        };

        host.RegisterDevType(dreg);

        // Both media entries of this model list identical stream type flags; they differ only in
        // format and in how they are registered.
        MediaStream_RegInfo devStreamOnvifHigh = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Pvi40PAModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary 
                                                    | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream }
        };

        host.RegisterMediaStreamInfo(devStreamOnvifHigh);

        MediaStream_RegInfo devStreamOnvifMediumDynamic = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Hdip24Pvi40PAModelGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Onvif,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary 
                                                    | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream }
        };

        // As for the previous model, the H264 entry goes through the helper rather than directly
        // to the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, devStreamOnvifMediumDynamic);
    }       

    /// <summary>
    /// Registers a model that adds PTZ control, digital outputs and sound output, with one alarm
    /// sub-stream class serving both detection stream types.
    /// </summary>
    void RegDevType_J2000_SDW121(IPluginHost host)
    {
        // OutputSound is declared by this model only; it also sets DeviceParamsSupport together
        // with ExtendedParameters.
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Sdw121ModelGuid),
            DevTypeModelName = ModelNames[new Guid(Sdw121ModelGuid)],
            DevTypeBrandName = BrandName,
            Capabilities =
                    DevType_Capabilities.EventStreamSupported |
                    DevType_Capabilities.IsCamera |
                   (DevType_Capabilities.OutputSound) |
                           DevType_Capabilities.DeviceParamsSupport |
                           DevType_Capabilities.ExtendedParameters,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },

            GetCameraService = (conParam, subParams) =>
            {
                CameraService deviceEntry = new CameraService(conParam, subParams);

                // The PTZ controller takes the address, login, password, id and channel number
                // from conParam at the moment the factory runs.
                deviceEntry.PtzController = new PtzCameraControl3(conParam.Address, conParam.Login, conParam.Password, conParam.Id, conParam.ChannelNum);
                // Digital outputs are driven by an AlarmOutputController built from the same
                // connection parameters.
                deviceEntry.DigitalOutputs = new AlarmOutputController(conParam);
               
                // MdStream and MotionDetector share one alarm sub-stream class; the
                // BcPwAlarmSubStream alias names this same type.
                deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000_Dwv120_AlarmSubStream);
                deviceEntry.StreamClasses[ChannelStreamTypes.MotionDetector] = typeof(J2000_Dwv120_AlarmSubStream);

                // Reads subParams[0] without a length check, so the factory needs at least one
                // sub-stream parameter and an empty array throws IndexOutOfRangeException. Primary
                // mappings are set only when that first sub-stream is MJPEG; any other format
                // leaves Primary and PrimarySecondary unmapped here.
                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(SecondarySubStream2);
                    deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(SecondarySubStream2);
                }

                // Unlike the Primary case, the extra mappings depend only on there being exactly
                // two entries, not on the second entry's format.
                if (subParams.Length == 2)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SecondarySubStream2);
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(SecondarySubStream2);
                }

                return deviceEntry;
            }
        };

        host.RegisterDevType(dreg);          

        // Only an MJPEG entry is registered for this model; SupportedExtraParameters and
        // SupportedDeviceParameters get new two-slot arrays whose elements stay at their default
        // values.
        MediaStream_RegInfo streamOnvifHigh = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Sdw121ModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.MotionDetector | 
                ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream
                | ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };
        host.RegisterMediaStreamInfo(streamOnvifHigh);
    }  

    /// <summary>
    /// Registers a model with digital outputs, alarm-based detection, the aliased live sub-stream
    /// class for video, and the control port descriptor declared in this class as its second
    /// external port.
    /// </summary>
    private void RegDevType_J2000_DWV120_AK(IPluginHost host)
    {
        // Declares device and extended parameter support but, unlike the previous model, neither
        // sound output nor a PTZ controller.
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Dwv120ModelGuid),
            DevTypeModelName = ModelNames[new Guid(Dwv120ModelGuid)],
            DevTypeBrandName = BrandName,
            Capabilities =
                    DevType_Capabilities.EventStreamSupported |
                    DevType_Capabilities.IsCamera |
                           DevType_Capabilities.DeviceParamsSupport |
                           DevType_Capabilities.ExtendedParameters,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
                J2000ControlPort
            },

            GetCameraService = (conParam, subParams) =>
                {
                    CameraService deviceEntry = new CameraService(conParam, subParams);                        
                    // Only DigitalOutputs is assigned here; PtzController is left as CameraService
                    // sets it.
                    deviceEntry.DigitalOutputs = new AlarmOutputController(conParam);

                    deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000_Dwv120_AlarmSubStream);
                    deviceEntry.StreamClasses[ChannelStreamTypes.MotionDetector] = typeof(J2000_Dwv120_AlarmSubStream);

                    // Primary mappings are set whatever the first sub-stream's format is, and
                    // subParams[0] is never read, so this factory does not index the array.
                    deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(SecondarySubStream2);
                    deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(SecondarySubStream2);

                    // Same exactly-two rule for the extra and extra archive streams.
                    if (subParams.Length == 2)
                    {
                        deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SecondarySubStream2);
                        deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(SecondarySubStream2);
                    }
                    return deviceEntry;
                }
        };

        host.RegisterDevType(dreg);

        MediaStream_RegInfo streamOnvifHigh = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Dwv120ModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.MotionDetector | ChannelStreamTypes.Primary 
                | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };
        // The MJPEG entry, with two-slot parameter arrays, goes straight to the host.
        host.RegisterMediaStreamInfo(streamOnvifHigh);

        // A second entry for MPEG4 carries the same stream types and parameter arrays and is also
        // registered directly with the host, not through MediaStreamRegistrar.
        MediaStream_RegInfo streamOnvifMid = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Dwv120ModelGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.MotionDetector | ChannelStreamTypes.Primary 
                | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        };
        host.RegisterMediaStreamInfo(streamOnvifMid);
    }

    /// <summary>
    /// Registers a model that uses AK_DetectionSubStream for detection and AkSubStream for video,
    /// with only the default port descriptor and no device parameter support.
    /// </summary>
    private void RegDevType_J2000_HDIP24Xi2xP_DEVICE(IPluginHost host)
    {
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID),
            DevTypeModelName = ModelNames[new Guid(J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.EventStreamSupported |
                    DevType_Capabilities.IsCamera |
                   DevType_Capabilities.ExtendedParameters,

            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },                

            GetCameraService = (conParam, subParams) =>
            {
                // Like the first model registered, it maps Primary and PrimarySecondary
                // unconditionally and does not read subParams[0].
                CameraService deviceEntry = new CameraService(conParam, subParams);

                deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AK_DetectionSubStream);

                deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(AkSubStream);
                deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AkSubStream);

                // Same exactly-two rule for the extra and extra archive streams.
                if (subParams.Length == 2)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AkSubStream);
                }

                return deviceEntry;
            }               
        };

        host.RegisterDevType(dreg);

        // These Capabilities set only SupportedStreamTypes and leave the two parameter arrays as
        // MediaStream_RegInfo constructed them.
        MediaStream_RegInfo devStreamOnvifHigh = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | 
                ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream 
                | ChannelStreamTypes.ExtraArchiveStream
            }
        };
        host.RegisterMediaStreamInfo(devStreamOnvifHigh);

        MediaStream_RegInfo devStreamOnvifMediumDynamic = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(J2000_HDIP24Xi2xP_DEVICE_TYPE_GUID),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | 
                ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream 
                | ChannelStreamTypes.ExtraArchiveStream
            }
        };
        // The H264 entry again goes through the helper instead of directly to the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, devStreamOnvifMediumDynamic);
    }

    /// <summary>
    /// Registers the one model of the six whose record sets no ExternalNetworkPortDescriptors and
    /// sets SetDeviceParameters to null; its video mappings depend on each sub-stream's format.
    /// </summary>
    void RegDevType_CALDABEX_2XXXP_LIGHT_DEVICE_TYPE_HDMI(IPluginHost host)
    {
        // DeviceParamsSupport without ExtendedParameters; every other model here declares
        // ExtendedParameters.
        DevType_RegInfo dreg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(BcPwModelGuid),
            DevTypeModelName = ModelNames[new Guid(BcPwModelGuid)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.EventStreamSupported |
            DevType_Capabilities.IsCamera |
            DevType_Capabilities.DeviceParamsSupport,

            GetCameraService = (conParam, subParams) =>
            {
                CameraService deviceEntry = new CameraService(conParam, subParams);                   
                deviceEntry.DigitalOutputs = new AlarmOutputController(conParam);

                // The alias resolves to the same alarm sub-stream type that two other models use
                // for their detection streams.
                deviceEntry.StreamClasses[ChannelStreamTypes.MdStream] = typeof(BcPwAlarmSubStream);
                deviceEntry.StreamClasses[ChannelStreamTypes.MotionDetector] = typeof(BcPwAlarmSubStream);

                // subParams[0] is read without a check, so at least one entry is required; Primary
                // and PrimarySecondary are mapped only for an MJPEG first sub-stream.
                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspPortResolver2);
                    deviceEntry.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspPortResolver2);
                }

                // Both conditions must hold, and because && short-circuits, subParams[1] is read
                // only when Length is 2. For example, {MJPEG, H264} maps Primary but no extra
                // streams, while {H264, MJPEG} maps the extra streams but not Primary.
                if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspPortResolver2);
                    deviceEntry.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspPortResolver2);
                }

                return deviceEntry;
            },
            SetDeviceParameters = null
        };

        host.RegisterDevType(dreg);

        // A single MJPEG entry is registered directly with the host, with the same two-slot
        // parameter arrays as the other alarm-based models.
        MediaStream_RegInfo devInfo4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(BcPwModelGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Onvif,

            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.MotionDetector |
                ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary
                                       | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        }; ;
        host.RegisterMediaStreamInfo(devInfo4);
    }
}
