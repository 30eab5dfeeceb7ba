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

        // A grey scene (level 120) with, where given, a dark box (level 20) of w x h pixels at x, y.
        private static byte[] Scene(int x = 0, int y = 0, int w = 0, int h = 0)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < Width * Height; i++)
            {
                int col = i % Width, row = i / Width;
                var inBox = col >= x && col < x + w && row >= y && row < y + h;
                data[i * 3] = data[i * 3 + 1] = data[i * 3 + 2] = (byte)(inBox ? 20 : 120);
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
    }
}
