/*
 * Registers two Infinity device types with the plugin host: IP cameras and NS-series recorders.
 * The static constructor builds the type-to-model-name map, registers each model and creates the
 * NS-series media port descriptor. Initialize assigns the log manager and then runs both
 * registrations. Each registration fills a DevType_RegInfo whose factory lambda maps stream types
 * to stream classes per camera, then registers a MediaStream_RegInfo listing the stream types
 * advertised for that device type.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO;
// The IP cameras' live stream is the family's RTSP stream, as the J2000 plug-in names it
// (MacroscopPlugin26.cs).
using SecondarySubStream2 = GarvolixLiveSubStream;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Plugin registering Infinity IP cameras and NS series equipment
    /// </summary>
    public class InfinityPlugin : IPlugin
    {
        // *** PUBLIC DATA *********************************************

        public static readonly ExternalNetworkPortDescriptor TorvizoVideoPort;

        // *** PRIVATE CONSTANTS ***************************************

        private const string BrandName = "Infinity";
        private const string IpCameraTypeGuid = "7A4C5B75-3F6F-4C82-87D8-9F31B9AA3C3F";
        private const string NsSeriesTypeGuid = "94A84439-607B-4AEB-A81E-50197C3922F8";

        // *** PRIVATE DATA ********************************************

        private static readonly Dictionary<Guid, string> ModelNames;

        // *** CONSTRUCTION ********************************************

        static InfinityPlugin ()
        {
            // A TCP media port with 30001 as both port values; only the NS-series registration
            // lists it, while the IP cameras use the catalog default.
            TorvizoVideoPort =
                new ExternalNetworkPortDescriptor
                    (30001, 30001, "TorvizoVSeriesVideoPortName", "TorvizoVSeriesVideo",
                     NetworkPortType.Media, ProtocolType.Tcp);

            ModelNames = new Dictionary<Guid, string> ();
            // Both registration methods look up their model name here by Guid, so each type Guid
            // must have an entry; a missing one would throw KeyNotFoundException, and a duplicate
            // Guid would make Add throw.
            ModelNames.Add (new Guid (IpCameraTypeGuid), "(SR, SRD, CQD, CVPD, CXD, ISE, TPC)-xxxxxx");
            ModelNames.Add (new Guid (NsSeriesTypeGuid), "NS-Series");

            // Runs once per type Guid when the class is first used, before Initialize registers
            // the same Guids with the host.
            foreach (Guid typeGuid in ModelNames.Keys)
            {
                DeviceTypeRegistry.RegisterModel (typeGuid, ModelNames [typeGuid]);
            }
        }

        public InfinityPlugin ()
        {
        }

        // *** PUBLIC INTERFACE ****************************************

        public Guid Id
        {
            // A new Guid instance on each call, but always the same value.
            get { return new Guid ("D7867565-F24A-46E5-9FC4-C5A0FB12B4A3"); }
        }

        public string Name
        {
            get { return BrandName; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public void Initialize (IPluginHost host)
        {
            // Assigned before either registration runs.
            LogFacade.LogManager = host.GetCamerasLogManager ();
            RegisterIpCameras (host);
            RegisterNsSeries (host);
        }

        // *** PRIVATE SERVICES ****************************************

        private static void RegisterNsSeries (IPluginHost host)
        {
            var typeGuid = new Guid (NsSeriesTypeGuid);
            var regInfo = new DevType_RegInfo ();
            regInfo.DeviceTypeGuid = typeGuid;
            regInfo.DevTypeModelName = ModelNames [typeGuid];
            regInfo.DevTypeBrandName = BrandName;
            regInfo.Capabilities =
                DevType_Capabilities.DevType_DoHaveMultipleChannels |
                DevType_Capabilities.SupportsSubStream |
                DevType_Capabilities.Archive |
                DevType_Capabilities.Archive |
                DevType_Capabilities.Archive |
                DevType_Capabilities.None;
            // Recordings live on the device and are read back by ArchivePlaybackSource over HTTP.
            regInfo.StorageType = DeviceStorageType.OnDevice;
            // Only normal speed is offered; ArchivePlaybackSource stamps frames by host arrival
            // time.
            regInfo.ArchivePlaybackSpeeds = new double[] { 1d };
            regInfo.ExternalNetworkPortDescriptors =
                new List<ExternalNetworkPortDescriptor> { TorvizoVideoPort };
            // Called per camera; Primary and PrimaryArchive are always mapped, while ExtraStream
            // is mapped only when exactly two sub-stream parameter sets are supplied.
            regInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService (conParam, subParams);
                // The same fragment provider type that ArchivePlaybackSource uses for its
                // timeline.
                service.AnalystControllerSource = new ArchiveFragmentProvider10 (conParam);
                service.StreamClasses [ChannelStreamTypes.Primary] = typeof (ValidatingFrameStream);
                service.StreamClasses [ChannelStreamTypes.PrimaryArchive] = typeof (ArchivePlaybackSource);
                if (subParams.Length == 2)
                {
                    service.StreamClasses [ChannelStreamTypes.ExtraStream] = typeof (ValidatingFrameStream);
                }
                return service;
            };
            host.RegisterDevType (regInfo);

            var streamInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = typeGuid,
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.Http
            };
            // ExtraStream is advertised here even though the service maps it only for two
            // sub-streams.
            streamInfo.Capabilities.SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.PrimaryArchive;
            host.RegisterMediaStreamInfo (streamInfo);
        }

        private void RegisterIpCameras (IPluginHost host)
        {
            var regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid (IpCameraTypeGuid) };
            regInfo.DevTypeModelName = ModelNames [regInfo.DeviceTypeGuid];
            regInfo.DevTypeBrandName = BrandName;
            // No Archive flag, unlike the NS series; ExtraArchiveStream is still mapped below.
            regInfo.Capabilities =
                DevType_Capabilities.OutputSound |
                DevType_Capabilities.SupportsSubStream |
                DevType_Capabilities.None;
            regInfo.ExternalNetworkPortDescriptors =
                new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
            // Pairs with the OutputSound capability and the AudioDirect stream mapped below.
            regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec ();
            regInfo.GetCameraService = (conParam, subParams) =>
            {
                var service = new CameraService (conParam, subParams);
                service.StreamClasses [ChannelStreamTypes.AudioDirect] = typeof (GarvolixAudioStream);
                service.StreamClasses [ChannelStreamTypes.MdStream] = typeof (J2000_Dwv120_AlarmSubStream);
                // GarvolixLiveSubStream, through its alias, serves both primary entries here and
                // both extra entries below.
                service.StreamClasses [ChannelStreamTypes.Primary] = typeof (SecondarySubStream2);
                service.StreamClasses [ChannelStreamTypes.PrimarySecondary] = typeof (SecondarySubStream2);
                // As for the NS series, the extra streams exist only when exactly two sub-stream
                // parameter sets are supplied.
                if (subParams.Length == 2)
                {
                    service.StreamClasses [ChannelStreamTypes.ExtraStream] = typeof (SecondarySubStream2);
                    service.StreamClasses [ChannelStreamTypes.ExtraArchiveStream] = typeof (SecondarySubStream2);
                }
                return service;
            };
            host.RegisterDevType (regInfo);

            var streamInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid (IpCameraTypeGuid),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.Http
            };
            // Every stream type advertised here has a matching StreamClasses key in the factory
            // above.
            streamInfo.Capabilities.SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.ExtraArchiveStream |
                ChannelStreamTypes.AudioDirect |
                ChannelStreamTypes.MdStream;
            host.RegisterMediaStreamInfo (streamInfo);
        }
    }
}
