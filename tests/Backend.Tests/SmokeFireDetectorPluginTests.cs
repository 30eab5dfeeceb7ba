using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using SmokeFireDetectorLogic;
using Tampering.Common;
using Xunit;
using Strings = Localization.Strings;

namespace Backend.Tests
{
    // The smoke and fire detector plug-ins. The analyst, loaded by the server's plug-in host (PluginFactory), is run by a
    // channel's analyser (wired as ServerHost.InitOneChannel wires one with the server's motion detector) on decoded
    // pictures made here (AnalysedChannel and Scene, which the other detectors' tests use too). The client plug-in
    // (103's SmokeFireDetectorClientPlugin), loaded by the server's plug-in host from the library, registers its analyst
    // client and visualizers for the analyst; its warning view model keeps the reported statuses. The settings window and
    // the visualizers draw with WPF, which does not run under Mono.
    public class SmokeFireDetectorPluginTests
    {
        internal const int Width = 64, Height = 48;

        internal sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        // A channel with the analyst attached, its analyser started; Frame hands it a decoded BGR24 picture taken at the
        // given time, Next waits for the next event of a type the analyst raises.
        internal sealed class AnalysedChannel : IDisposable
        {
            private readonly RealTimeCameraChannel _channel;
            private readonly ChannelAnalyser _analyser;
            private readonly ServerEventReceiver _eventReceiver;
            private readonly DataQueue<CoreEvent> _events = new DataQueue<CoreEvent>(1000);

            public AnalysedChannel(Guid analystId, object settings = null)
            {
                Assert.True(PluginFactory.GetDeviceRegistry().Analysts.ContainsKey(analystId));
                var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true };
                chDef.AnalyticModules.Add(analystId);
                if (settings != null)
                    chDef.AnalystsSettings[analystId] = BinarySerializer.Serialize(settings);
                var registry = new ServiceRegistry2();
                new FrameModule().RegisterServices(registry, null);
                registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
                registry.Register<ICommonConfigReader, CommonConfigHolder>();
                registry.RegisterInstance(new CommonConfig());
                _eventReceiver = new ServerEventReceiver(chDef.Id);
                _eventReceiver.Start();
                _channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = _eventReceiver };
                _analyser = ServerHost.CreateChannelAnalyser(chDef, null, null, null, _eventReceiver, false, null);
                var request = new IFrameSubscriber(_analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    _analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, _analyser.MotionDecodingRequest);
                _analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(_channel, ChannelStreamTypes.SubStreamA, request);
                _channel.AttachEventQueue(_analyser.Id, _analyser.EventQueue);
                _channel.AttachEventQueue(Guid.NewGuid(), _events);
                _channel.StartEventsProcessing();
                _analyser.StartAllProcessing();
            }

            public void Frame(byte[] bgr, DateTime time)
            {
                var frame = new BmpFrame(ByteArrayFactory.Create(bgr), Width, Height);
                frame.InitializeDecodedData();
                frame.TimeStamp = frame.ReceivedTime = time;
                var collector = _analyser.MotionDetectionCollector;
                ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded, new SharedFrameView(frame));
                var watch = Stopwatch.StartNew();
                while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 3000)
                    Thread.Sleep(5);
                Thread.Sleep(50);
            }

            public object Command(Guid analystId, object command)
            {
                return _analyser.ProcessRequest(0, analystId, command);
            }

            public CoreEvent Next<T>() where T : RawEvent
            {
                var deadline = DateTime.UtcNow.AddSeconds(60); // a loaded machine
                while (DateTime.UtcNow < deadline)
                {
                    var e = _events.Dequeue(1000);
                    if (e != null && e.RawEvent is T)
                        return e;
                }
                return null;
            }

            public void Dispose()
            {
                _analyser.Dispose();
                _channel.Dispose();
            }
        }

        // A grey scene (level 120) with, where given, a box of w x h pixels at x, y (dark, level 20, unless given).
        internal static byte[] Scene(int x = 0, int y = 0, int w = 0, int h = 0, byte level = 20)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < Width * Height; i++)
            {
                int col = i % Width, row = i / Width;
                var inBox = col >= x && col < x + w && row >= y && row < y + h;
                data[i * 3] = data[i * 3 + 1] = data[i * 3 + 2] = (byte)(inBox ? level : 120);
            }
            return data;
        }

        // The smoke and fire detector's analyst (026, its smoke library sfd64's stand-in, the classifier shipped beside
        // the program) with smoke alone: a pale grey cloud over the learned scene raises the smoke alarm with the cloud's
        // place once the detector gives results (a minute after its start).
        [Fact]
        public void SmokeOverTheSceneRaisesTheSmokeAlarm()
        {
            var analystId = new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new AnalysedChannel(analystId, new SmokeFireDetectorLogic.SmokeFireDetectorSettings { DetectSmoke = true }))
            {
                channel.Frame(Scene(), start);
                var started = Stopwatch.StartNew();
                for (int i = 1; i <= 10; i++)
                    channel.Frame(Scene(16, 16, 24, 16, 180), start.AddSeconds(i));
                Thread.Sleep(TimeSpan.FromSeconds(62) - started.Elapsed);
                channel.Frame(Scene(16, 16, 24, 16, 180), start.AddSeconds(70));
                var alarm = channel.Next<SmokeFireDetectorLogic.SmokeAlarmEvent>();
                Assert.NotNull(alarm);
                var rect = ((SmokeFireDetectorLogic.SmokeAlarmEvent)alarm.RawEvent).Rect;
                Assert.Equal(0.25, rect.X, 1);
                Assert.Equal(0.33, rect.Y, 1);
            }
        }

        // The same analyst with fire alone (the computer-vision logic): a flickering orange flame (two fire colours by
        // turns) in the learned scene raises the fire alarm with the flame's place.
        [Fact]
        public void FlickeringFlameRaisesTheFireAlarm()
        {
            var analystId = new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
            var settings = new SmokeFireDetectorLogic.SmokeFireDetectorSettings { DetectFire = true, FireLogicType = SmokeFireDetectorLogic.FireLogicType.FireLogicYastr };
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new AnalysedChannel(analystId, settings))
            {
                channel.Frame(Scene(), start);
                for (int i = 1; i <= 8; i++)
                {
                    var frame = Scene();
                    for (int row = 16; row < 32; row++)
                    {
                        for (int col = 16; col < 40; col++)
                        {
                            int at = (row * Width + col) * 3;
                            frame[at] = 0;
                            frame[at + 1] = (byte)(i % 2 == 0 ? 160 : 120);
                            frame[at + 2] = 255;
                        }
                    }
                    channel.Frame(frame, start.AddSeconds(i));
                }
                var alarm = channel.Next<SmokeFireDetectorLogic.FireAlarmEvent>();
                Assert.NotNull(alarm);
                var rect = ((SmokeFireDetectorLogic.FireAlarmEvent)alarm.RawEvent).Rect;
                Assert.InRange(rect.X, 0.2, 0.3);
                Assert.InRange(rect.Y, 0.28, 0.38);
            }
        }

        // 026's smoke region locator: smoke only in the top row of its 8-pixel cells still gives its place, once the
        // frames that hold back one-frame flashes have passed.
        [Fact]
        public void SmokeOnlyInTheTopRowOfCellsGivesItsRegion()
        {
            var locator = new SmokeRegionDetector(0);
            var motions = new DoubleMatrix(64, 64);
            for (int i = 0; i < 64 * 8; i++)
                motions.Data[i] = 1;
            var regions = locator.FindRegions(motions);
            for (int frame = 1; frame < 4; frame++)
                regions = locator.FindRegions(motions);
            Assert.Equal(new System.Windows.Int32Rect(0, 0, 64, 8), Assert.Single(regions));
        }

        // 103's smoke and fire warning view model (the older visualiser's notification panel): each kind of status
        // reported stays in the text, another status event rebuilds it from those recorded, a debug event replaces it.
        [Fact]
        public void SmokeFireWarningsStayUntilADebugLineReplacesThem()
        {
            var viewModel = new SmokeFireWarningViewModel();

            viewModel.HandleStatusEvent(new ModuleNotInstalledEvent());
            viewModel.HandleStatusEvent(new GpuNotWorkingEvent());
            viewModel.HandleStatusEvent(new StatusEvent());
            var nl = Environment.NewLine;
            Assert.Equal(Strings.Plugins.NeuroLibFull + nl + Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader + nl, viewModel.WarningText);

            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            viewModel.HandleFireDebugEvent(new FireDebugEvent("flame 0.8", time));
            Assert.Equal(time.ToLocalTime().ToString("T") + nl + "flame 0.8", viewModel.WarningText);
        }

        [Fact]
        public void SmokeFireClientPluginRegistersFireAndSmokeVisualizersForTheSmokeFireAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "SmokeFireDetectorAnalystClient");
            Assert.Equal(new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220"), client.GUID);
            foreach (var name in new[] { "FireVisualiser", "SmokeVisualiser" })
                Assert.Equal(new[] { client.GUID }, registry.RTVisualizers.Single(p => p.Key.Name == name).Value);
        }
    }
}
