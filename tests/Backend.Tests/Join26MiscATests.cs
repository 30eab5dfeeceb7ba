using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part misc26a, session 26): the first commit's own drivers joined to the plug-ins that name them, each
    // streamed through the plug-in as the server's plug-in host registers it, from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join26MiscATests
    {
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            packet[13] = (byte)(payload.Length >> 7);
            packet[14] = (byte)(payload.Length >> 15);
            payload.CopyTo(packet, 20);
            return packet;
        }

        private static List<NewRawFrameEventArgs> Stream(SecChannel channel, Type driverType, List<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // SpezVision SVI-101, MPEG-4: VidigiVideoDevice.cs's VideoStreamProvider reads the VDG stream /GetStream.cgi?Video=0
        // (no codec query first) and hands its video packets (channel 1) to the MPEG-4 decoder: the I-VOP is a key frame.
        [Fact]
        public void SpezVisionMpeg4ChannelStreamsTheVdgVideoThroughTheFirstCommitsVideoStreamProvider()
        {
            byte[] vol = { 0, 0, 1, 0x20, 8, 8, 8 };
            byte[] iVop = { 0, 0, 1, 0xB6, 0x10, 1, 2, 3 };
            byte[] pVop = { 0, 0, 1, 0xB6, 0x50, 4, 5 };
            var requests = new List<string>();
            var stream = VdgPacket(1, vol.Concat(iVop).ToArray()).Concat(VdgPacket(1, pVop)).Concat(VdgPacket(1, pVop)).ToArray();
            var camera = Dev5moTests.HttpCamera(path => stream, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "svi101", DevTypeId = new Guid("3E8DE3DC-A71B-4E13-9B31-22B5DA220D18"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(VideoStreamProvider), requests);
                var data = Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame).UndecodedRefData;
                Assert.Equal(iVop, data.Buffer.Skip(data.Offset + data.Length - iVop.Length).Take(iVop.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // Apix Bullet/E2, H.264: AtEvents.cs's RtspConnectionProvider takes the RTSP port from the channel's address and
        // the family's path (/h264 for the main stream) and streams the camera's key frame.
        [Fact]
        public void ApixBulletE2ChannelStreamsRtspThroughTheFirstCommitsRtspConnectionProvider()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            // One STAP-A: SPS, PPS and the IDR slice.
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "e2", DevTypeId = new Guid("398DA2D6-7F2E-45CA-A2D7-30CD19382F31"),
                    Ip = "127.0.0.1:" + port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                }, typeof(RtspConnectionProvider), requests);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/h264 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
        // Beward N13xxx/N35110: MotionStream.cs's MotionStream reads the camera's motion stream
        // /cgi-bin/admin/detection?type=motion&group=0,1,2,3,4,5 (parts split at "--myboundary") through the first
        // commit's MotionDetectionHelper: a part's "mdN=on" is motion, "mdN=off" its end.
        [Fact]
        public void BewardNSeriesMotionDetectionStreamReportsTheCamerasMotionPartsThroughTheFirstCommitsMotionStream()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => System.Text.Encoding.ASCII.GetBytes(
                "--myboundary\r\nContent-Type: text/plain\r\n\r\nmd0=on\r\n--myboundary\r\nContent-Type: text/plain\r\n\r\nmd0=off\r\n--myboundary\r\n"), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "beward-md", DevTypeId = new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                // The type's motion detection slot (no server stream kind maps it, so the stream is run as DevPlug99Tests runs one).
                var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                Assert.Equal(typeof(MotionStream), cameraService.StreamClasses[ChannelStreamTypes.MotionDetection]);
                var stream = new MotionStream(channel.ExtractConnectionParameters(), channel.MainStreamSettings);
                var events = new List<object>();
                stream.EventReceived += (sender, e) =>
                {
                    if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                        lock (events) events.Add(e.Event);
                };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        Assert.IsType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>(events[0]);
                        Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(events[1]);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/admin/detection?type=motion&group=0,1,2,3,4,5 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
