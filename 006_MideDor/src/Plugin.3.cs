/*
 * Registers four camera models with the host's device catalog. A static constructor fills a
 * GUID-to-model-name table and registers each entry, and Initialize then runs one registration
 * routine per model. Each routine builds a device-type record (model name, brand, capability
 * flags, network ports, and a delegate that maps stream kinds to stream classes whenever the host
 * asks for a camera service). It then adds one or more media-stream records, one per video format.
 * Only the first model gets a discovery kit, which a nested factory builds fresh on each request
 * by pairing finders with verificators.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Cameras;
using Basic.Device.Discovery.Verificators.RegularExpression;
// Joined: the drivers these names mean, as the built sister plug-ins bind them.
using OptimusIP_DetectionSubStream = MideDor.DevCon.OMNY.OmnyCam.Detection.OmnyDetectionSubStream;
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using Cam854ChannelStream = DefaultSubStream;
using DefaultDeviceVerificator = MatchingVerificator;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using MideDor.DevCon.NoviCAM.Models.Detection;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;

public class Plugin : Gardalor.IPlugin
{
    /// <summary>
    /// Public and not readonly, so any code may replace the instance. The IpE0xx and IpH061 models
    /// list it, and both map their motion stream to the 6xxx detection class.
    /// </summary>
    public static ExternalNetworkPortDescriptor Caldabex6xxxDetectionPort = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);
    /// <summary>
    /// Built with the shared service-port constant in both port positions. Only the first model's
    /// registration lists it.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor OmnyControlPortDescriptor = new ExternalNetworkPortDescriptor(CommonPortNames.OmnyServicePort, CommonPortNames.OmnyServicePort, "OmnyControlPortName", "OmnyControlPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);

    /// <summary>
    /// Each type id string is parsed with new Guid wherever it is used, so it must stay a valid
    /// GUID literal or the static constructor throws at type load. The four values must also
    /// differ, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    public const string OptimusIpTypeId = "DB2AC973-58C9-49CA-BDA0-6D217EBA07CE";
    public const string IpE0xxTypeId = "B52A0D93-FFA1-486B-AA17-6C62848903CE";
    public const string IpH061TypeId = "F6CD7987-95A9-4E97-8B42-28ABC415653C";
    public const string IpP0xxDTypeId = "B04F1888-BDE7-4E72-B693-622839C9002C";
    public const string BrandName = "Optimus";

    /// <summary>
    /// Filled once by the static constructor. Each registration method reads its model name here by
    /// GUID, so a type id missing from the table throws KeyNotFoundException during Initialize.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    static Plugin()
    {
        //include modelID and modelName
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(OptimusIpTypeId), "IP-P0xx.x");
        ModelNames.Add(new Guid(IpP0xxDTypeId), "IP-P0xx.x(xxx)D");
        ModelNames.Add(new Guid(IpE0xxTypeId), "IP-E0xx.x");
        ModelNames.Add(new Guid(IpH061TypeId), "IP-H061.0W");

        // This runs inside the static constructor, so every model is registered with the global
        // registry once, before the first use of Plugin and ahead of Initialize.
        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    #region IPlugin Members

    public Guid Id
    {
        // A new Guid is built on each read, but from a fixed literal, so every call returns an
        // equal value.
        get { return new Guid("{689906F9-5530-48B4-A813-22E099C1EB60}"); }
    }

    public string Name
    {
        get { return BrandName; }
    }


    public string VendorName
    {
        get { return "Macroscop"; }
    }



    public void Initialize(Gardalor.IPluginHost host)
    {
        // The log manager is assigned before any registration call runs, so it is already in place
        // while the four models register.
        LogFacade.LogManager = host.GetCamerasLogManager();

        // The models are registered in this order. Each routine sends its device-type record to
        // the host before its media-stream records.
        RegisterOptimusIpDevices(host);
        RegisterIpE0xxDevices(host);
        RegisterIpH061Devices(host);
        RegisterIpP0xxDDevices(host);
    }

    #endregion

    private void RegisterOptimusIpDevices(Gardalor.IPluginHost host)
    {
        // One factory instance serves every discovery request for this model. Its verificator is
        // assigned here, before the delegate below can ever be invoked.
        var discoveryKitFactory = new DiscoveryKitFactory();
        // Two case-insensitive patterns with no extra flags. This single instance is shared by the
        // UPnP and Bonjour finders in every kit the factory creates.
        discoveryKitFactory.Verificator = new RegexVerificator(
            new Regex("ipcamera", RegexOptions.IgnoreCase),
            new Regex("hisi", RegexOptions.IgnoreCase),
            RegexVerificationFlags.None);

        {
            // Only this model's record carries GetDiscoveryKit; the other three register without
            // one.
            var devTypeRegInfo = new DevType_RegInfo()
            {
                DeviceTypeGuid = new Guid(OptimusIpTypeId),
                GetDiscoveryKit = new GetDiscoveryKitDelegate(discoveryKitFactory.CreateDiscoveryKit),
            };
            #region base reginfo

            devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
            devTypeRegInfo.DevTypeBrandName = BrandName;
            // Capabilities start at 0 and OR in flags. This model adds audio and motion detection
            // to the three streaming flags.
            devTypeRegInfo.Capabilities = 0
                | DevType_Capabilities.MultiStream
                | DevType_Capabilities.SupportsSubStream
                | DevType_Capabilities.SupportsMainStream
                | DevType_Capabilities.SupportsAudio
                | DevType_Capabilities.MotionDetection
                ;

            // The advertised codec is a dynamic placeholder. The delegate below picks the actual
            // codec per connection by asking an AudioDecoderFactory built from that connection's
            // parameters.
            devTypeRegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
            devTypeRegInfo.GetOutputSoundCodec = delegate(ConnectionParameters conParams)
            {
                return new AudioDecoderFactory(conParams).DetectOutputSoundCodec();
            };

            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    Plugin.OmnyControlPortDescriptor,
                };
            #endregion
            // Called by the host for each camera service to map stream kinds to the classes that
            // serve them. IO, motion and Event all use the detection substream, while both live
            // kinds use RtspAudioStream.
            devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                var camServ = new CameraService(conParam, subParams);
                camServ.StreamClasses[ChannelStreamTypes.IO]
                    = typeof(OptimusIP_DetectionSubStream);
                camServ.StreamClasses[ChannelStreamTypes.MdStream]
                    = typeof(OptimusIP_DetectionSubStream);
                camServ.StreamClasses[ChannelStreamTypes.Primary]
                    = typeof(RtspAudioStream);
                camServ.StreamClasses[ChannelStreamTypes.PrimarySecondary]
                    = typeof(RtspAudioStream);
                camServ.StreamClasses[ChannelStreamTypes.Event]
                    = typeof(OptimusIP_DetectionSubStream);

                // The extra kinds are mapped only when there are exactly two substream parameter
                // sets. With one set, only the five entries above exist. With two, ExtraStream and
                // ExtraArchiveStream are added. Any other count also leaves them out.
                if (subParams.Length == 2)
                {
                    camServ.StreamClasses[ChannelStreamTypes.ExtraStream]
                        = typeof(RtspAudioStream);
                    camServ.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]
                        = typeof(RtspAudioStream);
                }
                return camServ;
            };
            host.RegisterDevType(devTypeRegInfo);
        }
        {
            // Two media-stream records, MJPEG here and MPEG4 below, differ only in StreamFormat.
            // Both list all seven kinds the factory above can map, including the two conditional
            // extras.
            var mediaStreamRegInfo =
                new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(OptimusIpTypeId),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.Tcp,
                };

            // A two-slot array whose entries are all left at their default value.
            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                   ChannelStreamTypes.PrimarySecondary |
                                                                   ChannelStreamTypes.ExtraStream |
                                                                   ChannelStreamTypes.ExtraArchiveStream |
                                                                   ChannelStreamTypes.MdStream |
                                                                   ChannelStreamTypes.Event |
                                                                   ChannelStreamTypes.IO;

            host.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
        {
            var mediaStreamRegInfo =
                new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(OptimusIpTypeId),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
                    ConnectionType = NetworkConnectionTypes.Tcp,
                };

            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                   ChannelStreamTypes.PrimarySecondary |
                                                                   ChannelStreamTypes.ExtraStream |
                                                                   ChannelStreamTypes.ExtraArchiveStream |
                                                                   ChannelStreamTypes.MdStream |
                                                                   ChannelStreamTypes.Event |
                                                                   ChannelStreamTypes.IO;

            host.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }

    private void RegisterIpE0xxDevices(Gardalor.IPluginHost host)
    {
        {
            // This model sets no discovery kit and no output sound codec, and its capabilities
            // leave out audio.
            var devTypeRegInfo = new DevType_RegInfo()
            {
                DeviceTypeGuid = new Guid(IpE0xxTypeId),
            };

            #region base reginfo
            devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
            devTypeRegInfo.DevTypeBrandName = BrandName;
            devTypeRegInfo.Capabilities = 0
                | DevType_Capabilities.MultiStream
                | DevType_Capabilities.SupportsSubStream
                | DevType_Capabilities.SupportsMainStream
                | DevType_Capabilities.MotionDetection
                ;

            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    Plugin.Caldabex6xxxDetectionPort,
                };
            #endregion


            // Motion goes to the class behind the second alias at the top, and the live and extra
            // streams go to DefaultSubStream through the Cam854ChannelStream alias. IO and Event
            // stay unmapped for this model.
            devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                var camServ = new CameraService(conParam, subParams);
                camServ.StreamClasses[ChannelStreamTypes.MdStream]
                    = typeof(iTech_IPe_PTZ_DetectionSubStream);
                camServ.StreamClasses[ChannelStreamTypes.Primary]
                    = typeof(Cam854ChannelStream);
                camServ.StreamClasses[ChannelStreamTypes.PrimarySecondary]
                    = typeof(Cam854ChannelStream);

                if (subParams.Length == 2)
                {
                    camServ.StreamClasses[ChannelStreamTypes.ExtraStream]
                        = typeof(Cam854ChannelStream);
                    camServ.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]
                        = typeof(Cam854ChannelStream);
                }

                return camServ;
            };

            host.RegisterDevType(devTypeRegInfo);
        }
        {
            var mediaStreamRegInfo =
                new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(IpE0xxTypeId),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.Tcp,
                };

            mediaStreamRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            // Five kinds, matching the map above. Event and IO are left out here, unlike the first
            // model.
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.MdStream |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.ExtraArchiveStream;

            host.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }

    private void RegisterIpH061Devices(Gardalor.IPluginHost host)
    {
        {
            var devTypeRegInfo = new DevType_RegInfo()
            {
                DeviceTypeGuid = new Guid(IpH061TypeId),
            };

            #region base reginfo
            devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
            devTypeRegInfo.DevTypeBrandName = BrandName;
            // The only model with the Archive flag. It pairs with on-device storage, the playback
            // speeds taken from ArchiveSubStream4, and the archive provider set in the factory
            // below.
            devTypeRegInfo.Capabilities = 0
                | DevType_Capabilities.MultiStream
                | DevType_Capabilities.SupportsSubStream
                | DevType_Capabilities.SupportsMainStream
                | DevType_Capabilities.Archive
                ;

            devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;

            devTypeRegInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;

            // The codec here is fixed, not detected per connection as it is for the first model.
            devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
            devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                {
                    NetworkPortCatalog.DefaultPortDescriptor,
                    Plugin.Caldabex6xxxDetectionPort,
                };
            #endregion


            devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // Each camera service gets its own ArchiveFragmentProvider11, built from the same
                // connection parameters as the service.
                var camServ = new CameraService(conParam, subParams)
                {
                    ArchiveProvider = new ArchiveFragmentProvider11(conParam),
                };
                // Detection_0 and Extra3 use the NoviCAM detection class, while Extra2 uses the
                // Caldabex one. That split is why Caldabex6xxxDetectionPort is listed among this model's
                // ports.
                camServ.StreamClasses[ChannelStreamTypes.IO] = typeof(NoviCAM_DetectionSubStream);
                camServ.StreamClasses[ChannelStreamTypes.Event] = typeof(NoviCAM_DetectionSubStream);
                camServ.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Caldabex_6xxx_DetectionSubStream);

                camServ.StreamClasses[ChannelStreamTypes.Primary] = typeof(Cam854ChannelStream);
                camServ.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(Cam854ChannelStream);
                // Both archive kinds use ArchiveSubStream4, the class whose SpeedSteps supplied
                // ArchivePlaybackSpeeds above.
                camServ.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream4);
                camServ.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream4);

                if (subParams.Length == 2)
                {
                    camServ.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Cam854ChannelStream);
                    camServ.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(Cam854ChannelStream);
                }

                return camServ;
            };

            host.RegisterDevType(devTypeRegInfo);
        }
        {
            var mediaStreamRegInfo =
                new MediaStream_RegInfo()
                {
                    DeviceTypeGuid = new Guid(IpH061TypeId),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.Tcp,
                };

            // No SupportedExtraParameters are assigned here, unlike the first two models. Only
            // MJPEG is registered, and the list adds the two archive kinds to the first model's
            // seven.
            mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                   ChannelStreamTypes.PrimarySecondary |
                                                                   ChannelStreamTypes.ExtraStream |
                                                                   ChannelStreamTypes.ExtraArchiveStream |
                                                                   ChannelStreamTypes.MdStream |
                                                                   ChannelStreamTypes.Event |
                                                                   ChannelStreamTypes.IO |
                                                                   ChannelStreamTypes.PrimaryArchive |
                                                                   ChannelStreamTypes.SecondaryArchive;

            host.RegisterMediaStreamInfo(mediaStreamRegInfo);
        }
    }

    private void RegisterIpP0xxDDevices(Gardalor.IPluginHost host)
    {
        // Unlike the other three routines, this one uses no inner blocks and builds its
        // media-stream records through CreateMediaStreamRegInfo.
        var devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(IpP0xxDTypeId),
        };

        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;
        devTypeRegInfo.Capabilities = 0
            | DevType_Capabilities.MultiStream
            | DevType_Capabilities.SupportsSubStream
            | DevType_Capabilities.SupportsMainStream
            | DevType_Capabilities.SupportsAudio
            ;

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            };

        // Every kind mapped here uses the same RTSP stream provider class, including the two
        // extras added when there are exactly two substream parameter sets.
        devTypeRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var camServ = new CameraService(conParam, subParams);
            camServ.StreamClasses[ChannelStreamTypes.Primary]
                = typeof(OptimusRtspStreamProvider);
            camServ.StreamClasses[ChannelStreamTypes.PrimarySecondary]
                = typeof(OptimusRtspStreamProvider);

            if (subParams.Length == 2)
            {
                camServ.StreamClasses[ChannelStreamTypes.ExtraStream]
                    = typeof(OptimusRtspStreamProvider);
                camServ.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]
                    = typeof(OptimusRtspStreamProvider);
            }
            return camServ;
        };
        host.RegisterDevType(devTypeRegInfo);

        // MJPEG is always registered directly with the host.
        var mediaStreamRegInfo = CreateMediaStreamRegInfo(Gardalor.Config.VideoStreamFormats.MJPEG);
        host.RegisterMediaStreamInfo(mediaStreamRegInfo);

        var extraMediaStreamRegInfo = CreateMediaStreamRegInfo(Gardalor.Config.VideoStreamFormats.H264);
        // H264 goes through MediaStreamRegistrar.RegisterIfKnownFormat instead of a direct host
        // call, so whether it ends up registered depends on that helper.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, extraMediaStreamRegInfo);
    }

    /// <summary>
    /// Builds a TCP record for the given format with the four stream kinds this model's factory can
    /// map. The GUID is fixed, so every record it returns belongs to the IpP0xxD model.
    /// </summary>
    private static MediaStream_RegInfo CreateMediaStreamRegInfo(VideoStreamFormats videoStreamFormats)
    {
        var mediaStreamRegInfo =
            new MediaStream_RegInfo()
            {
                DeviceTypeGuid = new Guid(IpP0xxDTypeId),
                StreamFormat = videoStreamFormats,
                ConnectionType = NetworkConnectionTypes.Tcp,
            };

        mediaStreamRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                               ChannelStreamTypes.PrimarySecondary |
                                                               ChannelStreamTypes.ExtraStream |
                                                               ChannelStreamTypes.ExtraArchiveStream;

        return mediaStreamRegInfo;
    }

    /// <summary>
    /// Finders are added in a fixed order: UpnpFinder, then OptimusIpDeviceFinder, then
    /// BonjourFinder. The Optimus finder is checked by DefaultDeviceVerificator instead of
    /// the shared regex verificator.
    /// </summary>
    private sealed class DiscoveryKitFactory
    {
        /// <summary>
        /// Public and assigned after construction. CreateDiscoveryKit hands whatever instance it
        /// holds at call time to two of its finders.
        /// </summary>
        public RegexVerificator Verificator;

        /// <summary>
        /// Builds a new kit with fixed credentials on every call, then adds three
        /// finder-and-verificator pairs, so no kit shares finder instances with another.
        /// </summary>
        internal DiscoveryKit CreateDiscoveryKit()
        {
            var discoveryKit = new DiscoveryKit()
            {
                AuthInformation = new NetworkCredential("admin", "admin"),
            };
            discoveryKit.AddTools(new UpnpFinder(), Verificator);
            // A new verificator is created for each kit, whereas the regex verificator is one
            // object reused across all kits.
            discoveryKit.AddTools(new OptimusIpDeviceFinder(), new DefaultDeviceVerificator());
            discoveryKit.AddTools(new BonjourFinder(), Verificator);
            return discoveryKit;
        }
    }
}
