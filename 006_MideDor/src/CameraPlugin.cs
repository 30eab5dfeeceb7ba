/*
 * Registers a set of camera device types with a plugin host. The static constructor fills a
 * GUID-to-model-name table and announces each model to DeviceTypeRegistry. Initialize then calls
 * one registration method per model. Each method builds a DevType_RegInfo with brand, model name,
 * capability flags and, where set, port descriptors, a discovery-kit factory and a
 * device-parameter callback; it registers that, then registers one MediaStream_RegInfo per video
 * format. The GetCameraService lambdas run later, per connection, and fill a CameraService's
 * StreamClasses table with the Type to use for each channel stream kind, often chosen from the
 * per-stream formats in subParams. Several using aliases at the top point different names at the
 * same class, CgiCameraFrameProvider, so branches that look different can store the same type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;

using Basic.Device.Discovery.Verificators.RegularExpression;

using MideDor.DevCon.Samsung.Cameras.WiseNet.IO;
using MideDor.DevCon.Samsung.Cameras.WiseNet.Detection;
using SecondaryStream = WiseNetStreamSource;
using CredentialCameraConnection = WiseNetPtzController;
using SensorEventSource = AlarmOutputsController;
using MotionEventSource2 = CameraStreaming.CameraArchive;
using Samsung_WiseNet_DetectionSubStream = MideDor.DevCon.Hanwha.Models.WiseNet.Detection.Hanwha_WiseNet_DetectionSubStream;
using MotionEventStream3 = MotionAlarmStream2;
using NetworkDeviceFinder = UpnpFinder;
using DefaultDeviceVerificator = MatchingVerificator;
using H264CameraHandler = CgiCameraFrameProvider;
using MjpegCameraHandler = CgiCameraFrameProvider;
using CameraFrameSource = CgiCameraFrameProvider;
using UniversalCameraHandler = CgiCameraFrameProvider;
using SingleFormatCameraHandler = CgiCameraFrameProvider;
using ArchiveStream3 = ArchivePlaybackStream2;


/// <summary>
/// Implements IPlugin. Id, Name and ProviderName are fixed values, and Initialize does all
/// registration against the supplied host. All state is static: the GUID constants, the shared
/// sound port descriptor and the ModelNames table.
/// </summary>
public class CameraPlugin : IPlugin
{
    #region Device GUIDs

    /// <summary>
    /// Shared static descriptor for an extra TCP port. It is built from the number 4520 passed
    /// twice, two fixed strings, the Tcp port type and the TCP protocol. Of the registrations here,
    /// only Register_WiseNet adds it to its port list, after the default descriptor.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor SoundTransmitPortDescriptor = new ExternalNetworkPortDescriptor(4520,
                                                                                                                          4520,
                                                                                                                          "SoundTransmitPortName",
                                                                                                                          "SoundTransmitPortComment",
                                                                                                                          NetworkPortType.Tcp,
                                                                                                                          System.Net.Sockets.ProtocolType.Tcp);

    /// <summary>
    /// Type GUID strings are parsed with new Guid(...) at each use. A malformed constant would
    /// throw FormatException when the static constructor or a registration method first parses it.
    /// </summary>
    public const string Snb500xTypeGuid = "F8150189-CD21-4288-BD2E-4FAAC9427503";
    /// <summary>
    /// The five AlternativeGuid constants are not entered into ModelNames. Their only use here is
    /// the DeviceAlternativeGuids array of the Register_Samsung_Common registration.
    /// </summary>
    public const string AlternativeGuidOne = "EAB930E7-2AFE-400A-A4F6-06311D8B1079";
    public const string AlternativeGuidTwo = "1BC51ABE-C8D9-4EB7-8980-DAC4B0E1FB4B";
    /// <summary>
    /// Main type GUID of the Register_Samsung_Common registration, which also carries the five
    /// alternative GUIDs.
    /// </summary>
    public const string TechwinOldModelsGuid = "E47FF3F9-F220-4A16-BCE4-637A1F4CF8AC";
    public const string AlternativeGuidThree = "C010FCA3-D27F-4A54-95AF-AA468353DF82";
    public const string AlternativeGuidFour = "AA704337-0BCF-44CF-B0EC-8257D739BFBB";
    public const string AlternativeGuidFive = "7FC51676-DDE7-4136-A7BE-322AE22A748D";
    /// <summary>
    /// Type GUID used by Register_SNVxxx_9_26.
    /// </summary>
    public const string Snp3120Guid = "E429A978-0DD9-4BC7-813B-D628B6668BAB";
    /// <summary>
    /// Type GUID used by Register_SNV_5080, the registration with on-device storage that is not
    /// HttpAddressable.
    /// </summary>
    public const string Snv5080Guid = "BCE625DB-4B12-410C-B0F4-E6B10116AE3D";
    /// <summary>
    /// Type GUID used by Register_SNBxxx_xxxxVM.
    /// </summary>
    public const string Snb3000Guid = "CCD24978-D875-4A0B-92D2-5371624E1BE2";
    /// <summary>
    /// Type GUID of Register_WiseNet, the only registration here that sets the Ptz,
    /// MotionDetection, DigitalOutputs and OutputSound flags.
    /// </summary>
    public const string WiseNetGuid = "252A3565-6406-47CF-A640-E80F1BE79938";
    /// <summary>
    /// Type GUID of Register_SNC_550, whose only capability flag is IsCamera.
    /// </summary>
    public const string Snc550Guid = "9AECF010-C435-463C-8D21-B6191BCA6B46";

    /// <summary>
    /// Type GUID of Register_SNCxxx_xxxxVy, the only registration whose media entry uses an RTSP
    /// connection.
    /// </summary>
    public const string SncC7478Guid = "0491C50E-D6BC-4D70-8C6F-7EE6DD89F157";

    /// <summary>
    /// Serves as the plugin Name and as the brand name of every registered type. Register_WiseNet
    /// and Register_SNC_550 also use it as a case-insensitive discovery pattern.
    /// </summary>
    public const string DevType_Caption = "Samsung";

    /// <summary>
    /// Public and static, filled once by the static constructor. Each registration method indexes
    /// it by its own type GUID, and the Dictionary indexer throws KeyNotFoundException if that GUID
    /// was never added.
    /// </summary>
    public static System.Collections.Generic.Dictionary<Guid, string> ModelNames;

    #endregion

    /// <summary>
    /// Runs once before the class is first used, so ModelNames is filled before Initialize reads
    /// it. Dictionary.Add throws ArgumentException on a repeated key, so two constants with the
    /// same value would fail here, surfacing as a TypeInitializationException.
    /// </summary>
    static CameraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        // Eight entries, one for each registration method called by Initialize. Adding a new
        // registration means adding its GUID here first.
        ModelNames.Add(new Guid(Snb500xTypeGuid), "SNB-500x");
        ModelNames.Add(new Guid(TechwinOldModelsGuid), "Techwin Old Models");
        ModelNames.Add(new Guid(WiseNetGuid), "WiseNet");
        ModelNames.Add(new Guid(Snp3120Guid), "SNP-3120/V/VH");
        ModelNames.Add(new Guid(Snv5080Guid), "SNV-5080");
        ModelNames.Add(new Guid(Snb3000Guid), "SNB-3000");
        ModelNames.Add(new Guid(Snc550Guid), "SNC-550");
        ModelNames.Add(new Guid(SncC7478Guid), "SNC-C7478");

        // Each table entry is also announced to DeviceTypeRegistry by GUID and model name.
        // Enumerating Keys while indexing the same dictionary is fine because the loop does not
        // modify it.
        foreach (Guid deviceTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNames[deviceTypeGuid]);
        }
    }

    /// <summary>
    /// The literal is parsed on every read, yielding the same value each time.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("AB787556-582B-4BFF-839A-35FBF0CFBB8E"); }
    }

    public string Name
    {
        get { return DevType_Caption; }
    }

    public string ProviderName
    {
        get { return "Brirarel"; }
    }

    /// <summary>
    /// Registers all eight device types in a fixed order, one method per ModelNames entry. Each
    /// method registers its device type first and its media-stream entries after it.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        Register_SNB_500x(host);
        Register_Samsung_Common(host);
        Register_SNVxxx_9_26(host);
        Register_SNV_5080(host);
        Register_SNBxxx_xxxxVM(host);
        Register_WiseNet(host);
        Register_SNC_550(host);
        Register_SNCxxx_xxxxVy(host);
    }

    /// <summary>
    /// Registers the Snp3120Guid type with three TCP/IP media entries. Its camera service always
    /// gets a PTZ controller and a motion stream. Main-stream and sub-stream handlers are picked
    /// from the formats of subParams[0] and, when exactly two entries are given, subParams[1].
    /// </summary>
    private void Register_SNVxxx_9_26(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo();

        newDevType.DeviceTypeGuid = new Guid(Snp3120Guid);
        // Runs after DeviceTypeGuid is set; the lookup throws if that GUID is missing from
        // ModelNames.
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport;
        // Factory called with the connection parameters and an array of per-stream settings.
        // subParams[0] is read without a length check, so an empty array throws
        // IndexOutOfRangeException at the first format test.
        newDevType.GetCameraService = (conParam, subParams) =>
        {
            CameraService fs = new CameraService(conParam, subParams);
            // CredentialCameraConnection is an alias of WiseNetPtzController, built on the same
            // connection parameters.
            fs.PtzController = new CredentialCameraConnection(conParam);
            // The motion stream slot is filled whatever the stream formats are.
            fs.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventStream3);

            // H264CameraHandler, MjpegCameraHandler and CameraFrameSource all alias
            // CgiCameraFrameProvider, so each of the three branches stores the same type. A format
            // other than JPEG, MPEG4 or H264 leaves Primary and MainStreamIframeOnly unset.
            if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264CameraHandler);
                fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(H264CameraHandler);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegCameraHandler);
                fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(MjpegCameraHandler);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraFrameSource);
                fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(CameraFrameSource);
            }

            // Only an array of exactly two entries adds sub-stream classes; one entry, or three or
            // more, leaves ExtraStream and SubStreamIframeOnly empty. For example, subParams of
            // H264 then JPEG stores CgiCameraFrameProvider in all four video slots.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.JPEG)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264CameraHandler);
                    fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(H264CameraHandler);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCameraHandler);
                    fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(MjpegCameraHandler);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraFrameSource);
                    fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(CameraFrameSource);
                }
            }

            return fs;
        };

        // Here subParams is one stream's settings, not an array. The handler's SetCameraSettings
        // is called for JPEG, MPEG4 or H264, and nothing is called for any other format. True is
        // returned in every case, so a caller cannot tell whether settings were sent.
        newDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.JPEG)
                H264CameraHandler.SetCameraSettings(conParams, subParams);
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
                MjpegCameraHandler.SetCameraSettings(conParams, subParams);
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
                CameraFrameSource.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(newDevType);

        // One entry per video format, all with the same stream mask. Capabilities = { ... } is a
        // nested object initializer: it sets properties on the Capabilities object that
        // MediaStream_RegInfo already holds rather than assigning a new one, so that object must
        // be non-null after construction. new DeviceParameters[2] yields two entries holding the
        // enum's default value.
        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snp3120Guid),
             StreamFormat = VideoStreamFormats.JPEG,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        // Differs from the JPEG entry only in StreamFormat; keeping the three masks equal means
        // editing all three.
        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snp3120Guid),
             StreamFormat = VideoStreamFormats.MPEG4,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        // H264 entry; MdStream in its mask matches the motion class that GetCameraService always
        // sets.
        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snp3120Guid),
             StreamFormat = VideoStreamFormats.H264,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );
    }

    /// <summary>
    /// Registers the Snv5080Guid type as a camera with on-device storage and the default external
    /// port descriptor. Every video slot it fills gets UniversalCameraHandler, an alias of
    /// CgiCameraFrameProvider. The formats in subParams therefore change nothing here; only the
    /// array length matters.
    /// </summary>
    private void Register_SNV_5080(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo();

        newDevType.DeviceTypeGuid = new Guid(Snv5080Guid);
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.ExternalNetworkPorts;
        newDevType.StorageType = DeviceStorageType.OnDevice;
        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        newDevType.GetCameraService = (conParam, subParams) =>
        {
            CameraService fs = new CameraService(conParam, subParams);
            fs.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MotionEventStream3);
            fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(UniversalCameraHandler);
            fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(UniversalCameraHandler);

            // subParams is never indexed here, so an empty array still yields a service with the
            // motion and main-stream slots. Only exactly two entries add the sub-stream slots.
            if (subParams.Length == 2)
            {
                fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(UniversalCameraHandler);
                fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(UniversalCameraHandler);
            }

            return fs;
        };

        // All three branches make the same call. Any other format skips it, and the lambda still
        // returns true.
        newDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.JPEG)
                UniversalCameraHandler.SetCameraSettings(conParams, subParams);
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
                UniversalCameraHandler.SetCameraSettings(conParams, subParams);
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
                UniversalCameraHandler.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(newDevType);

        // Three TCP/IP entries that differ only in StreamFormat, each advertising Primary,
        // ExtraStream and MdStream.
        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snv5080Guid),
             StreamFormat = VideoStreamFormats.JPEG,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snv5080Guid),
             StreamFormat = VideoStreamFormats.MPEG4,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snv5080Guid),
             StreamFormat = VideoStreamFormats.H264,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );
    }

    /// <summary>
    /// Registers the Snb3000Guid type with a PTZ controller and a distinct provider type per
    /// format. No motion stream or I-frame-only slots are filled.
    /// </summary>
    private void Register_SNBxxx_xxxxVM(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo();

        newDevType.DeviceTypeGuid = new Guid(Snb3000Guid);
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.ExternalNetworkPorts;
        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Maps JPEG to MjpegStreamProvider4 and H264 to H264StreamProvider6, with MPEG4 getting
        // its own provider. subParams[0] must exist, and a format outside the three leaves Primary
        // unset.
        newDevType.GetCameraService = (conParam, subParams) =>
        {
            CameraService fs = new CameraService(conParam, subParams);
            fs.PtzController = new CredentialCameraConnection(conParam);

            if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStreamProvider4);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(SamsungMpeg4StreamProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264StreamProvider6);
            }

            // Exactly two entries add an ExtraStream provider chosen by subParams[1]. For example,
            // JPEG then H264 gives MjpegStreamProvider4 for Primary and H264StreamProvider6 for
            // ExtraStream.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.JPEG)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamProvider4);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SamsungMpeg4StreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider6);
                }
            }

            return fs;
        };

        host.RegisterDevType(newDevType);

        // These entries advertise only Primary and ExtraStream, the two slots this factory fills.
        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snb3000Guid),
             StreamFormat = VideoStreamFormats.JPEG,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snb3000Guid),
             StreamFormat = VideoStreamFormats.MPEG4,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );

        host.RegisterMediaStreamInfo(
         new MediaStream_RegInfo
         {
             DeviceTypeGuid = new Guid(Snb3000Guid),
             StreamFormat = VideoStreamFormats.H264,
             ConnectionType = NetworkConnectionTypes.TCP_IP,
             Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                SupportedExtraParameters = new DeviceParameters[2],

                SupportedDeviceParameters = new DeviceParameters[2]
            }
         }
        );
    }


    /// <summary>
    /// Registers the Snb500xTypeGuid type with a discovery kit, the Archive flag and a
    /// ProfileCapabilityReader. Every video slot gets AudioStreamProvider2 regardless of format.
    /// Its HTTP media entries list explicit parameter arrays instead of default-valued ones.
    /// </summary>
    private void Register_SNB_500x(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Snb500xTypeGuid),
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new OnvifDiscoveryKit(
                                            new Regex("Techwin", RegexOptions.IgnoreCase),
                                            null,
                                            null,
                                            RegexVerificationFlags.None);

                return discoveryKit;
            }
        };

        // DeviceTypeGuid was set in the object initializer above, so this lookup sees it.
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Archive | DevType_Capabilities.ExternalNetworkPorts;
        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        newDevType.GetCameraService = (conParam, subParams) =>
        {
            // Capabilities come from a ProfileCapabilityReader built on the same connection
            // parameters.
            CameraService fs = new CameraService(conParam, subParams)
            {
                CapabilitiesSource = new ProfileCapabilityReader(conParam)
            };

            fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(AudioStreamProvider2);
            fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(AudioStreamProvider2);

            // Only exactly two settings entries add the sub-stream slots, again with
            // AudioStreamProvider2.
            if (subParams.Length == 2)
            {
                fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AudioStreamProvider2);
                fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(AudioStreamProvider2);
            }

            return fs;
        };

        // Always forwards to CgiCameraFrameProvider.SetCameraSettings, whatever the format, and
        // returns true.
        newDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            CgiCameraFrameProvider.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(newDevType);

        // The mask includes both I-frame-only slots that the factory fills. The extra-parameter
        // array holds Resolution twice, and the device-parameter array holds QualityParameter
        // followed by None.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(Snb500xTypeGuid),
                StreamFormat = VideoStreamFormats.JPEG,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly,

                    SupportedExtraParameters = new [] 
                    { 
                        DeviceParameters.Resolution, 
                        DeviceParameters.Resolution
                    },

                    SupportedDeviceParameters = new [] 
                    {
                        DeviceParameters.QualityParameter,
                        DeviceParameters.None
                    }
                }
            }
        );

        // Identical to the JPEG entry apart from StreamFormat.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(Snb500xTypeGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly,

                    SupportedExtraParameters = new [] 
                    { 
                        DeviceParameters.Resolution, 
                        DeviceParameters.Resolution
                    },

                    SupportedDeviceParameters = new[]
                    {
                        DeviceParameters.QualityParameter,
                        DeviceParameters.None
                    }
                }
            }
        );

        // Identical to the JPEG entry apart from StreamFormat.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(Snb500xTypeGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly,

                    SupportedExtraParameters = new [] 
                    { 
                        DeviceParameters.Resolution, 
                        DeviceParameters.Resolution
                    },

                    SupportedDeviceParameters = new[]
                    {
                        DeviceParameters.QualityParameter,
                        DeviceParameters.None
                    }
                }
            }
        );
    }

    /// <summary>
    /// Registers the SncC7478Guid type with one RTSP media entry; declared static, it touches only
    /// static state. Its service has a PtzDeviceController and two fixed slots: MjpegFrameProvider7
    /// for Primary and RtspFrameProvider2 for MainStreamIframeOnly. subParams is passed to
    /// CameraService but not inspected here, so its length does not matter.
    /// </summary>
    private static void Register_SNCxxx_xxxxVy(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo();

        newDevType.DeviceTypeGuid = new Guid(SncC7478Guid);
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        // DeviceParamsSupport is not among these flags, and no SetDeviceParameters callback is
        // assigned.
        newDevType.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.ExternalNetworkPorts;
        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        newDevType.GetCameraService = (conParam, subParams) =>
        {
            CameraService fs = new CameraService(conParam, subParams);
            fs.PtzController = new PtzDeviceController(conParam);

            fs.StreamClasses[ChannelStreamTypes.Primary] =
                typeof(MjpegFrameProvider7);

            fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] =
                typeof(RtspFrameProvider2);

            return fs;
        };

        host.RegisterDevType(newDevType);

        // Only a JPEG entry is registered, with just the two slots the factory fills. The
        // parameter arrays are left as the Capabilities object already holds them.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(SncC7478Guid),
                StreamFormat = VideoStreamFormats.JPEG,
                ConnectionType = NetworkConnectionTypes.RTSP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MainStreamIframeOnly
                }
            });
    }

    /// <summary>
    /// Registers the TechwinOldModelsGuid type with five alternative GUIDs, a discovery kit and a
    /// CgiPtzController2 as archive source provider. JPEG streams get
    /// HeaderStrippingCameraProvider, and every other format falls through an else to
    /// CgiCameraFrameProvider.
    /// </summary>
    private void Register_Samsung_Common(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(TechwinOldModelsGuid)
        };

        // Assigned after construction rather than in the initializer, but built the same way as in
        // Register_SNB_500x: a new kit and Regex on each call.
        newDevType.GetDiscoveryKit = () =>
        {
            var discoveryKit = new OnvifDiscoveryKit(
                                        new Regex("Techwin", RegexOptions.IgnoreCase),
                                        null,
                                        null,
                                        RegexVerificationFlags.None);

            return discoveryKit;
        };

        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.Capabilities = DevType_Capabilities.IsCamera |
                                  DevType_Capabilities.HttpAddressable |
                                  DevType_Capabilities.DeviceParamsSupport |
                                  DevType_Capabilities.ExternalNetworkPorts;

        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        newDevType.GetCameraService = (conParam, subParams) =>
        {
            // The archive source provider is created per service on the connection parameters of
            // that service.
            CameraService fs = new CameraService(conParam, subParams)
            {
                ArchiveSourceProvider = new CgiPtzController2(conParam)
            };

            // Any format that is not JPEG takes the else branch. For example, MPEG4, H264 and H265
            // all give CgiCameraFrameProvider for both main-stream slots, so a new format needs no
            // edit here.
            if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(HeaderStrippingCameraProvider);
                fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(HeaderStrippingCameraProvider);
            }
            else
            {
                fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(CgiCameraFrameProvider);
                fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(CgiCameraFrameProvider);
            }

            // The sub-stream slots follow the same JPEG/else split for subParams[1], and only when
            // the array has exactly two entries.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.JPEG)
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(HeaderStrippingCameraProvider);
                    fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(HeaderStrippingCameraProvider);
                }
                else
                {
                    fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CgiCameraFrameProvider);
                    fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(CgiCameraFrameProvider);
                }
            }

            return fs;
        };

        newDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            // Always forwards to CgiCameraFrameProvider.SetCameraSettings and reports true.
            CgiCameraFrameProvider.SetCameraSettings(conParams, subParams);

            return true;
        };

        // Extra GUIDs attached to this one device type. They are set before RegisterDevType, so
        // they are part of the registered info.
        newDevType.DeviceAlternativeGuids = new[]
        {
            new Guid(AlternativeGuidOne),
            new Guid(AlternativeGuidTwo),
            new Guid(AlternativeGuidThree),
            new Guid(AlternativeGuidFour),
            new Guid(AlternativeGuidFive)
        };

        host.RegisterDevType(newDevType);

#region JPEG
        // These HTTP entries advertise only Primary and ExtraStream, leaving out the two
        // I-frame-only slots the factory also fills.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(TechwinOldModelsGuid),
                StreamFormat = VideoStreamFormats.JPEG,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                    SupportedExtraParameters = new DeviceParameters[2],

                    SupportedDeviceParameters = new DeviceParameters[2]
                }
            });
#endregion
#region MPEG4
        // Identical to the JPEG entry apart from StreamFormat.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(TechwinOldModelsGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                    SupportedExtraParameters = new DeviceParameters[2],

                    SupportedDeviceParameters = new DeviceParameters[2]
                }
            });
#endregion
#region H264
        // Identical to the JPEG entry apart from StreamFormat.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(TechwinOldModelsGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream,

                    SupportedExtraParameters = new DeviceParameters[2],

                    SupportedDeviceParameters = new DeviceParameters[2]
                }
            }
        );
#endregion
    }

    /// <summary>
    /// Registers the WiseNetGuid type with the widest flag set here. Its service wires archive,
    /// archive source, alarm and capability providers on the connection parameters and fills the
    /// archive, IO, motion, sound and video slots. Four HTTP media entries cover JPEG, MPEG4, H264
    /// and H265, the last through MediaStreamRegistrar.RegisterIfKnownFormat.
    /// </summary>
    private void Register_WiseNet(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(WiseNetGuid),
            GetDiscoveryKit = () =>
            {
                // The first pattern is the brand caption and the second the literal SN. Both are
                // case-insensitive and unanchored, so each matches anywhere in the text it is
                // tested against.
                var discoveryKit = new OnvifDiscoveryKit(
                                            new Regex(DevType_Caption, RegexOptions.IgnoreCase),
                                            new Regex("SN", RegexOptions.IgnoreCase),
                                            null,
                                            RegexVerificationFlags.None);

                // Adds a NetworkDeviceFinder (alias of UpnpFinder) and a DefaultDeviceVerificator
                // (alias of MatchingVerificator) to the kit.
                discoveryKit.AddTools(new NetworkDeviceFinder(), new DefaultDeviceVerificator());
                // Fixed authentication information is attached to every kit this factory builds.
                discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");

                return discoveryKit;
            }
        };

        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.DevTypeBrandName = DevType_Caption;
        // Playback speeds come from ArchiveStream3, an alias of ArchivePlaybackStream2. That is
        // the same type stored in the PrimaryArchive slot below, so the advertised speeds and the
        // playing class stay tied to one type.
        newDevType.ArchivePlaybackSpeeds = ArchiveStream3.SupportedSpeeds;
        newDevType.Capabilities = DevType_Capabilities.IsCamera |
                                  DevType_Capabilities.DeviceParamsSupport |
                                  DevType_Capabilities.Ptz |
                                  DevType_Capabilities.Archive |
                                  DevType_Capabilities.HttpAddressable |
                                  DevType_Capabilities.MotionDetection |
                                  DevType_Capabilities.ExternalNetworkPorts |
                                  DevType_Capabilities.DigitalOutputs |
                                  DevType_Capabilities.OutputSound;
        // The OutputSound flag above goes with this codec and with the sound port descriptor added
        // below.
        newDevType.SupportedOutputSoundCodec = new G711UOutputSoundCodec(800);
        newDevType.StorageType = DeviceStorageType.OnDevice;
        // The list holds the default port descriptor first, then the shared
        // SoundTransmitPortDescriptor.
        newDevType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, SoundTransmitPortDescriptor };

        newDevType.GetCameraService = (conParam, subParams) =>
        {
            // All four providers are built per service from the same connection parameters.
            // MotionEventSource2 aliases CameraStreaming.CameraArchive and SensorEventSource
            // aliases AlarmOutputsController.
            CameraService fs = new CameraService(conParam, subParams)
            {
                ArchiveProvider = new MotionEventSource2(conParam),
                ArchiveSourceProvider = new CgiPtzController2(conParam),
                AlarmSource = new SensorEventSource(conParam),
                CapabilitiesSource = new ProfileCapabilityReader(conParam)
            };

            // The PrimaryArchive, IO, MdStream and Sound slots are filled regardless of subParams.
            // The MdStream alias resolves to a detection sub-stream type in another namespace, and
            // SecondaryStream aliases WiseNetStreamSource.
            fs.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStream3);
            fs.StreamClasses[ChannelStreamTypes.IO] = typeof(Samsung_WiseNet_AlarmSubStream);
            fs.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Samsung_WiseNet_DetectionSubStream);
            fs.StreamClasses[ChannelStreamTypes.Sound] = typeof(SecondaryStream);
            // The video slots use AudioStreamProvider2 whatever the format, so subParams is
            // checked only for its length.
            fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(AudioStreamProvider2);
            fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(AudioStreamProvider2);

            // Exactly two settings entries add ExtraStream and SubStreamIframeOnly; any other
            // count leaves them unset.
            if (subParams.Length == 2)
            {
                fs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AudioStreamProvider2);
                fs.StreamClasses[ChannelStreamTypes.SubStreamIframeOnly] = typeof(AudioStreamProvider2);
            }

            return fs;
        };

        host.RegisterDevType(newDevType);

        // The JPEG and H264 masks include PrimaryArchive along with the sound, motion and IO
        // slots.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(WiseNetGuid),
                StreamFormat = VideoStreamFormats.JPEG,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly |
                                           ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream |
                                           ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive,

                    SupportedExtraParameters = new[]
                    {
                        DeviceParameters.Resolution,
                        DeviceParameters.Resolution
                    }
                }
            });

        // Same as the JPEG entry except that PrimaryArchive is not in the mask.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(WiseNetGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly |
                                           ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream |
                                           ChannelStreamTypes.IO,

                    SupportedExtraParameters = new[]
                    {
                        DeviceParameters.Resolution,
                        DeviceParameters.Resolution
                    }
                }
            });

        // H264 entry with the same mask and parameters as the JPEG entry.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(WiseNetGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly |
                                           ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream |
                                           ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive,

                    SupportedExtraParameters = new[]
                    {
                        DeviceParameters.Resolution,
                        DeviceParameters.Resolution
                    }
                }
            });

        // H265 goes through MediaStreamRegistrar.RegisterIfKnownFormat with the host instead of a
        // direct host.RegisterMediaStreamInfo call. Its info matches the H264 entry apart from
        // StreamFormat.
        MediaStreamRegistrar.RegisterIfKnownFormat(host,
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(WiseNetGuid),
                StreamFormat = VideoStreamFormats.H265,
                ConnectionType = NetworkConnectionTypes.HTTP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                           ChannelStreamTypes.MainStreamIframeOnly | ChannelStreamTypes.SubStreamIframeOnly |
                                           ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream |
                                           ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive,

                    SupportedExtraParameters = new[]
                    {
                        DeviceParameters.Resolution,
                        DeviceParameters.Resolution
                    }
                }
            });
    }


    /// <summary>
    /// Registers the Snc550Guid type as a camera with no other flags, a discovery kit matching the
    /// brand caption, and a single JPEG entry over TCP/IP. Only the main-stream slots are filled,
    /// both with SingleFormatCameraHandler, an alias of CgiCameraFrameProvider.
    /// </summary>
    private void Register_SNC_550(IPluginHost host)
    {
        DevType_RegInfo newDevType = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new OnvifDiscoveryKit(
                                            new Regex(DevType_Caption, RegexOptions.IgnoreCase),
                                            null,
                                            null,
                                            RegexVerificationFlags.None);

                return discoveryKit;
            },
            DeviceTypeGuid = new Guid(Snc550Guid)
        };

        // The ModelNames lookup below runs after the object initializer, so DeviceTypeGuid is
        // already set even though it is listed last there.
        newDevType.DevTypeBrandName = DevType_Caption;
        newDevType.DevTypeModelName = ModelNames[newDevType.DeviceTypeGuid];
        newDevType.Capabilities = DevType_Capabilities.IsCamera;

        newDevType.GetCameraService = (conParam, subParams) =>
        {
            // subParams is not read, so the service is the same for any stream settings, including
            // an empty array.
            CameraService fs = new CameraService(conParam, subParams);

            fs.StreamClasses[ChannelStreamTypes.Primary] = typeof(SingleFormatCameraHandler);
            fs.StreamClasses[ChannelStreamTypes.MainStreamIframeOnly] = typeof(SingleFormatCameraHandler);
            return fs;
        };

        // Only JPEG settings are forwarded; other formats are ignored and true is still returned.
        // JPEG is also the only format registered for this type below.
        newDevType.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.JPEG)
                SingleFormatCameraHandler.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(newDevType);

        // Advertises only the two slots the factory fills, with two default-valued entries in each
        // parameter array.
        host.RegisterMediaStreamInfo(
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(Snc550Guid),
                StreamFormat = VideoStreamFormats.JPEG,
                ConnectionType = NetworkConnectionTypes.TCP_IP,
                Capabilities =
                {
                    SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MainStreamIframeOnly,

                    SupportedExtraParameters = new DeviceParameters[2],

                    SupportedDeviceParameters = new DeviceParameters[2]
                }
            });

    }
}
