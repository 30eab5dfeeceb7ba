/*
 * Registers four camera series with the device host, each through a different route. The static
 * constructor fills ModelNames, builds the shared DetectionPort and registers every id with
 * DeviceRegistry2. Initialize then runs the IP, Pro N, Pro and Basic registrations in that order,
 * each looking its model name up in ModelNames by Guid. The IP and Pro N paths build a
 * DeviceDescriptor whose stream-provider lambda maps stream types to handler types per connection,
 * then register channel descriptions. Pro N also supplies header-based detection rules through
 * CreateProNDetection, and the Basic path hands its id and name to HiSiliconDevices.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Macroscop.Device.Discovery;
using MideDor.DevCon;
using MideDor.DevCon.VeldeDor.Discovery;
using Gardalor.Common.LogProcessingUtils;
using DeviceEvents;
using StreamHelpers;
using DeviceId = System.Guid;

namespace CameraStreaming
{
    #region DevCon

    public partial class NovicamDriver : DeviceDriverBase
        {
            #region Values.

            /// <summary>
            /// Shared, writable lookup from device type Guid to model name. Every registration path
            /// indexes it, so its ids must match the Guids used below or the lookup throws.
            /// </summary>
            static public Dictionary<Guid, string> ModelNames;

            static NovicamDriver()
            {
                ModelNames = new Dictionary<Guid, string>();
                  // DetectionPort has no initializer of its own, so it is first set here, before
                  // RegisterIpSeries puts it in the IP series port list. The same port number is
                  // passed for both numeric arguments.
                  DetectionPort = new DeviceCapability(34567, 34567,  "Caldabex6xxxDetectionPortName",
                    "Caldabex6xxxDetection", NetworkPortType.Local, System.Net.Sockets.ProtocolType.Tcp);

                ModelNames.Add(new Guid(@"34EBCA38-B096-4539-91B6-EC05B9FB5733"), @"IP-series");
                ModelNames.Add(new Guid(@"8811E4C3-D76D-414C-AA92-19D0BD72AD3E"), @"Pro Nxxxx");
                ModelNames.Add(new Guid(@"D2EE4A92-9974-4835-BD6A-009A9703C59C"), @"Pro xxxx");
                ModelNames.Add(new Guid(@"4DA82E61-383C-451A-8F25-F14FA4D63DBA"), @"BASIC 3x, 5x (HiSilicon)");

                // Each id is registered with DeviceRegistry2 once per process, as a static
                // constructor runs only once.
                foreach (var eId in ModelNames.Keys)
                    DeviceRegistry2.RegisterModel(eId, ModelNames[eId]);
            }

            /// <summary>
            /// Assigned in the static constructor and listed by the IP series alongside the HTTP
            /// port.
            /// </summary>
            public static DeviceCapability DetectionPort;

            #endregion Values.

            #region IDevConBase Members

            public Guid Id => new Guid("832E1BEF-B86A-48AB-919E-895719CC64A1");

            public string Name => "NOVIcam";

            public string Manufacturer => "Macroscop";

            /// <summary>
            /// The four registrations run in a fixed order, and each needs ModelNames filled, which
            /// the static constructor ensures before any instance member runs.
            /// </summary>
            public void Initialize(DeviceHost container)
            {
                RegisterIpSeries(container);
                RegisterProNSeries(container);
                RegisterProSeries(container);
                RegisterBasicSeries(container);
            }

            private void RegisterIpSeries(DeviceHost container)
            {
                var eRegistrationInfo = new DeviceDescriptor
                                            {
                                                DeviceTypeId = new DeviceId(@"34EBCA38-B096-4539-91B6-EC05B9FB5733")
                                            };


                eRegistrationInfo.ModelName = ModelNames[eRegistrationInfo.DeviceTypeId];
                eRegistrationInfo.VendorName = "NOVIcam";
                eRegistrationInfo.Capabilities = DevType_Capabilities.Onvif |
                                                DevType_Capabilities.XmlServer |
                                                DevType_Capabilities.H265;
                eRegistrationInfo.OutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(320);
                eRegistrationInfo.NetworkPorts = new List<DeviceCapability>
                                                   {
                                                       DefaultPorts.HttpPort,
                                                       DetectionPort
                                                   };

                // Runs per connection. All three MJPEG live types go to NovicamLiveStream, and
                // H264 main and extra go to ArchiveStreamHandler. Only with exactly two sub-stream
                // parameters do H264 sub and MJPEG extra also get ArchiveStreamHandler, so one
                // parameter yields five handlers and two yield seven.
                eRegistrationInfo.CreateStreamProvider = (conParam, subParams) =>
                                                   {
                                                       var eConnection =
                                                           new ConfiguredStream(
                                                               conParam, subParams);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGMainStream] =
                                                                typeof(NovicamLiveStream);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGSubStream] = typeof(NovicamLiveStream);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGStream] =
                                                                typeof(NovicamLiveStream);

                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264MainStream] =
                                                                typeof(ArchiveStreamHandler);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264ExtraStream] =
                                                                typeof(ArchiveStreamHandler);

                                                       if (subParams.Length == 2)
                                                       {
                                                           eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264SubStream] =
                                                                   typeof(ArchiveStreamHandler);
                                                           eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGExtraStream] =
                                                                   typeof(ArchiveStreamHandler);
                                                       }

                                                       return eConnection;
                                                   };

                container.RegisterDevice(eRegistrationInfo);


                // Advertises H264 over TCP only with every live playback stream type, covering
                // both the MJPEG and H264 handlers mapped above.
                var eDiscoveryInfo = new ChannelRegistration
                                         {
                                             DeviceTypeId = new DeviceId(@"34EBCA38-B096-4539-91B6-EC05B9FB5733"),
                                             VideoFormat = VideoStreamFormats.H264,
                                             ConnectionType = NetworkConnectionTypes.TcpOnly
                                         };
                eDiscoveryInfo.Streams.StreamTypes = ChannelStreamTypes.LivePlaybackAllStreams;

                container.RegisterChannel(eDiscoveryInfo);
            }

            #endregion IDevConBase Members

            /// <summary>
            /// Needs no instance state. The vendor, the model name from ModelNames and a false flag
            /// are passed as they are to HiSiliconDevices.Register, which does the registration.
            /// </summary>
            private static void RegisterBasicSeries(DeviceHost container)
            {
                var eId = new DeviceId(@"4DA82E61-383C-451A-8F25-F14FA4D63DBA");
                HiSiliconDevices.Register(container, eId, "NOVIcam", ModelNames[eId], false);
            }

            private void RegisterProNSeries(DeviceHost container)
            {
                var eRegistrationInfo = new DeviceDescriptor
                {
                    DeviceTypeId = new DeviceId(@"8811E4C3-D76D-414C-AA92-19D0BD72AD3E")
                };
                eRegistrationInfo.ModelName = ModelNames[eRegistrationInfo.DeviceTypeId];
                eRegistrationInfo.VendorName = "NOVIcam";
                // A method group bound to this instance, so the detection rules use this driver's
                // serverHeaderRegex; a new rule set is built on each call.
                eRegistrationInfo.CreateDetectionRules = CreateProNDetection;
                eRegistrationInfo.SettingsReader = DeviceSettingsHelper.ReadDeviceSettings;
                eRegistrationInfo.Capabilities = DevType_Capabilities.Onvif |
                                                DevType_Capabilities.XmlServer |
                                                DevType_Capabilities.ExternalTimeSource |
                                                DevType_Capabilities.DigitalInputs
                                                ;
                eRegistrationInfo.StorageType = DeviceStorageType.LTv;
                // Sound output uses a dynamic codec rather than the fixed G711A codec given to the
                // IP series.
                eRegistrationInfo.OutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
                // Each discovery request constructs a new ChannelDiscovery from the connection
                // parameters and returns the result of Discover.
                eRegistrationInfo.CreateChannelDiscovery = conParam =>
                                                   new ChannelDiscovery(conParam).Discover();
                eRegistrationInfo.NetworkPorts = new List<DeviceCapability>
                                                   {
                                                       DefaultPorts.HttpPort
                                                   };

                eRegistrationInfo.CreateStreamProvider = (conParam, subParams) =>
                                                   {
                                                       // The object initializer attaches an audio output
                                                       // endpoint and an output controller built from the
                                                       // same connection parameters before any handler is
                                                       // mapped.
                                                       var eConnection =
                                                           new ConfiguredStream(
                                                               conParam, subParams)
                                                           {
                                                         AudioOutput = new AudioOutputEndpoint(conParam),
                                                               OutputController =
                                                                   new PsiaOutputController(conParam)
                                                           };
                                                       // MJPEG main, MJPEG sub and plain MJPEG each get a
                                                       // different handler type: PsiaOutputHandler,
                                                       // NovicamSubStream and LineCrossingBaseConnection.
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGMainStream] =
                                                                typeof(PsiaOutputHandler);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGSubStream] =
                                                                typeof(NovicamSubStream);
                                                       eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGStream] =
                                                                typeof(LineCrossingBaseConnection);     // MJPEG Stream
                                                 
                                                       // The event endpoint is created with both extra
                                                       // arguments null, and the always-on events channel
                                                       // is served by NovicamEventStream.
                                                       eConnection.EventSource =
                                                           new NovicamEventEndpoint(conParam, null, null); 


                                                       eConnection.StreamHandlers[ChannelStreamTypes.EventsAlwaysChannel] =
                                                                typeof(NovicamEventStream); // Events Stream

                                                       // Every sub-stream adds two handlers, one for its
                                                       // indexer stream type and one for its indexer
                                                       // archive type, as given by StreamTypeMapper.
                                                       // Indexer assignment overwrites, so two parameters
                                                       // that map to the same types leave one entry each
                                                       // rather than failing. For example, two parameters
                                                       // of different types add four entries.
                                                       foreach (var p in subParams)
                                                       {
                                                           var j = StreamTypeMapper.GetIndexerType(p.StreamType);
                                                           var e = StreamTypeMapper.GetIndexerArchiveType(p.StreamType);
                                                           eConnection.StreamHandlers[j] = typeof(IndexerStream);
                                                           eConnection.StreamHandlers[e] = typeof(IndexerStream);
                                                       }
                                                       return eConnection;
                                                   };

                container.RegisterDevice(eRegistrationInfo);

                // Three channel descriptions share the device type: H265 video with all H265
                // stream types, H264 video with the MJPEG stream types, and JPEG video with the
                // MJPEG stream types.
                var eDiscoveryInfo = new ChannelRegistration
                                         {
                                             DeviceTypeId = eRegistrationInfo.DeviceTypeId,
                                             VideoFormat = VideoStreamFormats.H265,
                                             ConnectionType = NetworkConnectionTypes.TcpOnly
                                         };
                eDiscoveryInfo.Streams.StreamTypes = ChannelStreamTypes.H265All;
                container.RegisterChannel(eDiscoveryInfo);

                var eDiscoveryInfo_1 = new ChannelRegistration
                                           {
                                               DeviceTypeId = eRegistrationInfo.DeviceTypeId,
                                               VideoFormat = VideoStreamFormats.H264,
                                               ConnectionType = NetworkConnectionTypes.TcpOnly
                                           };
                eDiscoveryInfo_1.Streams.StreamTypes = ChannelStreamTypes.MJPEGAll;
                container.RegisterChannel(eDiscoveryInfo_1);
                var eDiscoveryInfo_2 = new ChannelRegistration
                                           {
                                               DeviceTypeId = eRegistrationInfo.DeviceTypeId,
                                               VideoFormat = VideoStreamFormats.JPEG,
                                               ConnectionType = NetworkConnectionTypes.TcpOnly
                                           };
                eDiscoveryInfo_2.Streams.StreamTypes = ChannelStreamTypes.MJPEGAll;
                // This third description goes through DeviceRegistry.RegisterChannel, passing the
                // container, instead of calling the container directly as the other two do.
                DeviceRegistry.RegisterChannel(container, eDiscoveryInfo_2); // JPEG main stream / substream
            }

            /// <summary>
            /// Case-insensitive and unanchored, so it matches NCP followed by at least one digit
            /// anywhere in the Server header; "ncp2000" matches, "NCP-X" does not.
            /// </summary>
            private readonly Regex serverHeaderRegex = new Regex(@"NCP\d+",
                RegexOptions.IgnoreCase);

            /// <summary>
            /// Builds one detection rule that pairs a FakeDeviceFinder with an HTTP header check at
            /// LTVClone priority. Only the Server header is tested, because the body pattern is
            /// null, and no regex flags are set. A default credential pair is added after the rule.
            /// </summary>
            private DetectionRuleSet CreateProNDetection()
            {
                DetectionRuleSet eDeviceDetection = new DetectionRuleSet();

                eDeviceDetection.AddRule(new FakeDeviceFinder(),
                                        new HttpHeaderVerifier(VeldedorPriority.LTVClone,
                                            responseHttpBodyRegEx: null,
                                            serverHeaderRegEx: serverHeaderRegex,
                                            flags:RegexVerificationFlags.None));

                eDeviceDetection.AddCredential(new NetworkCredential("admin", "12345")); // user/pass

                return eDeviceDetection;
            }
        }

    #endregion DevCon
}
