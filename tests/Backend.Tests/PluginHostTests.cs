using System;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 23: what the plug-ins register through IPluginHost, loaded by the server's plug-in host (PluginFactory) and
    // used by the running server's parts.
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
    }
}
