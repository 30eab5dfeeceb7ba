using System;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's motion detection on a channel, wired as ServerHost.InitOneChannel wires a channel whose config
    // enables the server's motion detector: the analyser's motion collector is the decoding service's synchronous
    // distributor over the live channel, the analyser runs the plug-in's detector on what it hands over, and motion
    // goes out as channel events through the channel's event receiver.
    public class ChannelMotionTests
    {
        private const int Width = 64, Height = 48;

        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(ChannelStreamTypes t, RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(t, f)); }
        }

        private sealed class ServerChannel : IDisposable
        {
            public FrameDecodingService Service;
            public ChannelAnalyser Analyser;
            public RealTimeCameraChannel Channel;
            public readonly DataQueue<CoreEvent> Events = new DataQueue<CoreEvent>(100);

            public void Dispose()
            {
                Analyser.Dispose();
                Channel.Dispose();
            }
        }

        // The part of ServerHost.InitOneChannel that wires the analyser, its motion collector and its events.
        private static ServerChannel Open(SecChannel chDef)
        {
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var binding = registry.Resolve<IChannelBindingSource>();

            var result = new ServerChannel { Service = registry.Resolve<FrameDecodingService>() };
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            result.Channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver };
            result.Analyser = ServerHost.CreateChannelAnalyser(chDef, null, null, null, eventReceiver, false, null);
            if (chDef.IsMotionDetectorEnabled && !chDef.IsCamMDEnabled)
            {
                var request = new IFrameSubscriber(result.Analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    result.Analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, result.Analyser.MotionDecodingRequest);
                result.Analyser.MotionDetectionCollector = binding.CreateCpuSyncDistributor(result.Channel, ChannelStreamTypes.SubStreamA, request);
            }
            result.Channel.AttachEventQueue(result.Analyser.Id, result.Analyser.EventQueue);
            result.Channel.AttachEventQueue(Guid.NewGuid(), result.Events);
            result.Channel.StartEventsProcessing();
            result.Analyser.StartAllProcessing();
            return result;
        }

        // A grey picture with a white 8x8 block at (x, y), as the decoding service holds a decoded BGR24 picture.
        private static IDecodedFrame Picture(FrameDecodingService service, int x, int y)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < data.Length; i++) data[i] = 60;
            for (int row = y; row < y + 8; row++)
                for (int col = x; col < x + 8; col++)
                    for (int c = 0; c < 3; c++) data[(row * Width + col) * 3 + c] = 250;
            return (IDecodedFrame)((FrameServiceFactory)service).CreateByteSource(data, Width, Height);
        }

        // Hands the collector a decoded picture as the decoding system does (MotionDecodingTests decode one), and waits
        // for the analyser to take it.
        private static void Decoded(ServerChannel ch, int x, int y)
        {
            Decoded(ch, Picture(ch.Service, x, y));
        }

        private static void Decoded(ServerChannel ch, IDecodedFrame picture)
        {
            var collector = ch.Analyser.MotionDetectionCollector;
            ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded, picture);
            var watch = Stopwatch.StartNew();
            while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Thread.Sleep(50);
        }

        [Fact]
        public void MovingPictureOnAChannelWithMotionDetectionRaisesMotionEvents()
        {
            using (var ch = Open(new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true }))
            {
                Decoded(ch, 4, 20);
                Decoded(ch, 4, 20);
                Assert.Null(ch.Events.Dequeue(0));

                Decoded(ch, 12, 20);
                var motion = ch.Events.Dequeue(2000);
                Assert.IsType<MotionDetectionEvent>(motion.RawEvent);
                Assert.Equal(ch.Channel.ChannelId, motion.ChannelId);

                Decoded(ch, 12, 20);
                Assert.IsType<NoMotionDetectionEvent>(ch.Events.Dequeue(2000).RawEvent);
                Assert.Null(ch.Events.Dequeue(0));
                Assert.Equal(4, ch.Analyser.MotionFrameCount);
            }
        }

        // A decoded picture whose buffer is shorter than its size says (the decoding service does not check it) makes the
        // detector fail; the analyser logs it and goes on, and motion in the pictures after it is still seen.
        [Fact]
        public void PictureTheDetectorFailsOnDoesNotStopTheAnalyser()
        {
            using (var ch = Open(new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true }))
            {
                Decoded(ch, (IDecodedFrame)((FrameServiceFactory)ch.Service).CreateByteSource(new byte[10], Width, Height));
                Decoded(ch, 4, 20);
                Decoded(ch, 12, 20);

                Assert.IsType<MotionDetectionEvent>(ch.Events.Dequeue(2000).RawEvent);
                Assert.Equal(3, ch.Analyser.MotionFrameCount);
            }
        }

        // While the registry's switch is off the analyser takes the pictures without analysing them: a moving picture
        // raises nothing; switched on again, the detector starts from the next picture.
        [Fact]
        public void SwitchedOffAnalyserRaisesNoMotion()
        {
            using (var ch = Open(new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true }))
            {
                ch.Analyser._analysisSwitch._analysisEnabled = false;
                Decoded(ch, 4, 20);
                Decoded(ch, 12, 20);
                Assert.Null(ch.Events.Dequeue(0));

                ch.Analyser._analysisSwitch._analysisEnabled = true;
                Decoded(ch, 4, 20);
                Decoded(ch, 12, 20);
                Assert.IsType<MotionDetectionEvent>(ch.Events.Dequeue(2000).RawEvent);
            }
        }
    }
}
