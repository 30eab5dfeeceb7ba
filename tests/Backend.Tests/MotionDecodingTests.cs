using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's motion detection fed by the decoding service itself: the camera's encoded H.264 frames go through
    // the live channel to the analyser's motion collector (the decoding service's synchronous distributor, asked for
    // VideoRequiredTypes.Motion | Scene as ServerHost.InitOneChannel asks), which decodes them; the analyser runs the
    // plug-in's detector on the decoded pictures and raises motion as channel events.
    public class MotionDecodingTests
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

        // A bit writer for the H.264 units below: fixed bits, Exp-Golomb codes, byte alignment.
        private sealed class Bits
        {
            private readonly List<byte> _bytes = new List<byte>();
            private int _bit;
            public void U(int count, int value) { for (int i = count - 1; i >= 0; i--) Bit((value >> i) & 1); }
            public void Ue(int value) { int v = value + 1, n = 0; while ((v >> n) > 1) n++; U(n, 0); U(n + 1, v); }
            public void Bit(int b) { if (_bit == 0) _bytes.Add(0); if (b != 0) _bytes[_bytes.Count - 1] |= (byte)(0x80 >> _bit); _bit = (_bit + 1) & 7; }
            public void Align() { while (_bit != 0) Bit(0); }
            public void Trailing() { Bit(1); Align(); }
            // A NAL unit after a start code, with emulation prevention bytes.
            public void WriteNal(List<byte> output)
            {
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

        // An H.264 frame of the moving picture (Width x Height, a grey picture with a white 8x8 block at (x, y), every
        // macroblock I_PCM): a key frame (baseline SPS, PPS, one IDR slice), or a dependent frame numbered frameNum in its
        // group (one P slice).
        private static byte[] Frame(int x, int y, int frameNum)
        {
            var output = new List<byte>();
            var key = frameNum == 0;
            if (key)
            {
                var sps = new Bits();
                sps.U(8, 0x67); sps.U(8, 66); sps.U(8, 0xC0); sps.U(8, 10);
                sps.Ue(0); sps.Ue(0); sps.Ue(2); sps.Ue(1); sps.U(1, 0);
                sps.Ue(Width / 16 - 1); sps.Ue(Height / 16 - 1); sps.U(1, 1); sps.U(1, 1); sps.U(1, 0); sps.U(1, 0);
                sps.Trailing();
                sps.WriteNal(output);
                var pps = new Bits();
                pps.U(8, 0x68); pps.Ue(0); pps.Ue(0); pps.U(1, 0); pps.U(1, 0); pps.Ue(0); pps.Ue(0); pps.Ue(0);
                pps.U(1, 0); pps.U(2, 0); pps.Ue(0); pps.Ue(0); pps.Ue(0); pps.U(1, 1); pps.U(1, 0); pps.U(1, 0);
                pps.Trailing();
                pps.WriteNal(output);
            }
            var slice = new Bits();
            if (key)
            {
                slice.U(8, 0x65); slice.Ue(0); slice.Ue(7); slice.Ue(0); slice.U(4, 0); slice.Ue(0);
                slice.U(1, 0); slice.U(1, 0);
            }
            else
            {
                slice.U(8, 0x41); slice.Ue(0); slice.Ue(5); slice.Ue(0); slice.U(4, frameNum);
                slice.U(1, 0); slice.U(1, 0); slice.U(1, 0);
            }
            slice.Ue(0); slice.Ue(1);
            for (int mby = 0; mby < Height / 16; mby++)
                for (int mbx = 0; mbx < Width / 16; mbx++)
                {
                    if (!key)
                        slice.Ue(0);
                    slice.Ue(key ? 25 : 30);
                    slice.Align();
                    for (int row = 0; row < 16; row++)
                        for (int col = 0; col < 16; col++)
                        {
                            int px = mbx * 16 + col, py = mby * 16 + row;
                            slice.U(8, px >= x && px < x + 8 && py >= y && py < y + 8 ? 235 : 60);
                        }
                    for (int i = 0; i < 128; i++)
                        slice.U(8, 128);
                }
            slice.Trailing();
            slice.WriteNal(output);
            return output.ToArray();
        }

        private sealed class ServerChannel : IDisposable
        {
            public ChannelAnalyser Analyser;
            public RealTimeCameraChannel Channel;
            public Camera Camera = new Camera();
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

            var result = new ServerChannel();
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            result.Channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = result.Camera, EventReceiver = eventReceiver };
            result.Analyser = ServerHost.CreateChannelAnalyser(chDef, null, null, null, eventReceiver, false, null);
            var request = new IFrameSubscriber(result.Analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                result.Analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
            request.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
            ChannelAnalyser.RegisterVideoRequest(request, result.Analyser.MotionDecodingRequest);
            result.Analyser.MotionDetectionCollector = binding.CreateCpuSyncDistributor(result.Channel, ChannelStreamTypes.SubStreamA, request);
            result.Channel.AttachEventQueue(result.Analyser.Id, result.Analyser.EventQueue);
            result.Channel.AttachEventQueue(Guid.NewGuid(), result.Events);
            result.Channel.StartEventsProcessing();
            result.Analyser.StartAllProcessing();
            return result;
        }

        // The camera sends one encoded frame of the moving picture (frameNum 0: a key frame); the test waits for the
        // analyser to take it.
        private static void Send(ServerChannel ch, int x, int y, int frameNum)
        {
            var before = ch.Analyser.MotionFrameCount;
            var bytes = new ByteArrayReference(Frame(x, y, frameNum));
            var frame = frameNum == 0 ? (RawFrame)new RawH264IFrame(bytes) : new RawH264PFrame(bytes);
            frame.TimeStamp = DateTime.UtcNow;
            ch.Camera.Send(ChannelStreamTypes.SubStreamA, frame);
            var watch = Stopwatch.StartNew();
            while (ch.Analyser.MotionFrameCount == before && watch.ElapsedMilliseconds < 1500)
                Thread.Sleep(10);
            Thread.Sleep(250);
        }

        [Fact]
        public void EncodedMovingPictureOnAChannelWithMotionDetectionRaisesMotionEvents()
        {
            using (var ch = Open(new SecChannel { Id = Guid.NewGuid(), Name = "cam", IsMotionDetectorEnabled = true }))
            {
                Send(ch, 4, 20, 0);
                Send(ch, 4, 20, 1);
                Assert.Null(ch.Events.Dequeue(0));

                Send(ch, 36, 20, 2);
                var motion = ch.Events.Dequeue(2000);
                Assert.NotNull(motion);
                Assert.IsType<MotionDetectionEvent>(motion.RawEvent);
                Assert.Equal(ch.Channel.ChannelId, motion.ChannelId);

                Send(ch, 36, 20, 3);
                Assert.IsType<NoMotionDetectionEvent>(ch.Events.Dequeue(2000).RawEvent);
                Assert.Equal(4, ch.Analyser.MotionFrameCount);
            }
        }

        // What the motion request gets from the decoding service: the decoded key frame as 24-bit rows of the frame's
        // size (not a converted picture in a 32-bit format the frame does not hand on), the block where the camera's
        // picture has it.
        [Fact]
        public void MotionRequestGetsTheDecodedPictureAs24BitRows()
        {
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var camera = new Camera();
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = camera })
            {
                var request = new IFrameSubscriber(Guid.NewGuid(), VideoRequiredTypes.Motion | VideoRequiredTypes.Scene, 5);
                var collector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                try
                {
                    var frame = new RawH264IFrame(new ByteArrayReference(Frame(16, 24, 0))) { TimeStamp = DateTime.UtcNow };
                    camera.Send(ChannelStreamTypes.SubStreamA, frame);
                    IDecodedFrame decoded = null;
                    var watch = Stopwatch.StartNew();
                    while ((decoded = collector.DecodeNext(true)) == null && watch.ElapsedMilliseconds < 2000)
                        Thread.Sleep(10);

                    var image = Assert.IsType<ReferencedVideoFrame>(decoded).GetImageData();
                    Assert.Equal(Width, image.Width);
                    Assert.Equal(Height, image.Height);
                    Assert.Equal(Width * Height * 3, image.Data.Length);
                    Assert.InRange(image.Data[(28 * Width + 20) * 3], 200, 255);
                    Assert.InRange(image.Data[(8 * Width + 40) * 3 + 2], 35, 70);
                    ((IDisposable)decoded).Dispose();
                }
                finally
                {
                    collector.Dispose();
                }
            }
        }
    }
}
