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
    // Issue 40: the detectors' plug-ins, loaded by the server's plug-in host (PluginFactory), run by a channel's analyser
    // (wired as ServerHost.InitOneChannel wires one with the server's motion detector) on decoded pictures made here.
    public class DetectorPluginTests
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

        // A channel with the analyst attached, its analyser started; Frame hands it a decoded BGR24 picture taken at the
        // given time, Next waits for the next event of a type the analyst raises.
        private sealed class AnalysedChannel : IDisposable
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
        private static byte[] Scene(int x = 0, int y = 0, int w = 0, int h = 0, byte level = 20)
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

        // The abandoned object analyst (061, its detector library aod64's stand-in) with its default settings (one zone,
        // the whole frame; an alert after 1:30): a box left in the learned scene stands for 90 s of the frames' time and
        // raises the alert for the default zone with the box's place; once taken away, the object's deletion follows.
        [Fact]
        public void AbandonedObjectLeftInTheSceneRaisesTheAlertAndItsRemovalTheDeletion()
        {
            var analystId = new Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124");
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new AnalysedChannel(analystId))
            {
                channel.Frame(Scene(), start);
                for (int i = 1; i <= 14; i++)
                    channel.Frame(Scene(20, 16, 12, 12), start.AddSeconds(10 * i));
                var alert = channel.Next<Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent>();
                Assert.NotNull(alert);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(alert.EventInitiator).ExternalPluginId);
                var raised = (Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent)alert.RawEvent;
                Assert.Equal(20.0 / Width, raised.Rect.X, 1);
                Assert.Equal(16.0 / Height, raised.Rect.Y, 1);

                for (int i = 15; i <= 17; i++)
                    channel.Frame(Scene(), start.AddSeconds(10 * i));
                var deleted = channel.Next<Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent>();
                Assert.NotNull(deleted);
                Assert.Equal(raised.AlertId, ((Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent)deleted.RawEvent).AbanObjId);
            }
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

        // The motion blur analyst (062): the client's request for its mask (MaskRequester's command, as the server hands
        // a client's command to the channel's analyst) gets the channel's zone as 8x8 cells and the zone's blur level.
        [Fact]
        public void MotionBlurMaskCoversTheChannelsBlurZone()
        {
            var analystId = new Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9");
            var zone = new MotionBlur.Common.BlurZone(Guid.NewGuid(), new[] { new System.Windows.Point(0.5, 0), new System.Windows.Point(1, 0.5) }, "z");
            var settings = new MotionBlur.Common.ChannelSpecificSettings(new System.Collections.Generic.List<MotionBlur.Common.BlurZone> { zone }, MotionBlur.Common.BlurOptions.High);
            using (var channel = new AnalysedChannel(analystId, settings))
            {
                var result = Assert.IsType<MotionBlur.Common.MotionBlurGetMaskAndSettingsCommandResult>(
                    channel.Command(analystId, new MotionBlur.Common.MotionBlurGetMaskAndSettingsCommand(Width, Height)));
                Assert.Equal(MotionBlur.Common.BlurOptions.High, result.BlurOptions);
                Assert.Equal(new[] { 6, 8 }, new[] { result.MotionMask.GetLength(0), result.MotionMask.GetLength(1) });
                Assert.Equal(1, result.MotionMask[0, 7]);
                Assert.Equal(1, result.MotionMask[2, 4]);
                Assert.Equal(0, result.MotionMask[0, 3]);
                Assert.Equal(0, result.MotionMask[3, 7]);
            }
        }

        // Issue 41: the activity monitoring analyst (099, its server plug-in ActivityMonitoringServerPlugin) with its
        // default zone (the whole frame), which starts active: after the motion of a box (the zones are laid over the
        // motion map's size then), a still scene (no motion map) lets the zone's activity fade over its inactive time (a
        // minute) until the zone's inactivity alarm is raised.
        [Fact]
        public void StillSceneMakesTheActivityZoneInactive()
        {
            var analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new AnalysedChannel(analystId))
            {
                channel.Frame(Scene(), start);
                channel.Frame(Scene(20, 16, 12, 12), start.AddSeconds(10));
                for (int i = 2; i <= 30; i++)
                    channel.Frame(Scene(), start.AddSeconds(10 * i));
                var inactive = channel.Next<ActivityMonitoring.Common.ActivityMonitoringInactiveEvent>();
                Assert.NotNull(inactive);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(inactive.EventInitiator).ExternalPluginId);
            }
        }
    }
}
