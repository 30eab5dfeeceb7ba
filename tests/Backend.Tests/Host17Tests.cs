using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 23, part host17: an analyst plug-in loaded by the server's plug-in host runs on a channel fed by a stand-in
    // camera (its device type registered through the host, its camera service made by the host as ServerHost.InitOneChannel
    // makes one) and raises an event that the server records (the analyser hands the channel's events to its archive).
    public class Host17Tests
    {
        private const int Width = 64, Height = 48;

        // The stand-in camera: each frame it is told to send goes out as an H.264 key frame on the channel's main stream.
        private sealed class Camera : ICameraServiceProvider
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
        private static void Send(Camera camera, ChannelAnalyser analyser, Func<int, int, int> luma)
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

            var camera = new Camera();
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
