/*
 * Registers four device types with the plugin host in Initialize, each keyed by one of the GUID
 * constants. The static constructor fills DeviceModelNames and records each model in
 * DeviceTypeRegistry first; every registration method then indexes that table by its GUID, so all
 * four keys must be there. Each method builds a DevType_RegInfo holding capabilities, port
 * descriptors and a GetCameraService delegate that maps stream types to stream classes. It
 * registers that, then registers one media stream record per video format under the same GUID.
 * Three of the four also attach an ONVIF discovery kit with regex-based verification.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MideDor.DevCon.OMNY.OmnyCam.Detection;
using Omny_M54E_AlarmSubStream = MideDor.DevCon.OMNY.OmnyCam.Detection.OmnyDetectionSubStream;
using MideDor.DevCon.AxyCam.Models.Alarm;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Security.Authentication;
using Gardalor;
using Gardalor.Config;
using Gardalor.DevTypeProcessing;
using Gardalor.Diagnostics.LogAndDiagEnums;
using Gardalor.IpDevices;
using Gardalor.IpDevices.AudioInput;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.InputSoundCodecs;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;
using Gardalor.Utils.BetterNetRequestSending;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class MacroscopPlugin22 : IPlugin
{
    #region constants and statics

    /// <summary>
    /// Each of these four GUID strings identifies one device type. Each is parsed with new Guid
    /// both in the static constructor, as a DeviceModelNames key, and in its registration method,
    /// so both parses yield the same key.
    /// </summary>
    public const String c_OmnyProString = "F6499AD4-E613-4866-8D12-C607ADBD3CE4";
    public const String BaseDeviceTypeGuid = "94575DB0-19EE-468B-B2D0-7CCE6B8988B9";
    public const String NvrDeviceTypeGuid = "ED891F1B-D7EA-4ABF-A694-5AFA8EF385E6";
    public const String ProV1DeviceTypeGuid = "5CD16538-1EB9-47F8-8E91-C98FE1F03839";

    /// <summary>
    /// Used as the brand name of every registered type, as the plugin Name, and as a
    /// case-insensitive pattern in both discovery kits.
    /// </summary>
    public const String BrandNameString = "OMNY";

    /// <summary>
    /// Maps each device-type GUID to its model name. It is filled once by the static constructor
    /// and read by every registration method through the indexer, which throws KeyNotFoundException
    /// for a GUID not in the table.
    /// </summary>
    public static Dictionary<Guid, String> DeviceModelNames;

    #region Ext. network Port descriptors

    /// <summary>
    /// TCP port descriptor built once when the type loads and added only by the Pro registration,
    /// next to the default descriptor; the service port name is passed as both of its first two
    /// arguments.
    /// </summary>
    static readonly ExternalNetworkPortDescriptor g_ControlExtNetworkPortDescriptor = new ExternalNetworkPortDescriptor(
        CommonPortNames.OmnyServicePort,
        CommonPortNames.OmnyServicePort,
        "OmnyControlPortName",
        "OmnyControlPortComment",
        NetworkPortType.Tcp,
        ProtocolType.Tcp);

    #endregion

    #endregion

    #region DISCOVERY

    /// <summary>
    /// Builds a fresh kit on each call with a fixed network credential and two tools: an ONVIF
    /// finder, and a verificator given a case-insensitive "NAG" pattern, then the brand pattern,
    /// with the Last flag. The Basic and Pro types both use it as GetDiscoveryKit.
    /// </summary>
    private static DiscoveryKit _Discovery_GetDiscoveryKit()
    {
            DiscoveryKit ret = new DiscoveryKit();

            ret.AuthInformation = new NetworkCredential("admin", "admin");

            ret.AddTools
            (
                new OnvifDeviceFinder(),
                new OnvifDeviceVerificator(
                new Regex("NAG", RegexOptions.IgnoreCase),
                new Regex(BrandNameString, RegexOptions.IgnoreCase),
                RegexVerificationFlags.Last)
            );

            return ret;
    }

    /// <summary>
    /// Same layout as the camera kit, but the verificator patterns are the brand name first and
    /// "OMNY_NVR" second, again with the Last flag. Only the NVR type uses it, and the credential
    /// is set through an object initializer.
    /// </summary>
    private static DiscoveryKit _Discovery_GetDiscoveryKit_ForNvr()
    {
        var ret = new DiscoveryKit{AuthInformation = new NetworkCredential("admin", "admin")};

        ret.AddTools
        (
            new OnvifDeviceFinder(),
            new OnvifDeviceVerificator(new Regex(BrandNameString, RegexOptions.IgnoreCase), new Regex("OMNY_NVR", RegexOptions.IgnoreCase), RegexVerificationFlags.Last)
        );

        return ret;
    }
    #endregion

    #region Register

    /// <summary>
    /// Registers the Pro v1 type, the only one of the four that sets no GetDiscoveryKit. Its camera
    /// service is also the only one that creates a PTZ controller and an auxiliary feature
    /// provider.
    /// </summary>
    void _RegisterForOmnyProV1(IPluginHost pluginHost)
    {
            Guid DevTypeGuid = new Guid(ProV1DeviceTypeGuid);
            DevType_RegInfo devTypeRegInfo = new DevType_RegInfo() { DeviceTypeGuid = DevTypeGuid };

            // Throws KeyNotFoundException if the static constructor did not add this GUID, and
            // then nothing below gets registered.
            devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
            devTypeRegInfo.DevTypeBrandName = BrandNameString;

            devTypeRegInfo.Capabilities = DevType_Capabilities.MJPEG
                                          | DevType_Capabilities.None
                                          | DevType_Capabilities.DigitalInputs
                                          | DevType_Capabilities.MotionDetection;

            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

            // Each call creates a new CameraService together with new PTZ and auxiliary objects
            // for the given connection, so services built by separate calls share none of them.
            devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParams, SubStreamParameters[] subStreamsParams)
            {
                var camService = new CameraService(conParams, subStreamsParams);

                camService.Ptz = new PtzController(conParams);
                camService.AuxiliaryFeatures = new AuxiliaryFeatureProvider(conParams);

                camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamClient5);

                // Omny_M54E_AlarmSubStream is an alias for OmnyDetectionSubStream, so this type
                // uses the same event and IO stream class as the Pro type.
                camService.StreamClasses[ChannelStreamTypes.Event] = typeof(Omny_M54E_AlarmSubStream);
                camService.StreamClasses[ChannelStreamTypes.IO] = typeof(Omny_M54E_AlarmSubStream);

                // The extra stream is mapped only when exactly two sub-stream parameter sets are
                // passed. With one set, or with three, only the primary, event and IO classes are
                // mapped.
                if (subStreamsParams.Length == 2)
                {
                    camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamClient5);
                }

                return camService;
            };

            pluginHost.RegisterDevType(devTypeRegInfo);


            // Three media stream records follow, for H.264, MJPEG and H.265, each claiming the
            // same four stream types. The device type is already registered, and DeviceTypeGuid
            // ties each record to it.
            MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo()
                                                     {
                                                             DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                                             StreamFormat = VideoStreamFormats.H264,
                                                             ConnectionType = NetworkConnectionTypes.IP,
                                                             Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                                                     };
            pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);

            mediaStreamRegInfo = new MediaStream_RegInfo()
                                 {
                                         DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                         StreamFormat = VideoStreamFormats.MJPEG,
                                         ConnectionType = NetworkConnectionTypes.IP,
                                         Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                                 };
            pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);

            mediaStreamRegInfo = new MediaStream_RegInfo()
                                 {
                                         DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                         StreamFormat = VideoStreamFormats.H265,
                                         ConnectionType = NetworkConnectionTypes.IP,
                                         Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                                 };
            // This H.265 record goes to MediaStreamRegistrar.RegisterIfKnownFormat instead of
            // straight to the host, as it does in the Pro and NVR methods.
            MediaStreamRegistrar.RegisterIfKnownFormat(pluginHost, mediaStreamRegInfo);
    }

    /// <summary>
    /// Registers the NVR type with the NVR discovery kit. Its combined capability value is
    /// MotionDetection alone, and it registers only H.264 and H.265 records.
    /// </summary>
    void _RegisterForOmnyNVR(IPluginHost pluginHost)
    {
            Guid DevTypeGuid = new Guid(NvrDeviceTypeGuid);
            DevType_RegInfo devTypeRegInfo = new DevType_RegInfo() { DeviceTypeGuid = DevTypeGuid };

            devTypeRegInfo.DevTypeBrandName = BrandNameString;
            devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
            devTypeRegInfo.GetDiscoveryKit = _Discovery_GetDiscoveryKit_ForNvr;

            devTypeRegInfo.Capabilities = DevType_Capabilities.None
                                          | DevType_Capabilities.None
                                          | DevType_Capabilities.None
                                          | DevType_Capabilities.MotionDetection;
            

            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

            // Plain RTSP clients serve the primary and primary-secondary streams. With exactly two
            // sub-stream parameter sets, the extra and extra-archive streams are mapped as well,
            // and no event or IO class is set.
            devTypeRegInfo.GetCameraService = delegate(ConnectionParameters connectionParams, SubStreamParameters[] subStreamParams)
            {
                var camService = new CameraService(connectionParams, subStreamParams);

                camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamClient5);
                camService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamClient5);

                if (subStreamParams.Length == 2)
                {
                    camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamClient5);
                    camService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamClient5);
                }

                return camService;
            };

            pluginHost.RegisterDevType(devTypeRegInfo);


            // The four stream types listed are exactly the ones this type's delegate can map.
            MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo()
                                                     {
                                                             DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                                             StreamFormat = VideoStreamFormats.H264,
                                                             ConnectionType = NetworkConnectionTypes.IP,
                                                             Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream },
                                                     };

            pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);

            mediaStreamRegInfo = new MediaStream_RegInfo()
                                 {
                                         DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                         StreamFormat = VideoStreamFormats.H265,
                                         ConnectionType = NetworkConnectionTypes.IP,
                                         Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream },
                                 };
            MediaStreamRegistrar.RegisterIfKnownFormat(pluginHost, mediaStreamRegInfo);
    }

    /// <summary>
    /// Registers the Basic type, the only static registration method and the only type with archive
    /// support. That support covers the Archive capability, on-device storage, a playback-speed
    /// list, an archive fragment provider and a PrimaryArchive stream class.
    /// </summary>
    static void _RegisterDevTypeBasic(IPluginHost pluginHost)
    {
        #region Basic

        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo() { DeviceTypeGuid = new Guid(BaseDeviceTypeGuid) };

        devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandNameString;
        devTypeRegInfo.GetDiscoveryKit = _Discovery_GetDiscoveryKit;

        devTypeRegInfo.Capabilities = DevType_Capabilities.MJPEG
                                      | DevType_Capabilities.None
                                      | DevType_Capabilities.MotionDetection
                                      | DevType_Capabilities.Archive;

        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        // Normal speed is the only playback rate offered.
        devTypeRegInfo.ArchivePlaybackSpeeds = new Double[] { 1.0 };

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        // A fixed G.711 µ-law codec object, whereas the Pro type detects its codec per connection.
        devTypeRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(1024);

        devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                          {
                                              var camService = new CameraService(conParam, subParams);

                                              camService.PlaybackPortStreamingDelegates = new ArchiveFragmentProvider7(conParam);

                                              camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspLiveStream2);
                                              camService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspLiveStream2);

                                              camService.StreamClasses[ChannelStreamTypes.IO] = typeof(AxyCamAdSeriesAlarmSubStream);

                                              camService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(BvtLiveStream);

                                              camService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(Gardalor.IpDevices.ArchivePlaybackStream3);

                                              // As in the other types, the extra and extra-archive
                                              // streams are mapped only for exactly two parameter
                                              // sets.
                                              if (subParams.Length == 2)
                                              {
                                                  camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspLiveStream2);
                                                  camService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspLiveStream2);
                                              }

                                              return camService;
                                          };

        pluginHost.RegisterDevType(devTypeRegInfo);


        // MJPEG claims only the primary and extra streams. H.264 claims seven types,
        // PrimaryArchive included, and H.265 claims the same set without PrimaryArchive.
        MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo()
                                                 {
                                                         DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                                         StreamFormat = VideoStreamFormats.MJPEG,
                                                         ConnectionType = NetworkConnectionTypes.IP,
                                                         Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream },
                                                 };
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);

        mediaStreamRegInfo = new MediaStream_RegInfo()
                             {
                                     DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                     StreamFormat = VideoStreamFormats.H264,
                                     ConnectionType = NetworkConnectionTypes.IP,
                                     Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive },
                             };
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
            
        mediaStreamRegInfo = new MediaStream_RegInfo()
                             {
                                     DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                     StreamFormat = VideoStreamFormats.H265,
                                     ConnectionType = NetworkConnectionTypes.IP,
                                     Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO },
                             };
        // Here the H.265 record is registered on the host directly, unlike in the other three
        // methods.
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
        #endregion
    }

    /// <summary>
    /// Registers the Pro type, the only one with the OutputSound capability and the extra control
    /// port, and the only one whose output codec is found per connection.
    /// </summary>
    private void _RegisterDevTypeForOmnyPro(IPluginHost pluginHost)
    {
        #region For Omny PRO

        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo() { DeviceTypeGuid = new Guid(c_OmnyProString) };

        devTypeRegInfo.DevTypeModelName = DeviceModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandNameString;

        devTypeRegInfo.GetDiscoveryKit = _Discovery_GetDiscoveryKit;

        devTypeRegInfo.Capabilities = DevType_Capabilities.MJPEG
                                      | DevType_Capabilities.None
                                      | DevType_Capabilities.DigitalInputs
                                      | DevType_Capabilities.OutputSound
                                      | DevType_Capabilities.MotionDetection;

        devTypeRegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();

        // Each call makes a new AudioDecoderFactory for the given connection and asks it to detect
        // the codec, so the result can differ from device to device.
        devTypeRegInfo.GetOutputSoundCodec = delegate(ConnectionParameters conParam)
                                          {
                                              return new AudioDecoderFactory(conParam).DetectOutputSoundCodec();
                                          };

        // The default port, plus the TCP control port declared at the top of the class.
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, g_ControlExtNetworkPortDescriptor };

        devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                          {
                                              var camService = new CameraService(conParam, subParams);

                                              // The Event, IO and AudioDirect types all map to
                                              // OmnyDetectionSubStream, while the primary and
                                              // primary-secondary types use RtspAudioStream.
                                              camService.StreamClasses[ChannelStreamTypes.Event] = typeof(OmnyDetectionSubStream);
                                              camService.StreamClasses[ChannelStreamTypes.IO] = typeof(OmnyDetectionSubStream);

                                              camService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspAudioStream);
                                              camService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspAudioStream);

                                              camService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(OmnyDetectionSubStream);

                                              if (subParams.Length == 2)
                                              {
                                                  camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspAudioStream);
                                                  camService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspAudioStream);
                                              }

                                              return camService;
                                          };

        pluginHost.RegisterDevType(devTypeRegInfo);


        // All three formats claim the same seven stream types, Event included.
        MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo()
                                                 {
                                                         DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                                         StreamFormat = VideoStreamFormats.H264,
                                                         ConnectionType = NetworkConnectionTypes.IP,
                                                         Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                                                 };
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);

        mediaStreamRegInfo = new MediaStream_RegInfo()
                             {
                                     DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                     StreamFormat = VideoStreamFormats.MJPEG,
                                     ConnectionType = NetworkConnectionTypes.IP,
                                     Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                             };
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
            
        mediaStreamRegInfo = new MediaStream_RegInfo()
                             {
                                     DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                                     StreamFormat = VideoStreamFormats.H265,
                                     ConnectionType = NetworkConnectionTypes.IP,
                                     Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO | ChannelStreamTypes.Event },
                             };
        MediaStreamRegistrar.RegisterIfKnownFormat(pluginHost, mediaStreamRegInfo);
        #endregion
    }
    #endregion

    #region IPlugin members
    /// <summary>
    /// Returns a new Guid on each call but always with the same value, so the plugin's identity
    /// stays fixed.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("EAF48034-3D4C-4CBD-9B94-7961D2E89765");
        }
    }

    /// <summary>
    /// The plugin name is the brand string.
    /// </summary>
    public String Name
    {
        get
        {
            return MacroscopPlugin22.BrandNameString;
        }
    }

    public String VendorName
    {
        get
        {
            return "Macroscop";
        }
    }

    /// <summary>
    /// Sets the shared LogFacade.LogManager from the host before any registration, then registers
    /// the four types in the order Pro, Basic, NVR, Pro v1. Nothing here catches exceptions, so a
    /// failure in one method, such as a missing model name, stops the later ones.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
            LogFacade.LogManager = host.GetCamerasLogManager();
            _RegisterDevTypeForOmnyPro(host);
            _RegisterDevTypeBasic(host);
            _RegisterForOmnyNVR(host);
            _RegisterForOmnyProV1(host);
    }
    #endregion

    #region Static constructor
    /// <summary>
    /// Runs once, before the first instance is created or any static field is used, so
    /// DeviceModelNames is filled before Initialize reads it. Dictionary.Add throws
    /// ArgumentException on a duplicate key, so the four GUID constants must stay distinct. Each
    /// model is then recorded in DeviceTypeRegistry by GUID and name.
    /// </summary>
    static MacroscopPlugin22()
    {

            DeviceModelNames = new Dictionary<Guid, String>();

            DeviceModelNames.Add(new Guid(c_OmnyProString), "OMNY PRO");
            DeviceModelNames.Add(new Guid(BaseDeviceTypeGuid), "OMNY BASE");
            DeviceModelNames.Add(new Guid(NvrDeviceTypeGuid), "OMNY NVR");
            DeviceModelNames.Add(new Guid(ProV1DeviceTypeGuid), "OMNY PRO v1");

            foreach (var guid in DeviceModelNames.Keys)
                DeviceTypeRegistry.RegisterModel(guid, DeviceModelNames[guid]);
    }
    #endregion
}
