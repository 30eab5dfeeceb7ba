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
    // The server's motion detection fed by the decoding service itself: the camera's encoded H.264 frames go through the
    // live channel to the analyser's motion collector (the decoding service's synchronous distributor, asked for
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

        // An H.264 key frame (baseline SPS, PPS, one IDR slice of I_PCM macroblocks, Width x Height): a grey picture with
        // a white 8x8 block at (x, y).
        private static byte[] KeyFrame(int x, int y, int idrId)
        {
            var output = new List<byte>();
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
            var slice = new Bits();
            slice.U(8, 0x65); slice.Ue(0); slice.Ue(7); slice.Ue(0); slice.U(4, 0); slice.Ue(idrId);
            slice.U(1, 0); slice.U(1, 0); slice.Ue(0); slice.Ue(1);
            for (int mby = 0; mby < Height / 16; mby++)
                for (int mbx = 0; mbx < Width / 16; mbx++)
                {
                    slice.Ue(25);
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

        private static int _idr;

        // The camera sends one encoded key frame of the moving picture; the test waits for the analyser to take it.
        private static void Send(ServerChannel ch, int x, int y)
        {
            var before = ch.Analyser.MotionFrameCount;
            var frame = new RawH264IFrame(new ByteArrayReference(KeyFrame(x, y, _idr++ & 1)));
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
                Send(ch, 4, 20);
                Send(ch, 4, 20);
                Assert.Null(ch.Events.Dequeue(0));

                Send(ch, 36, 20);
                var motion = ch.Events.Dequeue(2000);
                Assert.NotNull(motion);
                Assert.IsType<MotionDetectionEvent>(motion.RawEvent);
                Assert.Equal(ch.Channel.ChannelId, motion.ChannelId);

                Send(ch, 36, 20);
                Assert.IsType<NoMotionDetectionEvent>(ch.Events.Dequeue(2000).RawEvent);
                Assert.Equal(4, ch.Analyser.MotionFrameCount);
            }
        }
    }
}
