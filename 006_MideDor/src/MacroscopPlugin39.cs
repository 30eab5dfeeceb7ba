/*
 * Registers four camera device types with the plugin host. Each one gets a fixed GUID, a model
 * name, the brand, capabilities, external ports, optionally a discovery kit, and a factory that
 * maps channel stream types to stream classes. The static constructor fills ModelNames and
 * registers every model with DeviceTypeRegistry before Initialize can run. Each Init_ method then
 * reads its model name from that dictionary by GUID. Initialize calls the four Init_ methods in a
 * fixed order, and each one registers its device type first and then one or more media stream
 * formats under the same GUID. The aliases below bind local names to the stream, finder,
 * verificator and controller classes used by the factories.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Discovery;
using KENO_KN_BE_CE_DExxxxxx_AlarmSubStream = CameraStreaming.InputAlarmSubStream;
using Gardalor.Config;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;
// A Beward clone: its drivers are the built Beward/Garvolix ones (README).
using DefaultVideoStream = RtspStreamProviderPrimary;
using RawTcpVideoStream = CameraFrameProvider;
using ArchiveStream2 = AudioTransmitStream2;
using BroadcastDeviceFinder4 = BewardDeviceFinder;
using KenoRegexVerificator = RegexVerificator;
using SmartSeriesVideoStream = GarvolixLiveSubStream;
using SecondarySubStream = GarvolixAudioStream;
using GarvolixSeriesConnectionHandler = CameraStreaming.CameraAlarmOutputController;

public class MacroscopPlugin39 : Gardalor.IPlugin
{
    /// <summary>
    /// Serves as both the external and internal port of SoundTransmitPort, and it is the port
    /// passed to every output sound codec below, so changing it moves all of them together.
    /// </summary>
    private const int SoundPortNumber = 8000;

    /// <summary>
    /// Within this class only the Smart Series registration lists this descriptor among its
    /// external ports.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor SoundTransmitPort = new ExternalNetworkPortDescriptor(SoundPortNumber, SoundPortNumber, "SoundTransmitPortName", "SoundTransmitPortComment", NetworkPortType.Main, ProtocolType.Tcp);

    /// <summary>
    /// These patterns are unanchored and case-insensitive, so each matches anywhere in the tested
    /// text; this one matches any name that merely contains the word.
    /// </summary>
    private static readonly Regex KENO_DevName = new Regex("keno", RegexOptions.IgnoreCase);
    /// <summary>
    /// \w stands for one word character, so the pattern accepts KN- followed by any single letter,
    /// digit or underscore and then E4, in any case.
    /// </summary>
    private static readonly Regex KN_CE_201V2812_DevName = new Regex(@"KN-\wE4", RegexOptions.IgnoreCase);
    /// <summary>
    /// Built from the brand constant, so it matches the brand text anywhere in a name, ignoring
    /// case; the BE/CE/DE verificator uses it together with HttpAuthServer.
    /// </summary>
    private static readonly Regex KN_PVN1BR_DevName = new Regex(KENO_Brand, RegexOptions.IgnoreCase);
    /// <summary>
    /// Case-insensitive and culture-invariant; it is the second pattern given to
    /// PriorityDeviceVerificator.
    /// </summary>
    private static readonly Regex HttpAuthServer = new Regex(@"IPC", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// This descriptor and the one below it, ports 5050 and 5052, appear only in the external port
    /// list of the KnBeCeDeGuid device type.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor KN_PVN1BR_AuthPort = new ExternalNetworkPortDescriptor(5050, 5050, "WapaAuthPortName", "WapaAuthPortComment", NetworkPortType.Main, ProtocolType.Tcp);
    private static readonly ExternalNetworkPortDescriptor KN_PVN1BR_DetectionPort = new ExternalNetworkPortDescriptor(5052, 5052, "DetectionPortName", "DetectionPortComment", NetworkPortType.Main, ProtocolType.Tcp);

    //KN-BE42F202C1, KN-CE42F202R12, KN-DE427202V16 and so on
    public const string KnBeCeDeGuid = "DAEBB355-CCAB-4723-924E-AEFC41DC375D";

    //KN-CE201V2812
    public const string KnCe201Guid = "8EA78648-C0B8-4A23-A1D0-35915E651FCA";

    //KN-PVN1BR
    public const string KnPvnGuid = "782CF5C6-52D9-495A-96F8-D39DDEB6D21A";

    /// <summary>
    /// Device type for the model group that ModelNames shows as Smart Series.
    /// </summary>
    public const string SmartSeriesGuid = "60D93E99-1CDF-4FC3-81BF-793603F3E543";

    /// <summary>
    /// Used as the plugin Name, as the brand of every device type, and as the regex pattern of
    /// KN_PVN1BR_DevName; because it is a const, it is already available while static fields
    /// initialize.
    /// </summary>
    public const string KENO_Brand = "KENO";

    /// <summary>
    /// Filled once in the static constructor, but it is a public non-readonly field, so code that
    /// replaces it or edits its entries changes what later Init_ lookups find.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Builds a new Guid on every call but always from the same text, so the plugin identity never
    /// changes.
    /// </summary>
    public Guid Id { get { return new Guid("2300E39C-EE32-4459-8AAA-76754F7EA980"); } }
    public string Name { get { return KENO_Brand; } }
    public string Vendor { get { return "Macroscop"; } }

    /// <summary>
    /// The four registrations are independent, but they run in sequence: an exception in one, such
    /// as a missing ModelNames entry, stops the ones after it.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        Init_KN_BE_CE_DExxxxxx_Device(host);
        Init_KN_CE_201V2812_Device(host);
        Init_KN_PVN1BR_Device(host);
        Init_Smart_Series_Device(host);
    }

    /// <summary>
    /// Registers the BE/CE/DE model group: discovery through DefaultDeviceFinder checked by
    /// PriorityDeviceVerificator, RTSP streams in MJPEG and H264, and JPEG only if
    /// MediaStreamRegistrar accepts it.
    /// </summary>
    private static void Init_KN_BE_CE_DExxxxxx_Device(Gardalor.IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(KnBeCeDeGuid),
            GetDiscoveryKit = () =>
            {
                // The kit is built anew each time the host calls GetDiscoveryKit, so no finder or
                // verificator state carries over between calls.
                var discoveryKit = new DiscoveryKit();
                var devFinder = new DefaultDeviceFinder();
                var verificator = new PriorityDeviceVerificator(KenoPriority.Keno, KN_PVN1BR_DevName, HttpAuthServer, RegexVerificationFlags.None);

                // AddTools takes the finder and verificator as one pair; the Smart Series kit
                // calls it twice with one shared verificator.
                discoveryKit.AddTools(devFinder, verificator);
                discoveryKit.AuthInformation = new NetworkCredential("admin", "");
                return discoveryKit;
            }
        };
        // Set after the initializer because it needs DeviceTypeGuid; the Dictionary indexer throws
        // KeyNotFoundException if that GUID is not in ModelNames.
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = KENO_Brand;
        devTypeRegInfo.Capabilities = DevType_Capabilities.ManualFocus | DevType_Capabilities.Zoom | DevType_Capabilities.PresetsSupport | DevType_Capabilities.DigitalInputs;
        // Uses SoundPortNumber with 320 as the second argument, while the other device types pass
        // 316 and 327.
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(SoundPortNumber, 320);
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            KN_PVN1BR_AuthPort,
            KN_PVN1BR_DetectionPort
        };
        // Factory the host calls with connection parameters and sub-stream parameters; conParam
        // also builds the PTZ controller, and the length of subParams decides whether the second
        // stream pair is mapped.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService(conParam, subParams);
                service.PtzController = new PresetNamesProvider(conParam);
                service.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(ArchiveStream2);
                // IO and motion-detection channels share one alarm stream class, just as primary
                // video and audio share DefaultVideoStream.
                service.StreamClasses[ChannelStreamTypes.IO] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
                service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(DefaultVideoStream);
                service.StreamClasses[ChannelStreamTypes.Audio] = typeof(DefaultVideoStream);

                // Only exactly two sub-parameters add ExtraStream and SoundAltStream; with one
                // entry, or any other count, the service keeps only the mappings set above.
                if (subParams.Length == 2)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DefaultVideoStream);
                    service.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(DefaultVideoStream);
                }

                return service;
            };

        // The device type is registered before its media streams, which refer to it by the same
        // GUID.
        host.RegisterDevType(devTypeRegInfo);

        // Three RTSP formats are offered for the same GUID, and each advertises all stream types.
        var MFormatMediaStreamRegInfo = KN_BE_CE_DExxxxxx_CreateMediaStreamRegInfo(VideoStreamFormats.MJPEG);
        host.RegisterMediaStreamInfo(MFormatMediaStreamRegInfo);

        var PFormatMediaStreamRegInfo = KN_BE_CE_DExxxxxx_CreateMediaStreamRegInfo(VideoStreamFormats.H264);
        host.RegisterMediaStreamInfo(PFormatMediaStreamRegInfo);

        var JFormatMediaStreamRegInfo = KN_BE_CE_DExxxxxx_CreateMediaStreamRegInfo(VideoStreamFormats.JPEG);
        // JPEG goes through MediaStreamRegistrar.RegisterIfKnownFormat rather than
        // host.RegisterMediaStreamInfo, so whether it is registered depends on that helper.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, JFormatMediaStreamRegInfo);
    }

    /// <summary>
    /// Builds an RTSP entry for KnBeCeDeGuid in the given format with ChannelStreamTypes.All;
    /// CreateMediaStreamRegInfo does the same for SmartSeriesGuid.
    /// </summary>
    private static MediaStream_RegInfo KN_BE_CE_DExxxxxx_CreateMediaStreamRegInfo(VideoStreamFormats videoStreamFormats)
    {
        var mediaStreamRegInfo = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(KnBeCeDeGuid), StreamFormat = videoStreamFormats, ConnectionType = NetworkConnectionTypes.RTSP };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        return mediaStreamRegInfo;
    }

    /// <summary>
    /// An instance method because it lists the instance field BewardBSeriesDataPort; it sets no
    /// discovery kit and registers only MJPEG over TCP.
    /// </summary>
    private void Init_KN_CE_201V2812_Device(Gardalor.IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(KnCe201Guid) };
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = KENO_Brand;
        devTypeRegInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.Zoom | DevType_Capabilities.PresetsSupport;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        { 
            NetworkPortCatalog.DefaultPortDescriptor,
            BewardBSeriesDataPort
        };
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService(conParam, subParams);
                // Primary and extra streams both use the raw TCP frame provider, which fits the
                // Tcp connection type registered below.
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(RawTcpVideoStream);
                if (subParams.Length == 2)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RawTcpVideoStream);
                }
                return service;
            };

        host.RegisterDevType(devTypeRegInfo);

        var MFormatMediaStreamRegInfo = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(KnCe201Guid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Tcp };
        // Limited to Primary and ExtraStream, the only two stream types this factory maps.
        MFormatMediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(MFormatMediaStreamRegInfo);
    }

    /// <summary>
    /// Discovery here is a single KenoDeviceFinder with fixed credentials, with no verificator
    /// pairing.
    /// </summary>
    private void Init_KN_PVN1BR_Device(Gardalor.IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(KnPvnGuid) };
        devTypeRegInfo.GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new KenoDeviceFinder(), new NetworkCredential("admin", "123456"));
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = KENO_Brand;
        // Of the four types, only this one declares SoundOutputSupported, and its codec is G.711
        // mu-law where the others use A-law.
        devTypeRegInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.Zoom | DevType_Capabilities.PresetsSupport | DevType_Capabilities.SoundOutputSupported;
        devTypeRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(SoundPortNumber, 316);
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        { 
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService(conParam, subParams);
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(DefaultVideoStream);
                service.StreamClasses[ChannelStreamTypes.Audio] = typeof(DefaultVideoStream);
                // IO, AudioDirect and MdStream each get a separate class here, unlike the BE/CE/DE
                // type, which maps IO and MdStream to one alarm class.
                service.StreamClasses[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
                service.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(AudioBackChannelStream);
                service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DoorPhoneStream);

                if (subParams.Length == 2)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DefaultVideoStream);
                    service.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(DefaultVideoStream);
                }

                return service;
            };

        host.RegisterDevType(devTypeRegInfo);
        
        // MJPEG and JPEG are both registered directly over RTSP, without the RegisterIfKnownFormat
        // check, and this type has no H264 entry.
        var MFormatMediaStreamRegInfo = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(KnPvnGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.RTSP };
        MFormatMediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        host.RegisterMediaStreamInfo(MFormatMediaStreamRegInfo);

        var JFormatMediaStreamRegInfo = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(KnPvnGuid), StreamFormat = VideoStreamFormats.JPEG, ConnectionType = NetworkConnectionTypes.RTSP };
        JFormatMediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        host.RegisterMediaStreamInfo(JFormatMediaStreamRegInfo);
    }

    /// <summary>
    /// Smart Series counterpart of KN_BE_CE_DExxxxxx_CreateMediaStreamRegInfo, fixed to
    /// SmartSeriesGuid.
    /// </summary>
    private static MediaStream_RegInfo CreateMediaStreamRegInfo(VideoStreamFormats videoStreamFormats)
    {
        var mediaStreamRegInfo = new MediaStream_RegInfo { DeviceTypeGuid = new Guid(SmartSeriesGuid), StreamFormat = videoStreamFormats, ConnectionType = NetworkConnectionTypes.RTSP };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.All;
        return mediaStreamRegInfo;
    }

    /// <summary>
    /// Discovery combines a broadcast finder and an ONVIF finder under one set of credentials.
    /// </summary>
    private void Init_Smart_Series_Device(Gardalor.IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(SmartSeriesGuid),
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new DiscoveryKit();
                var broadcastFinder = new BroadcastDeviceFinder4();
                var onvifFinder = new OnvifDeviceFinder();
                // One verificator instance serves both finders, so results from either are matched
                // against KENO_DevName and KN_CE_201V2812_DevName.
                var verificator = new KenoRegexVerificator(KENO_DevName, KN_CE_201V2812_DevName, RegexVerificationFlags.None);

                discoveryKit.AddTools(broadcastFinder, verificator);
                discoveryKit.AddTools(onvifFinder, verificator);
                discoveryKit.AuthInformation = new NetworkCredential("admin", "123456");
                return discoveryKit;
            }
        };
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = KENO_Brand;
        devTypeRegInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.Zoom | DevType_Capabilities.PresetsSupport | DevType_Capabilities.AudioIn;
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(SoundPortNumber, 327);
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            SoundTransmitPort
        };
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService(conParam, subParams);

                // Digital outputs come from a controller built from the same connection
                // parameters; no other device type in this class sets DigitalOutputs.
                service.DigitalOutputs = new GarvolixSeriesConnectionHandler(conParam);

                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(SmartSeriesVideoStream);
                service.StreamClasses[ChannelStreamTypes.Audio] = typeof(SmartSeriesVideoStream);
                service.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(SecondarySubStream);
                // IO and motion detection both use OnvifLiveStream, while video and audio use the
                // live sub-stream class.
                service.StreamClasses[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
                service.StreamClasses[ChannelStreamTypes.MdStream] = typeof(OnvifLiveStream);

                if (subParams.Length == 2)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SmartSeriesVideoStream);
                    service.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(SmartSeriesVideoStream);
                }

                return service;
            };

        host.RegisterDevType(devTypeRegInfo);

        var MFormatMediaStreamRegInfo = CreateMediaStreamRegInfo(VideoStreamFormats.MJPEG);
        host.RegisterMediaStreamInfo(MFormatMediaStreamRegInfo);

        var PFormatMediaStreamRegInfo = CreateMediaStreamRegInfo(VideoStreamFormats.H264);
        host.RegisterMediaStreamInfo(PFormatMediaStreamRegInfo);

        var JFormatMediaStreamRegInfo = CreateMediaStreamRegInfo(VideoStreamFormats.JPEG);
        // As with the BE/CE/DE type, the JPEG entry depends on RegisterIfKnownFormat.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, JFormatMediaStreamRegInfo);
    }

    /// <summary>
    /// Runs once, after the static field initializers and before Initialize or any static member is
    /// used, so ModelNames is complete for every Init_ method. Dictionary.Add throws on a duplicate
    /// key, so the four GUID constants must stay distinct.
    /// </summary>
    static MacroscopPlugin39()
    {
       ModelNames = new Dictionary<Guid, string>();

       ModelNames.Add(new Guid(KnBeCeDeGuid), "KN-(BE,CE,DE)xxx(C,F,V)xxx");
       ModelNames.Add(new Guid(KnCe201Guid), "KN-CE201V2812");
       ModelNames.Add(new Guid(KnPvnGuid), "KN-PVN1BR");
       ModelNames.Add(new Guid(SmartSeriesGuid), "Smart Series");

       // Each model is also published to DeviceTypeRegistry with its display name; the loop only
       // reads values, so enumerating Keys is allowed.
       foreach (var devTypeId in ModelNames.Keys)
       {
           DeviceTypeRegistry.RegisterModel(devTypeId, ModelNames[devTypeId]);
       }
    }

    //Beward camera
    private readonly ExternalNetworkPortDescriptor BewardBSeriesDataPort = new ExternalNetworkPortDescriptor(8000, 8000, "BewardBSeriesDataPortName", "BewardBSeriesDataPortComment", NetworkPortType.Main, ProtocolType.Tcp);
}
