/*
 * Registers a set of camera, recorder and intercom device types with the plugin host when
 * Initialize runs. The static constructor first builds the GUID-to-model-name table and publishes
 * it to DeviceTypeRegistry, so every Register method can look up its display name by GUID. Each
 * Register method fills one DevType_RegInfo with a discovery-kit factory, capabilities, ports,
 * storage, sound codec and a GetCameraService factory that maps ChannelStreamTypes slots to
 * sub-stream types. It registers that record, then registers one or more MediaStream_RegInfo
 * records, one per video format, under the same GUID. The using aliases let several differently
 * named slots resolve to one shared stream, finder, provider or reader type.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net.Sockets;
using MideDor.DevCon.Beward;
using MideDor.DevCon.Beward.Models.BD_Series.Beward_BD4070.Detection;
using MideDor.DevCon.Beward.Models.BD_Series.Discovery;
using MideDor.DevCon.Beward.Models.B_Series;
using MideDor.DevCon.Beward.Models.B_Series.Detection;
using MideDor.Misc;
using MideDor.DevCon.Beward.Models.BD_Series;
using MideDor.DevCon.Beward.Models.BDR16V;
using MideDor.DevCon.Beward.Models.BDR16V.Alarm;
using System.Net;
using MideDor.DevCon.Beward.Models.BD_Series.IO;
using BdrVideoSubStream = RtspStreamProviderPrimary;
using BewardBSeriesVideoSubStream = RtspStreamProviderPrimary;
using GenericSubStream = RtspStreamProviderPrimary;
using SeeComVideoSubStream = SeeComSnpRtspStream;
using BewardBSeriesAudioOutSubStream = AudioTransmitStream2;
using BewardBdAudioOutSubStream = AudioTransmitStream2;
using Beward_BK_Cgi_AudioOut_SubStream = GarvolixAudioStream;
using SeeComAudioOutSubStream = AudioTransmitStream2;
using BDR16V_AlarmSubStream = CameraStreaming.Bdr16vAlarmStream;
using Beward_BK_AlarmSubstream = CameraStreaming.InputAlarmSubStream;
using Beward_BSeries_DigitalInputsSubStream = CameraStreaming.InputAlarmSubStream;
using Beward_N37210_IO_SubStream = CameraStreaming.InputAlarmSubStream;
using BewardSvSeriesAlarmSubstream = CameraStreaming.InputAlarmSubStream;
using Beward_BD_IO_SubStream = CameraStreaming.InputAlarmSubStream;
using Beward_BS_1114_DetectionSubStream = MideDor.DevCon.Beward.Models.B_Series.Detection.Beward_BSeries_MotionDetectionSubStream;
using BewardNMotionSubStream = MotionStream;
using BewardNSeriesMotionSubStream = MotionStream;
using SeeComSnpAfAlarmSubStream = MideDor.DevCon.SeeCom.Models.SNP.Alarm.SeeComSnpAfAlarmSubStream;
using BewardBdPlaybackSubStream = BDSeriesArchiveSourceManager;
using BewardBkPlaybackSubStream = DvrArchiveSubStream;
using Ipc2NcxxxxxSubStream = BewardBSeriesPlaybackSubStream;
using BewardBSeriesArchiveProvider = BewardArchiveProvider;
using BewardBkArchiveProvider = DvrArchiveProvider;
using BewardBSeriesDeviceFinder = BewardDeviceFinder;
using BroadcastDeviceFinder4 = BewardDeviceFinder;
using BrandModelRegexVerificator = RegexVerificator;
using KeyedRegexVerificator = AdditionalParameterVerificator;
using SeeComPtzController = SeeComSnpAfPtzController;
using CameraConfigReader2 = CameraConfig;
using AudioCodecReader = CameraConfig;

/// <summary>
/// Holds no per-device state: the instance fields are only two regexes used by the BD and BDR
/// discovery kits, and everything else is static tables built once in the static constructor.
/// Instance Register methods exist because their discovery factories are bound to those instance
/// kit builders.
/// </summary>
class BewardDevicePlugin : IPlugin
{
    /// <summary>
    /// One string serves as the brand name of every registered type, as the plugin Name, and as the
    /// case-insensitive, unanchored brand pattern in the N-series ONVIF kits.
    /// </summary>
    private const string PluginStringId = "Beward";
    /// <summary>
    /// Assigned once in the static constructor; only the BK series adds it to its port list, next
    /// to the default descriptor.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor MelnonexTcpPort;
    /// <summary>
    /// Set in the static constructor from the client's default port; it is the only entry in the B
    /// series port list, which has no default descriptor.
    /// </summary>
    public static ExternalNetworkPortDescriptor BewardBSeriesDataPort;
    /// <summary>
    /// Built in the static constructor and listed for the BD series only.
    /// </summary>
    public static ExternalNetworkPortDescriptor DetectionPort;
    /// <summary>
    /// Filled once in the static constructor. Every Register method reads it with the indexer,
    /// which throws KeyNotFoundException for an absent GUID, so a new device type needs an entry
    /// here before its Register method runs.
    /// </summary>
    private static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Registers the BDRxxx type. Its ONVIF kit gets null in place of both brand and model regexes,
    /// plus a fixed default credential, and every slot of the service maps to one provider type.
    /// </summary>
    private void RegisterBdrSeries(IPluginHost plugHost)
    {
        // This GUID has to match the "BDRxxx" key added in the static constructor, or the
        // model-name lookup below throws.
        var devTypeGuid = new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = () => new OnvifDiscoveryKit(null, null, new NetworkCredential("admin", "1234"),
                RegexVerificationFlags.None)
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        // Advertises HTTP-format streams, sound in and digital inputs, but no MultiStream flag;
        // the factory below fills no ExtraStream slot.
        devTypeRegInfo.Capabilities = DevType_Capabilities.MediaStreamsInHttpFormat | DevType_Capabilities.SoundIn |
            DevType_Capabilities.DigitalInputs;
        // Runs once per camera service the host creates. IO, motion detection and primary video
        // all resolve to BewardBdr6vProvider. A second subParams entry gets no slot because no
        // ExtraStream mapping is made.
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(BewardBdr6vProvider);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(BewardBdr6vProvider);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BewardBdr6vProvider);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BewardBdr6vProvider);
            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // Only one stream registration, H264 over TCP, for this type.
        var mediaStreamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Primary |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
    }
    /// <summary>
    /// Shared by the DKS and TFR series. It registers a type with no discovery kit, the default
    /// port only, and RTSP video through the GenericSubStream alias, which resolves to
    /// RtspStreamProviderPrimary. It is static because it reads no instance state.
    /// </summary>
    private static void RegisterGenericDevType(IPluginHost plugHost, Guid devTypeGuid, string ModelName, string BrandName)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid
        };

        devTypeRegInfo.DevTypeModelName = ModelName;
        devTypeRegInfo.DevTypeBrandName = BrandName;
        // Only media streams and multi-stream are advertised; there is no archive, PTZ, I/O or
        // sound.
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None | DevType_Capabilities.MultiStream;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // The early return is keyed to exactly one sub-stream. Any other length also fills
        // ExtraStream: 1 entry gives Primary only, while 0, 2 or 3 entries give Primary and
        // ExtraStream. The other series instead test for exactly 2.
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraServicePart = new CameraService(conParam, subParams);

            cameraServicePart.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(GenericSubStream);
            cameraServicePart.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(GenericSubStream);

            if (subParams.Length == 1)
            {
                return cameraServicePart;
            }

            cameraServicePart.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(GenericSubStream);
            cameraServicePart.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(GenericSubStream);
            return cameraServicePart;
        };

        plugHost.RegisterDevType(devTypeRegInfo);
        // One call registers MJPEG, H264 and H265 together, all sharing UDP|RTSP and a
        // capabilities object that lists only Primary.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(plugHost, devTypeRegInfo.DeviceTypeGuid, new VideoStreamFormats[]
        {
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.H264,
            VideoStreamFormats.H265
        }, NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP, new MediaStream_Capabilities
        {
            SupportedStreamTypes = ChannelStreamTypes.Primary
        });
    }
    /// <summary>
    /// Static and shared by every BK discovery kit built. It is case-insensitive and unanchored, so
    /// it matches its literal anywhere in the reported brand text.
    /// </summary>
    private static readonly Regex BewardBrandRegex = new Regex("beward", RegexOptions.IgnoreCase);
    /// <summary>
    /// Model check for the BK kit; it matches "ZL_NVR" in any letter case anywhere in the model
    /// text, for example "xx_zl_nvr_16".
    /// </summary>
    private static readonly Regex ZlNvrModelRegex = new Regex("ZL_NVR", RegexOptions.IgnoreCase);
    /// <summary>
    /// Registers the BK recorder type. It uses broadcast discovery filtered by brand and model
    /// regexes, on-device archive, PTZ, sound in and a fixed G711A output codec. Its port list is
    /// the default port plus MelnonexTcpPort.
    /// </summary>
    private void RegisterBkSeries(IPluginHost plugHost)
    {
        var devType = new Guid("3D25D7D5-A289-4C2B-965E-8F08C9E49623");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devType,
            GetDiscoveryKit = () =>
            {
                // A fresh kit, finder and verificator are built each time the host asks. Only the
                // two static regexes are shared between kits. BroadcastDeviceFinder4 resolves to
                // BewardDeviceFinder, the same finder type the BD and BDR kits use.
                DiscoveryKit discoveryKit = new DiscoveryKit();
                discoveryKit.AddTools(new BroadcastDeviceFinder4(),
                    new BrandModelRegexVerificator(BewardBrandRegex, ZlNvrModelRegex,
                    RegexVerificationFlags.None));
                return discoveryKit;
            }
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devType];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.Capabilities = DevType_Capabilities.MediaStreamsInHttpFormat | DevType_Capabilities.None |
            DevType_Capabilities.Archive | DevType_Capabilities.SoundIn |
            DevType_Capabilities.Ptz | DevType_Capabilities.MultiStream;

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            MelnonexTcpPort
        };

        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        // The speed table comes from Ipc2NcxxxxxSubStream, an alias of
        // BewardBSeriesPlaybackSubStream. The BK archive slot itself uses
        // BewardBkPlaybackSubStream, which is DvrArchiveSubStream.
        devTypeRegInfo.ArchivePlaybackSpeeds = Ipc2NcxxxxxSubStream.PlaybackSpeeds;
        // Output sound is a fixed G711A codec, unlike the B, BD and BS-1114 types, which read
        // their codec from the device at connect time.
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 320);
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            // Motion detection goes through the BK alarm alias, which resolves to
            // InputAlarmSubStream. Audio out uses GarvolixAudioStream, the only registration here
            // that does not use AudioTransmitStream2.
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] =
                typeof(Beward_BK_AlarmSubstream);
            bModel.SubStreamTypes[ChannelStreamTypes.AudioDirect] =
                typeof(Beward_BK_Cgi_AudioOut_SubStream);

            //Main Stream
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] =
                typeof(RealMonitorSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] =
                typeof(RealMonitorSubStream);
            // A new DvrArchiveProvider is created for every service, built from that service's own
            // connection parameters.
            bModel.AnalystControllerSource =
                new BewardBkArchiveProvider(conParam);
            bModel.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] =
                typeof(BewardBkPlaybackSubStream);
            // The additional stream is wired only for exactly two sub-stream entries; with one or
            // three, only the main stream is mapped.
            if (subParams.Length == 2)
            {
                //Additional Stream
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] =
                    typeof(RealMonitorSubStream);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] =
                    typeof(RealMonitorSubStream);
            }

            return bModel;
        };
        plugHost.RegisterDevType(devTypeRegInfo);
        // Two registrations, MJPEG then H264, both over TCP, advertise the same four stream types.
        MediaStream_RegInfo mediaStreamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.Primary |
            ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.AudioDirect;
        MediaStream_RegInfo localMediaStreamRegInfo1 = mediaStreamRegInfo;
        plugHost.RegisterMediaStreamInfo(localMediaStreamRegInfo1);
        // Building a new instance instead of changing StreamFormat on the object already passed to
        // the host leaves the MJPEG registration object unchanged.
        mediaStreamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MotionDetection | ChannelStreamTypes.Primary |
            ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.AudioDirect;
        MediaStream_RegInfo localMediaStreamRegInfo2 = mediaStreamRegInfo;
        plugHost.RegisterMediaStreamInfo(localMediaStreamRegInfo2);
    }
    /// <summary>
    /// Delegates entirely to the generic helper under this GUID's table name.
    /// </summary>
    private static void RegisterDksSeries(IPluginHost plugHost)
    {
        var devType = new Guid("367B0736-9A76-47A7-B7C4-00D50D2D355F");
        RegisterGenericDevType(plugHost, devType, ModelNames[devType], PluginStringId);
    }
    /// <summary>
    /// Same generic path as the DKS series, differing only in GUID and model name.
    /// </summary>
    private static void RegisterTfrSeries(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("88ED7D37-14F4-4F51-AE4D-06C96A3D4F41");
        RegisterGenericDevType(plugHost, devTypeGuid, ModelNames[devTypeGuid], PluginStringId);
    }
    /// <summary>
    /// Registers N-series models found by ONVIF discovery, matching a brand pattern and a model
    /// pattern with a fixed default credential. Firmware reading supplies capabilities, and video
    /// is RTSP in three formats.
    /// </summary>
    private void RegisterNSeries13xxx(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA");
        // The model regex is unanchored and case-insensitive. "N13105", "n35110" and "N6603"
        // match, while "N1320" does not, because 131 must be followed by two digits.
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(PluginStringId, RegexOptions.IgnoreCase),
                new Regex(@"N((131\d\d)|(35110)|(6603))", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "admin"), RegexVerificationFlags.None)
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None |
            DevType_Capabilities.AgeCommand | DevType_Capabilities.MultiStream;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            // Capabilities for each service come from a FirmwareVersionReader built on the same
            // connection parameters as the streams.
            bModel.CapabilitiesSource = new FirmwareVersionReader(conParam);
            // Motion uses MotionStream, the same type that the N-series 1xxx and 37210 motion
            // aliases resolve to.
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            if (subParams.Length == 2)
            {
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // Each format gets its own registration object, RTSP only, advertising Primary and motion
        // detection; H265 is not offered for this type.
        foreach (var streamFormat in new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.MPEG4 })
        {
            var mediaStreamRegInfo = new MediaStream_RegInfo()
            {
                DeviceTypeGuid = devTypeGuid,
                StreamFormat = streamFormat,
                ConnectionType = NetworkConnectionTypes.RTSP
            };
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MotionDetection;
            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }
    /// <summary>
    /// Registers the B series type with seven alternative GUIDs, broadcast discovery, on-device
    /// archive, and an output sound codec read from the device. Its only external port is
    /// BewardBSeriesDataPort.
    /// </summary>
    private void RegisterBSeries(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("9E440D53-60C5-4943-AEBF-D68FB2F2DD4D");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid
        };

        // Seven further GUIDs are registered with the main one through DeviceAlternativeGuids.
        devTypeRegInfo.DeviceAlternativeGuids = new Guid[]
        {
            Guid.Parse("65811332-DE9D-4E81-9F67-B5AEF0560FC5"),
            Guid.Parse("7B5B4F12-D03B-428B-9B94-BFBA623353C4"),
            Guid.Parse("4C061A6D-B9A9-4356-AD2A-C0C036F7D421"),
            Guid.Parse("0A976D97-36C6-4CBC-971E-DAFDCD797A36"),
            Guid.Parse("0A8F3A12-2783-4D34-81BE-19581B0F4C01"),
            Guid.Parse("4CABD813-2FA4-44A5-A68A-F61C85C8FB12"),
            Guid.Parse("BC41CB6B-9F97-4BCE-9B74-6A59F3B14E1F")
        };
        // The finder alias resolves to BewardDeviceFinder. Unlike the BD and BDR kits, no regex
        // verificator is added, so the kit holds just the finder and a fixed default credential.
        devTypeRegInfo.GetDiscoveryKit = () =>
            new SingleFinderDiscoveryKit(new BewardBSeriesDeviceFinder(), new NetworkCredential("admin", "admin"));
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.ArchivePlaybackSpeeds = BewardBSeriesPlaybackSubStream.PlaybackSpeeds;
        // The Archive flag is ORed in twice; since flag OR is idempotent, the result equals
        // listing it once.
        devTypeRegInfo.Capabilities = DevType_Capabilities.MediaStreamsInHttpFormat | DevType_Capabilities.None |
            DevType_Capabilities.Archive | DevType_Capabilities.SoundIn | DevType_Capabilities.Ptz |
            DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs |
            DevType_Capabilities.MultiStream | DevType_Capabilities.ExternalNetworkPorts |
            DevType_Capabilities.Archive;
        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        // Each call builds a CameraConfig (the AudioCodecReader alias) and reads the codec from
        // the device. CameraConfigReader2 in the BD series is the same type, so both series get
        // their codec the same way.
        devTypeRegInfo.GetOutputSoundCodec = conParams => new AudioCodecReader(conParams).GetAudioCodec();
        devTypeRegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            BewardBSeriesDataPort
        };
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            // Motion, audio out (AudioTransmitStream2), digital inputs (InputAlarmSubStream) and
            // archive playback are each mapped to their own slot before the video streams.
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(Beward_BSeries_MotionDetectionSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(BewardBSeriesAudioOutSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Beward_BSeries_DigitalInputsSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(BewardBSeriesPlaybackSubStream);
            // The BewardBSeriesArchiveProvider alias resolves to BewardArchiveProvider, the same
            // type the BD series creates directly.
            bModel.AnalystControllerSource = new BewardBSeriesArchiveProvider(conParam);

            //Main Stream
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BewardBSeriesVideoSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BewardBSeriesVideoSubStream);
            if (subParams.Length == 2)
            {
                //Additional Stream
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BewardBSeriesVideoSubStream);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BewardBSeriesVideoSubStream);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // MJPEG and H264 registrations include PrimaryArchive in their stream types; the H265 one
        // below leaves it out.
        var mjpegRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        mjpegRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;
        plugHost.RegisterMediaStreamInfo(mjpegRegInfo);

        var h264RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        h264RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;
        plugHost.RegisterMediaStreamInfo(h264RegInfo);

        var h265RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        h265RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        // H265 is handed to MediaStreamRegistrar.RegisterIfKnownFormat instead of being registered
        // directly, as the BD and SV series also do.
        MediaStreamRegistrar.RegisterIfKnownFormat(plugHost, h265RegInfo);
    }
    /// <summary>
    /// Registers the BD series with four alternative GUIDs, plus discovery through the instance
    /// method CreateBdDiscoveryKit, which is why this method is not static. It adds on-device
    /// archive, PTZ, a digital output controller, and a device-read output codec. Its ports are the
    /// default port plus DetectionPort.
    /// </summary>
    private void RegisterBdSeries(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DeviceAlternativeGuids = new Guid[]
            {
                Guid.Parse("0B6A2260-12D8-4515-9FB4-515BA87F6753"),
                Guid.Parse("4D6EEE58-2054-465B-87F1-087912538AB2"),
                Guid.Parse("4587D019-4679-4C3B-A998-701F7C6060DA"),
                Guid.Parse("89AFF4EB-4E09-4DCE-B455-3217465939D5")
            },
            GetDiscoveryKit = CreateBdDiscoveryKit
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        // The BdPlayback alias is BDSeriesArchiveSourceManager, so archive speeds and the archive
        // slot come from that one type.
        devTypeRegInfo.ArchivePlaybackSpeeds = BewardBdPlaybackSubStream.PlaybackSpeeds;
        devTypeRegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // CameraConfigReader2 is CameraConfig, the same reader the B series and BS-1114 call
        // through AudioCodecReader.
        devTypeRegInfo.GetOutputSoundCodec = conParam => new CameraConfigReader2(conParam).GetAudioCodec();
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None |
            DevType_Capabilities.Archive | DevType_Capabilities.Ptz |
            DevType_Capabilities.DigitalInputs | DevType_Capabilities.MultiStream;
        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            DetectionPort
        };
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            // Digital outputs and PTZ are created inside the object initializer, so each service
            // gets its own controllers bound to its own connection parameters.
            CameraService bModel = new CameraService(conParam, subParams)
            {
                DigitalOutputs = new BewardDigitalIo(conParam),
                PtzController = new PtzController4(conParam)
            };
            // The IO slot resolves to InputAlarmSubStream, and audio out to AudioTransmitStream2.
            // Motion uses the BD-specific detection stream.
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Beward_BD_IO_SubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(BewardBdAudioOutSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(Beward_BD_MotionDetection_SubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(BewardBdPlaybackSubStream);
            bModel.AnalystControllerSource = new BewardArchiveProvider(conParam);

            //Main Stream
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspSubStream2);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspSubStream2);
            if (subParams.Length == 2)
            {
                //Additional Stream
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspSubStream2);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspSubStream2);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // All three formats are offered over UDP|RTSP with the same four stream types. H265 again
        // goes through RegisterIfKnownFormat.
        var mjpegRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        mjpegRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        plugHost.RegisterMediaStreamInfo(mjpegRegInfo);

        var h264RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        h264RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        plugHost.RegisterMediaStreamInfo(h264RegInfo);

        var h265RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        h265RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        MediaStreamRegistrar.RegisterIfKnownFormat(plugHost, h265RegInfo);
    }
    /// <summary>
    /// Registers N-series 1xxx models with one alternative GUID and ONVIF discovery. Only motion
    /// detection and RTSP video are mapped, and stream formats are limited to MJPEG and MPEG4.
    /// </summary>
    private void RegisterNSeries1xxx(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("43CB7EA1-E072-4875-82A4-4E54E3E43FF8");
        // The model regex is unanchored: "N1000", "N1250", "N6601" and "N7000" match, and so does
        // any longer text containing one of them, such as "N10000".
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DeviceAlternativeGuids = new Guid[] { Guid.Parse("8367CE01-1F4A-4c98-BA3A-6D2B6E29B25C") },
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(PluginStringId, RegexOptions.IgnoreCase),
                new Regex("N((1000)|(6601)|(1250)|(7000))", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "admin"), RegexVerificationFlags.None)
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None | DevType_Capabilities.MultiStream;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        // No audio, I/O or archive slots are set; the capabilities above advertise none of them.
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(BewardNMotionSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            if (subParams.Length == 2)
            {
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // H264 is not in this format list, unlike the 13xxx and 37210 registrations.
        foreach (var streamFormat in new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 })
        {
            var mediaStreamRegInfo = new MediaStream_RegInfo()
            {
                DeviceTypeGuid = devTypeGuid,
                StreamFormat = streamFormat,
                ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
            };
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MotionDetection;
            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }
    /// <summary>
    /// Registers N-series 37210-family models with one alternative GUID, ONVIF discovery, digital
    /// I/O, a fixed G711U output codec and RTSP video in three formats.
    /// </summary>
    private void RegisterNSeries37210(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("7080D50A-E824-4F06-AA48-2232F5F9C45E");
        // Matching is unanchored and case-insensitive, so "N630" and "N37210" match. "N1000" also
        // satisfies the 100 alternative here, as well as the 1xxx pattern.
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DeviceAlternativeGuids = new Guid[] { new Guid("0863B01A-36F8-47e4-A115-9E9C155E6118") },
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(PluginStringId, RegexOptions.IgnoreCase),
                new Regex("N((100)|(300)|(500)|(600)|(630)|(13201)|(37210))", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "admin"), RegexVerificationFlags.None)
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None |
            DevType_Capabilities.DigitalInputs | DevType_Capabilities.MultiStream;
        // Output codec is fixed here; no GetOutputSoundCodec reader is set.
        devTypeRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);
            // Outputs are set through DigitalOutputsController, whereas the BD, BS-1114 and SV
            // series assign DigitalOutputs.
            bModel.DigitalOutputsController = new OutputSignalMapper(conParam);
            // IO goes through InputAlarmSubStream (alias), motion through MotionStream (alias),
            // and audio out through AudioTransmitStream2.
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Beward_N37210_IO_SubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(BewardNSeriesMotionSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
            if (subParams.Length == 2)
            {
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider4);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        foreach (var streamFormat in new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.MPEG4 })
        {
            var mediaStreamRegInfo = new MediaStream_RegInfo()
            {
                DeviceTypeGuid = devTypeGuid,
                StreamFormat = streamFormat,
                ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
            };
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
                ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
            plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }
    /// <summary>
    /// Registers the BS-1114 type with no discovery kit. It has PTZ, alarm outputs and a
    /// device-read output codec, and it picks the video provider per sub-stream from that stream's
    /// format.
    /// </summary>
    private void RegisterBs1114(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("FC1FC3AC-8808-4F7C-92FD-F46A9F9FBB5F");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        devTypeRegInfo.Capabilities = DevType_Capabilities.MediaStreamsInHttpFormat | DevType_Capabilities.None |
            DevType_Capabilities.SoundIn | DevType_Capabilities.Ptz |
            DevType_Capabilities.DigitalInputs | DevType_Capabilities.MultiStream;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devTypeRegInfo.GetOutputSoundCodec = conParams => new AudioCodecReader(conParams).GetAudioCodec();
        devTypeRegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams)
            {
                PtzController = new BewardPtzController(conParam),
                DigitalOutputs = new BewardAlarmOutputController(conParam)
            };
            // One detection type, an alias of the B series motion detection stream, serves both
            // the IO slot and the motion slot.
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Beward_BS_1114_DetectionSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(Beward_BS_1114_DetectionSubStream);

            //Main Stream
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                // An MJPEG main stream maps to RtspStreamProviderSecondary and an H264 one to
                // RtspStreamProviderPrimary. Only those two formats are registered below, and
                // subParams[0] is read unchecked, so the array must hold at least one entry.
                bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProviderSecondary);
                bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProviderSecondary);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProviderPrimary);
                bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProviderPrimary);
            }

            // The second stream's provider is chosen independently of the first. For example,
            // subParams [H264, MJPEG] gives Primary RtspStreamProviderPrimary and ExtraStream
            // RtspStreamProviderSecondary.
            if (subParams.Length == 2)
            {
                //Additional Stream
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProviderSecondary);
                    bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProviderSecondary);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProviderPrimary);
                    bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProviderPrimary);
                }
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // MJPEG and H264 over TCP, matching the two branches of the factory above.
        foreach (var streamFormat in new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264 })
        {
            var mediaStreamRegInfo = new MediaStream_RegInfo()
            {
                DeviceTypeGuid = devTypeGuid,
                StreamFormat = streamFormat,
                ConnectionType = NetworkConnectionTypes.TCP
            };
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            mediaStreamRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }
    /// <summary>
    /// Registers the BDR XXV recorder type. Discovery goes through the instance method
    /// CreateBdrDiscoveryKit, with on-device archive played by ArchivePlaybackStream4 and fragments
    /// from ArchiveFragmentProvider13.
    /// </summary>
    private void RegisterBdrXxvSeries(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0");
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            GetDiscoveryKit = CreateBdrDiscoveryKit
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeGuid];
        devTypeRegInfo.DevTypeBrandName = PluginStringId;
        // The speed table and the archive slot type both come from ArchivePlaybackStream4, so they
        // stay consistent.
        devTypeRegInfo.ArchivePlaybackSpeeds = ArchivePlaybackStream4.PlaybackSpeeds;
        devTypeRegInfo.Capabilities = DevType_Capabilities.MediaStreamsInHttpFormat | DevType_Capabilities.None |
            DevType_Capabilities.Archive | DevType_Capabilities.SoundIn |
            DevType_Capabilities.DigitalInputs | DevType_Capabilities.MultiStream |
            DevType_Capabilities.ExternalNetworkPorts;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService bModel = new CameraService(conParam, subParams);

            //Main Stream
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BdrVideoSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BdrVideoSubStream);
            // The alarm stream type serves both the IO and motion detection slots.
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(BDR16V_AlarmSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(BDR16V_AlarmSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchivePlaybackStream4);
            bModel.AnalystControllerSource = new ArchiveFragmentProvider13(conParam);
            if (subParams.Length == 2)
            {
                //Additional Stream
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BdrVideoSubStream);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BdrVideoSubStream);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // A single H264-over-TCP registration; archive is not among the advertised stream types.
        var mediaStreamRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.TCP
        };
        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        plugHost.RegisterMediaStreamInfo(mediaStreamRegInfo);
    }
    /// <summary>
    /// Registers the SV series with no discovery kit, using SNP AF controller and stream types for
    /// PTZ, outputs, alarms and video. It is static because nothing here reads instance fields.
    /// </summary>
    private static void RegisterSvSeries(IPluginHost plugHost)
    {
        var devTypeGuid = new Guid("B543E615-4681-4A56-878B-6A5F9BE1E155");
        // All plain settings are set in one object initializer, including a fixed G711U output
        // codec built with a single argument.
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            DevTypeModelName = ModelNames[devTypeGuid],
            DevTypeBrandName = PluginStringId,
            Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.None |
                DevType_Capabilities.None | DevType_Capabilities.Ptz |
                DevType_Capabilities.DigitalInputs | DevType_Capabilities.MultiStream,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },
            SupportedOutputSoundCodec = new G711UOutputSoundCodec(320)
        };

        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            // PTZ resolves to SeeComSnpAfPtzController, and outputs to
            // SeeComSnpAfOutputsController, each created per service.
            CameraService bModel = new CameraService(conParam, subParams)
            {
                PtzController = new SeeComPtzController(conParam),
                DigitalOutputs = new SeeComSnpAfOutputsController(conParam)
            };
            // IO goes through InputAlarmSubStream while motion uses a separate SNP AF alarm
            // stream; the BDR XXV series, by contrast, uses one type for both slots.
            bModel.SubStreamTypes[ChannelStreamTypes.IO] = typeof(BewardSvSeriesAlarmSubstream);
            bModel.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(SeeComSnpAfAlarmSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(SeeComAudioOutSubStream);

            //Main Stream
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SeeComVideoSubStream);
            bModel.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SeeComVideoSubStream);
            if (subParams.Length == 2)
            {
                //Additional Stream
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SeeComVideoSubStream);
                bModel.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SeeComVideoSubStream);
            }

            return bModel;
        };

        plugHost.RegisterDevType(devTypeRegInfo);

        // H264 and MJPEG are registered directly over UDP|RTSP; H265 goes through
        // RegisterIfKnownFormat.
        var h264RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        h264RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        plugHost.RegisterMediaStreamInfo(h264RegInfo);

        var mjpegRegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        mjpegRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        plugHost.RegisterMediaStreamInfo(mjpegRegInfo);

        var h265RegInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.UDP | NetworkConnectionTypes.RTSP
        };
        h265RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect |
            ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO;
        MediaStreamRegistrar.RegisterIfKnownFormat(plugHost, h265RegInfo);
    }
    /// <summary>
    /// Runs once, before the first access to any static member or the first instance, so the ports
    /// and ModelNames are ready before Initialize calls a Register method. Dictionary.Add throws on
    /// a repeated GUID, which would make type initialization fail and leave the class unusable.
    /// </summary>
    static BewardDevicePlugin()
    {
        // The same value is passed as both port arguments, with resource-style name and comment
        // keys.
        MelnonexTcpPort = new ExternalNetworkPortDescriptor(8000, 8000, "MelnonexTcpPortName", "MelnonexTcpPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
        // Both port arguments take the client's DefaultPort, so this descriptor follows that
        // constant.
        BewardBSeriesDataPort = new ExternalNetworkPortDescriptor(BewardDeviceClient.DefaultPort,
            BewardDeviceClient.DefaultPort,
            "BewardBSeriesDataPortName", "BewardBSeriesDataPortComment",
            NetworkPortType.Tcp, ProtocolType.Tcp);
        DetectionPort = new ExternalNetworkPortDescriptor(5656, 5656, "DetectionPortName", "DetectionPortComment",
            NetworkPortType.Tcp, ProtocolType.Tcp);
        ModelNames = new Dictionary<Guid, string>();
        // Each GUID here has to equal the one its Register method builds, because the methods read
        // names only through this table.
        ModelNames.Add(new Guid("9E440D53-60C5-4943-AEBF-D68FB2F2DD4D"), "B-Series, DSxxM(P), DKxxxP");
        ModelNames.Add(new Guid("43CB7EA1-E072-4875-82A4-4E54E3E43FF8"), "N(1xxx, 7000)");
        ModelNames.Add(new Guid("7080D50A-E824-4F06-AA48-2232F5F9C45E"), "N(1xx, 3xx, 500, 6xx, 1320x, 37210)");
        ModelNames.Add(new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA"), "N(1310x, 35110, 6603)");
        ModelNames.Add(new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D"), "BD-Series, B89R-xxxxxxx");
        ModelNames.Add(new Guid("FC1FC3AC-8808-4F7C-92FD-F46A9F9FBB5F"), "BS-1114");
        ModelNames.Add(new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F"), "BDRxxx");
        ModelNames.Add(new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0"), "BDRXXV");
        ModelNames.Add(new Guid("3D25D7D5-A289-4C2B-965E-8F08C9E49623"), "BKxxx");
        ModelNames.Add(new Guid("B543E615-4681-4A56-878B-6A5F9BE1E155"), "SV-series");
        ModelNames.Add(new Guid("367B0736-9A76-47A7-B7C4-00D50D2D355F"), "DKS-xxxx");
        ModelNames.Add(new Guid("88ED7D37-14F4-4F51-AE4D-06C96A3D4F41"), "TFR-xxxx");
        // Publishes every model name to DeviceTypeRegistry, reading each value back by its key.
        foreach (var key in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
    }
    /// <summary>
    /// A new Guid is parsed on every access, but the value is constant, so callers can compare it
    /// by equality.
    /// </summary>
    public Guid Id => new Guid("D9659F15-2F3E-44b7-838B-00F3A1700D5A");
    public string Name => PluginStringId;
    public string ProductName => "Macroscop";
    /// <summary>
    /// Sets the host's camera log manager first, so log output from the registrations and the
    /// services they create goes through the host. Every Register method then runs once, and each
    /// registers its device type before that type's media stream records.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterBSeries(host);
        RegisterBdSeries(host);
        RegisterNSeries1xxx(host);
        RegisterNSeries37210(host);
        RegisterNSeries13xxx(host);
        RegisterBs1114(host);
        RegisterBdrSeries(host);
        RegisterBdrXxvSeries(host);
        RegisterBkSeries(host);
        RegisterSvSeries(host);
        RegisterDksSeries(host);
        RegisterTfrSeries(host);
    }

    /// <summary>
    /// Instance field used only by CreateBdrDiscoveryKit. It is unanchored and case-insensitive, so
    /// "BDR16V" and "bdr-xx" both match.
    /// </summary>
    private readonly Regex BdrModelRegex = new Regex("BDR", RegexOptions.IgnoreCase);
    /// <summary>
    /// Requires at least one digit right after "BD". "BD4070" matches, but "BDR16V" does not,
    /// because R follows BD and no later "BD" is followed by a digit; this keeps BDR models out of
    /// the BD kit.
    /// </summary>
    private readonly Regex BdModelRegex = new Regex(@"BD\d+\w*", RegexOptions.IgnoreCase);
    /// <summary>
    /// Builds a new kit for each request. It pairs the shared finder type with a verificator that
    /// checks the discovery response value under "BewardDiscoveryResponseKey" against the BDR
    /// regex, tagged with priority BDR_1 and a fixed credential.
    /// </summary>
    private DiscoveryKit CreateBdrDiscoveryKit()
    {
        return new SingleFinderDiscoveryKit(new BewardDeviceFinder(),
            new KeyedRegexVerificator(BdrModelRegex,
            "BewardDiscoveryResponseKey", (Enum)Beward_BD_Priority.BDR_1), new NetworkCredential("Admin", "123456"));
    }

    /// <summary>
    /// Same construction as the BDR kit, using the same response key, but with the BD regex,
    /// priority BD_0 and a different fixed credential.
    /// </summary>
    private DiscoveryKit CreateBdDiscoveryKit()
    {
        return new SingleFinderDiscoveryKit(new BewardDeviceFinder(),
            new KeyedRegexVerificator(BdModelRegex,
            "BewardDiscoveryResponseKey", (Enum)Beward_BD_Priority.BD_0), new NetworkCredential("admin", "admin"));
    }
}
