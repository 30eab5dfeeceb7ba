using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.DecodingSystem;
using Gardalor.Events.Dto;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using PeopleCounting.Common;
using Tracking.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // The server's plug-in host (PluginFactory's ServerPluginHost): what the plug-ins register through IPluginHost,
    // used by the running server's parts. Analysts, event processors, scenario actions, device types and their media
    // streams, and the event-to-DTO converters (RegisterEventToDtoConverter) used by 081's
    // DispatchingEventDtoConverter; the plug-in folder's loading. An analyst plug-in runs on a channel fed by a
    // stand-in camera (its device type registered through the host, its camera service made by the host as
    // ServerHost.InitOneChannel makes one) and raises an event that the server records (the analyser hands the
    // channel's events to its archive).
    public class PluginHostTests
    {
        private const int Width = 64, Height = 48;

        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        // A decoded BGR24 picture, as the decoding service hands the analyser's collector one: a chequered scene, or (a
        // covered lens) one grey with a white 8x8 block at column x, row 20, which moves.
        private static void Decoded(FrameDecodingService service, FrameDecoder collector, bool covered, int x = 0)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < Width * Height; i++)
                for (int c = 0; c < 3; c++)
                    data[i * 3 + c] = !covered ? (byte)(((i % Width) / 8 + i / Width / 8) % 2 == 0 ? 30 : 220)
                        : i % Width >= x && i % Width < x + 8 && i / Width >= 20 && i / Width < 28 ? (byte)250 : (byte)40;
            ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded, (IDecodedFrame)((FrameServiceFactory)service).CreateByteSource(data, Width, Height));
            var watch = Stopwatch.StartNew();
            while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Thread.Sleep(50);
        }

        // The tampering plug-in (082), loaded from the server's library by PluginFactory, registers its analyst; a channel
        // it is attached to runs it in its analyser (wired as ServerHost.InitOneChannel wires one with the server's
        // motion detector) on the decoded pictures with the motion found on them. A covered lens after the scene was
        // learned is tampering: the analyst's alert reaches the channel's event queues (which the analyser records in
        // the archive) as the analyst's event. The analyst passes over its first 15 s. The event catalog, read first,
        // loads the plug-ins before it looks at the library's types (under Mono a look at the plug-in's visualizer, of
        // WPF types, before the plug-in's Initialize made that Initialize fail).
        [Fact]
        public void AnalystRegisteredByAPluginRunsOnTheChannelsPicturesAndRaisesItsEvents()
        {
            var analystId = new Guid("37EA4B56-949B-4AB7-B8A7-80EB116BF56D");
            EventCatalog.GetReadOnlyECD();
            Assert.True(PluginFactory.GetDeviceRegistry().Analysts.ContainsKey(analystId));

            var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true };
            chDef.AnalyticModules.Add(analystId);
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            var events = new DataQueue<CoreEvent>(1000);
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver })
            using (var analyser = ServerHost.CreateChannelAnalyser(chDef, null, null, null, eventReceiver, false, null))
            {
                var request = new IFrameSubscriber(analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, analyser.MotionDecodingRequest);
                analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                channel.AttachEventQueue(analyser.Id, analyser.EventQueue);
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                analyser.StartAllProcessing();

                Decoded(service, analyser.MotionDetectionCollector, false);
                Thread.Sleep(15500);
                for (int i = 0; i < 3; i++)
                    Decoded(service, analyser.MotionDetectionCollector, true, 4 + 8 * i);

                CoreEvent alert = null;
                var deadline = DateTime.UtcNow.AddSeconds(60); // a loaded machine
                while (alert == null && DateTime.UtcNow < deadline)
                {
                    var e = events.Dequeue(1000);
                    if (e != null && e.RawEvent is Tampering.Common.TamperingAlertEvent)
                        alert = e;
                }
                Assert.NotNull(alert);
                Assert.Equal(chDef.Id, alert.ChannelId);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(alert.EventInitiator).ExternalPluginId);
            }
        }

        // The Orion plug-in (002), loaded by PluginFactory, registers its event processor; attached to a channel (as the
        // real-time channel manager attaches a channel's AttachedEventProcessors) the channel makes and starts it with the
        // channel's settings for it: it polls the Orion database those settings name (here a closed local port) and
        // logs each attempt to its log.
        [Fact]
        public void EventProcessorRegisteredByAPluginIsStartedByTheChannelItIsAttachedTo()
        {
            var processorId = new Guid("BBC8E094-EBDD-41D0-8646-2A43ED894A5B");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));

            var database = "orion-" + Guid.NewGuid().ToString("N");
            var log = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "ErrorOrion.log");
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
            {
                channel.AttachEventProcessor(processorId, new PluginSettings
                {
                    channelSpecificSettings = new OrionPlugin.OrionSettings { Server = "127.0.0.1,1", DataBase = database, User = "u", Password = "p" }
                });
                // The log is read letting the processor append meanwhile (a plain read would make its write fail, and
                // the plug-in drops a line it could not write).
                Func<string> read = () =>
                {
                    if (!System.IO.File.Exists(log))
                        return "";
                    using (var stream = new System.IO.FileStream(log, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        return new System.IO.StreamReader(stream).ReadToEnd();
                };
                var watch = Stopwatch.StartNew();
                while (!read().Contains("bd: " + database) && watch.ElapsedMilliseconds < 60000)
                    Thread.Sleep(50);
                Assert.Contains("Orion Login: 127.0.0.1,1, bd: " + database, read());
            }
        }

        // The Andromeda plug-in (059), loaded by PluginFactory, registers its scenario action: the server's plug-in host
        // keeps its type under its GUID (no built part of the server runs scenario actions).
        [Fact]
        public void ExternalActionRegisteredByAPluginIsKeptByTheServersPluginHost()
        {
            var actions = PluginFactory.GetDeviceRegistry().ExternalActionTypes;
            Assert.Equal("AndromedaExternalAction", actions[new Guid("CEF36C0F-7C52-4300-A922-C7590269D5B4")].Name);
        }

        // A file of the plug-in folder that is no assembly is skipped, and a plug-in lying twice is initialized once.
        [Fact]
        public void PluginFolderWithANativeFileAndARepeatedPlugin()
        {
            var folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "b"));
            File.WriteAllBytes(Path.Combine(folder, "native.dll"), new byte[] { 0x7f, 0x45, 0x4c, 0x46, 2, 1, 1 });
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "MotionDetector", "MotionDetector.Server.dll");
            File.Copy(plugin, Path.Combine(folder, "MotionDetector.Server.dll"));
            File.Copy(plugin, Path.Combine(folder, "b", "MotionDetector.Server.dll"));
            try
            {
                var host = new ServerPluginHost(null);
                host.LoadPlugins(folder);

                Assert.Single(host.Plugins);
                Assert.Equal(new[] { typeof(MotionDetector) }, host.MotionDetectorTypes);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The client's device type lookups (DevTypeLookup, DevTypeCapabilityChecker) over the server's plug-in registry
        // (PluginFactory's ServerPluginHost, as IDeviceRegistry): a device type a plug-in registers is found with its
        // capability flags; the combined check wants both of its flags; an unknown type has none and no names.
        [Fact]
        public void DeviceTypeCapabilitiesAreReadFromTheTypeAPluginRegistered()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var id = Guid.NewGuid();
            registry.RegisterDevType(new Gardalor.IpDevices.Registration.DevType_RegInfo
            {
                DeviceTypeGuid = id,
                DevTypeBrandName = "Brand",
                DevTypeModelName = "Model",
                Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.CapabilityAppliesPartialSubscription
                    | Gardalor.IpDevices.Registration.DevType_Capabilities.CapabilitySupportsSupplementalSnapshots
                    | (Gardalor.IpDevices.Registration.DevType_Capabilities)64,
            });
            var assembly = typeof(GenerateEventCommand).Assembly;
            var lookup = Activator.CreateInstance(assembly.GetType("DevTypeLookup"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { (IDeviceRegistry)registry }, null);
            var checkerType = assembly.GetType("DevTypeCapabilityChecker");
            var checker = Activator.CreateInstance(checkerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { lookup }, null);
            Func<string, Guid, object> ask = (name, type) => checkerType.GetMethod(name).Invoke(checker, new object[] { type });

            Assert.Equal(true, ask("HasCapability128", id));
            Assert.Equal(true, ask("HasCapability2097152", id));
            Assert.Equal(false, ask("HasCapability1048576", id));
            // 64 without 16.
            Assert.Equal(false, ask("HasRequiredCapabilities", id));
            Assert.Equal("Brand", ask("GetDevTypeBrandName", id));
            Assert.Equal("Model", ask("GetDevTypeModelName", id));

            var unknown = Guid.NewGuid();
            Assert.Equal(false, ask("HasCapability128", unknown));
            Assert.Equal(string.Empty, ask("GetDevTypeModelName", unknown));
        }

        internal const string MicronetType = "12C3CF1B-828E-48C8-AAE8-8B46386A62FB";

        internal const string SampleReaderType = "DFDD0946-FDDE-43D0-BE8C-9E5AA490BA28";

        [Fact]
        public void PluginHostRegistersTheMicronetAndSampleReaderTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var info = registry.DevTypes[new Guid(MicronetType)];
            Assert.Equal("Micronet SP5510K-V3", info.DevTypeBrandName + " " + info.DevTypeModelName);
            info = registry.DevTypes[new Guid(SampleReaderType)];
            Assert.Equal("Sample Reader Sample Reader", info.DevTypeBrandName + " " + info.DevTypeModelName);
        }

        [Fact]
        public void RegisteringMediaStreamsGivesTheHostOneInfoPerKnownFormatAndSkipsUnknownOnes()
        {
            var host = new ServerPluginHost(null);
            var deviceType = Guid.NewGuid();
            var caps = new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.PrimaryStream | ChannelStreamTypes.SecondaryStream };

            host.RegisterMediaStreams(deviceType,
                new[] { VideoStreamFormats.H264, (VideoStreamFormats)999, VideoStreamFormats.MJPEG },
                NetworkConnectionTypes.None, caps);

            var streams = host.RtfrReferences[deviceType];
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG }, new List<VideoStreamFormats>(streams.Keys).ToArray());
            Assert.All(streams.Values, i =>
            {
                Assert.Equal(deviceType, i.DeviceTypeGuid);
                Assert.Same(caps, i.Capabilities);
            });
        }

        private sealed class LaterCountersEvent : CountersUpdatedEvent
        {
            public LaterCountersEvent() : base(1, 2) { }
        }

        [Fact]
        public void EventOfAPluginsRegisteredTypeBecomesThePluginsDto()
        {
            PluginFactory.GetDeviceRegistry(); // loads 089's people-counting plug-in, which registers its converter
            var converter = new DispatchingEventDtoConverter();

            var dto = converter.Convert(CoreEvent.CreateChannelEvent(Guid.NewGuid(), new CountersUpdatedEvent(7, 3), null, EventCategories.None));

            var counters = Assert.IsType<PeopleCountersUpdatedEventDto>(dto);
            Assert.Equal("CountersUpdatedEvent", counters.EventName);
            Assert.Equal(7, counters.InCount);
            Assert.Equal(3, counters.OutCount);
        }

        [Fact]
        public void EventOfATypeWithoutItsOwnConverterIsRefused()
        {
            PluginFactory.GetDeviceRegistry();
            var converter = new DispatchingEventDtoConverter();

            // Only the exact type is looked up: a subclass of a registered type has no converter of its own.
            Assert.Contains(typeof(CountersUpdatedEvent), converter.SupportedEventTypes);
            Assert.DoesNotContain(typeof(LaterCountersEvent), converter.SupportedEventTypes);
            Assert.Throws<UnsupportedEventException>(() =>
                converter.Convert(CoreEvent.CreateChannelEvent(Guid.NewGuid(), new LaterCountersEvent(), null, EventCategories.None)));
        }

        // The stand-in camera: each frame it is told to send goes out as an H.264 key frame on the channel's main stream.
        private sealed class H264Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }

            public void Send(Func<int, int, int> luma)
            {
                var frame = new RawH264IFrame(new ByteArrayReference(KeyFrame(luma))) { TimeStamp = DateTime.UtcNow };
                NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(ChannelStreamTypes.SubStreamA, frame));
            }
        }

        // The archive the server makes its analysers with: the events it is handed.
        private sealed class Archive : ArchiveWriter
        {
            public readonly DataQueue<CoreEvent> Events = new DataQueue<CoreEvent>(1000);
            public void WriteEventAsync(CoreEvent coreEvent) { Events.Enqueue(coreEvent); }
            public ArchiveFramesWriter CreateFramesWriterStream(Gardalor.NewArchive.ArchiveTypes archiveType, Guid chanelId) { throw new NotSupportedException(); }
        }

        // A bit writer: fixed bits, Exp-Golomb codes, a NAL unit after a start code with emulation prevention bytes.
        private sealed class Bits
        {
            private readonly List<byte> _bytes = new List<byte>();
            private int _bit;
            public void U(int count, int value) { for (int i = count - 1; i >= 0; i--) Bit((value >> i) & 1); }
            public void Ue(int value) { int v = value + 1, n = 0; while ((v >> n) > 1) n++; U(n, 0); U(n + 1, v); }
            public void Bit(int b) { if (_bit == 0) _bytes.Add(0); if (b != 0) _bytes[_bytes.Count - 1] |= (byte)(0x80 >> _bit); _bit = (_bit + 1) & 7; }
            public void Align() { while (_bit != 0) Bit(0); }
            public void Nal(List<byte> output)
            {
                Bit(1); Align();
                output.AddRange(new byte[] { 0, 0, 0, 1 });
                int zeros = 0;
                foreach (var b in _bytes)
                {
                    if (zeros >= 2 && b <= 3) { output.Add(3); zeros = 0; }
                    output.Add(b);
                    zeros = b == 0 ? zeros + 1 : 0;
                }
            }
        }

        // An H.264 key frame (baseline SPS, PPS, one IDR slice of I_PCM macroblocks) of the picture whose luma at (x, y)
        // is given, grey in colour.
        private static byte[] KeyFrame(Func<int, int, int> luma)
        {
            var output = new List<byte>();
            var sps = new Bits();
            sps.U(8, 0x67); sps.U(8, 66); sps.U(8, 0xC0); sps.U(8, 10);
            sps.Ue(0); sps.Ue(0); sps.Ue(2); sps.Ue(1); sps.U(1, 0);
            sps.Ue(Width / 16 - 1); sps.Ue(Height / 16 - 1); sps.U(1, 1); sps.U(1, 1); sps.U(1, 0); sps.U(1, 0);
            sps.Nal(output);
            var pps = new Bits();
            pps.U(8, 0x68); pps.Ue(0); pps.Ue(0); pps.U(1, 0); pps.U(1, 0); pps.Ue(0); pps.Ue(0); pps.Ue(0);
            pps.U(1, 0); pps.U(2, 0); pps.Ue(0); pps.Ue(0); pps.Ue(0); pps.U(1, 1); pps.U(1, 0); pps.U(1, 0);
            pps.Nal(output);
            var slice = new Bits();
            slice.U(8, 0x65); slice.Ue(0); slice.Ue(7); slice.Ue(0); slice.U(4, 0); slice.Ue(0); slice.U(1, 0); slice.U(1, 0);
            slice.Ue(0); slice.Ue(1);
            for (int mby = 0; mby < Height / 16; mby++)
                for (int mbx = 0; mbx < Width / 16; mbx++)
                {
                    slice.Ue(25);
                    slice.Align();
                    for (int row = 0; row < 16; row++)
                        for (int col = 0; col < 16; col++)
                            slice.U(8, luma(mbx * 16 + col, mby * 16 + row));
                    for (int i = 0; i < 128; i++)
                        slice.U(8, 128);
                }
            slice.Nal(output);
            return output.ToArray();
        }

        // The camera sends a picture; the test waits for the analyser to take it.
        private static void Send(H264Camera camera, ChannelAnalyser analyser, Func<int, int, int> luma)
        {
            var before = analyser.MotionFrameCount;
            camera.Send(luma);
            var watch = Stopwatch.StartNew();
            while (analyser.MotionFrameCount == before && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
            Thread.Sleep(50);
        }

        // The tampering plug-in (082), loaded from the server's library by PluginFactory, registers its analyst; a channel
        // it is attached to, of a device type registered through the host whose camera is a stand-in, is wired as
        // ServerHost.InitOneChannel wires it (the host's camera service, the analyser made with the server's archive, its
        // motion collector on the decoding service). The camera's encoded pictures are decoded and analysed: a chequered
        // scene learned over the analyst's first 15 s, then a covered lens (grey, a block moving), is tampering, and the
        // analyst's alert is handed to the archive as the channel's event from the analyst.
        [Fact]
        public void AnalystPluginOnAStandInCamerasChannelRaisesAnEventTheServerRecords()
        {
            var analystId = new Guid("37EA4B56-949B-4AB7-B8A7-80EB116BF56D");
            EventCatalog.GetReadOnlyECD();
            var host = PluginFactory.GetDeviceRegistry();
            Assert.True(host.Analysts.ContainsKey(analystId));

            var camera = new H264Camera();
            var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
            devType.GetCameraService = (conParams, subParams) => camera;
            host.RegisterDevType(devType);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", IsMotionDetectorEnabled = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
            };
            chDef.AnalyticModules.Add(analystId);

            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var archive = new Archive();
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = host.ConstructCameraService(chDef), EventReceiver = eventReceiver })
            using (var analyser = ServerHost.CreateChannelAnalyser(chDef, null, archive, null, eventReceiver, false, null))
            {
                var request = new IFrameSubscriber(analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                request.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
                ChannelAnalyser.RegisterVideoRequest(request, analyser.MotionDecodingRequest);
                analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                channel.AttachEventQueue(analyser.Id, analyser.EventQueue);
                channel.StartEventsProcessing();
                analyser.StartAllProcessing();

                Send(camera, analyser, (x, y) => (x / 8 + y / 8) % 2 == 0 ? 30 : 220);
                Thread.Sleep(15500);
                for (int i = 0; i < 3; i++)
                {
                    int left = 4 + 8 * i;
                    Send(camera, analyser, (x, y) => x >= left && x < left + 8 && y >= 20 && y < 28 ? 235 : 60);
                }

                CoreEvent alert = null;
                var deadline = DateTime.UtcNow.AddSeconds(60); // a loaded machine
                while (alert == null && DateTime.UtcNow < deadline)
                {
                    var e = archive.Events.Dequeue(1000);
                    if (e != null && e.RawEvent is Tampering.Common.TamperingAlertEvent)
                        alert = e;
                }
                Assert.NotNull(alert);
                Assert.Equal(chDef.Id, alert.ChannelId);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(alert.EventInitiator).ExternalPluginId);
            }
        }
    }
}
