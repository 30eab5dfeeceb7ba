using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Apix plug-in (006 ApixDevicePlugin.cs, brand Evidence) loaded by the server's plug-in host, its channels made
    // through the registry and its drivers, each against a stand-in camera on 127.0.0.1:
    // - the Dome/M2 type picks its main stream's driver by the channel's format: an H.264 channel's main stream (the
    //   server's SubStreamA) is the VDG HTTP stream H264CameraSource, read from DeviceStreamsTests' web camera;
    // - the Box/E2 type's sound to the camera is the built UdpAudioUplink;
    // - the output codec reader (OutputCodecResolver) of 006_MideDor/src;
    // - the Bullet/E2 type's RTSP stream (AtEvents.cs's RtspConnectionProvider);
    // - the Apix type's vendor TCP motion feed (TcpFrameProvider3).
    [Collection("LogFacade.LogManager")]
    public class ApixPluginTests
    {
        private static readonly Guid DomeM2 = new Guid("13F585EF-88E7-44A9-9E75-B352006526B4");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet (as VdgStreamTests): the 20-byte header (sync "3297", the channel id at 5, the payload length from
        // byte 12) and the payload.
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

        [Fact]
        public void ApixDomeM2H264ChannelStreamsTheVideoOfTheCamerasVdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Evidence Apix-Dome/M2 (Led, Lite)", types[DomeM2].DevTypeBrandName + " " + types[DomeM2].DevTypeModelName);
            Assert.Equal("Apix-(Box/E2, Box/E3)", types[new Guid("ECD00FD8-0B64-4D17-B48E-BD96A985682E")].DevTypeModelName);
            Assert.Equal("Apix-MiniBullet/M4", types[new Guid("63EE90F0-A253-4A58-AE2A-51D7056073EC")].DevTypeModelName);

            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(1, AnnexB)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=H264<br>") : stream, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "apix", DevTypeId = DomeM2, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<H264CameraSource>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                NewRawFrameEventArgs first;
                lock (frames) first = frames[0];
                Assert.Equal(ChannelStreamTypes.SubStreamA, first.StreamType);
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(first.Frame).UndecodedRefData;
                Assert.Equal(AnnexB, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", requests[0]);
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ApixBoxE2SoundGoesToTheCamerasAudioPortInDatagramsOfTwoHundredBytes()
        {
            // The type's AudioDirect slot (UdpSoundStreamProvider, built as UdpAudioUplink) sends to the camera's
            // port 5432, fixed by its protocol: the stand-in camera listens on a loopback address of its own, so the port
            // is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "apix-box", DevTypeId = new Guid("ECD00FD8-0B64-4D17-B48E-BD96A985682E"),
                    Ip = address.ToString(), Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
                });
                byte[] sound = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();
                try
                {
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        cameraService.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(200).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(200).Take(200).ToArray(), camera.Receive(ref from));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.AudioDirect));
                }
            }
            finally
            {
                camera.Close();
            }
        }

        // OutputCodecResolver (ApixDevicePlugin's GetOutputSoundCodec): the selected option of audio.html picks the codec;
        // G.726 at 24 kbit/s when selected, G.711 for G.711 (64Kbps).
        [Fact]
        public void OutputCodecResolverTakesTheSelectedCodecOfTheAudioPage()
        {
            var requests = new List<string>();
            string selected = "G.726 (24Kbps)";
            var camera = StandInCameras.HttpCamera((line, body) =>
                "<select><option value=\"0\">G.711 (64Kbps)</option><option value=\"1\" selected>" + selected + "</option></select>", requests);
            try
            {
                var conParams = DigitalOutputsControllerTests.Params(camera);
                var codec = OutputCodecResolver.GetOutputCodec(conParams);
                Assert.IsType<Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec>(codec);
                selected = "G.711 (64Kbps)";
                Assert.IsType<Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec>(OutputCodecResolver.GetOutputCodec(conParams));
                Assert.Contains("GET /audio.html HTTP/1.1", DigitalOutputsControllerTests.Lines(requests));
            }
            finally { camera.Stop(); }
        }

        // Apix Bullet/E2, H.264: AtEvents.cs's RtspConnectionProvider takes the RTSP port from the channel's address and
        // the family's path (/h264 for the main stream) and streams the camera's key frame.
        [Fact]
        public void ApixBulletE2ChannelStreamsRtspThroughItsRtspConnectionProvider()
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
                var frames = SpezVisionPluginTests.Stream(new SecChannel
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

    
        // Vendor TCP: the motion feed (TcpFrameProvider3, the driver of 006's Apix type) connects to the camera's port
        // 5656 and raises motion over the whole frame when a 1024-byte block differs from the one before, its end when
        // the next block is the same.
        [Fact]
        public void TcpMotionFeedRaisesMotionOnAChangedBlockAndItsEndOnARepeatedOne()
        {
            var camera = new TcpListener(IPAddress.Loopback, 5656);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = camera.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        foreach (byte fill in new byte[] { 1, 2, 2 })
                        {
                            stream.Write(Enumerable.Repeat(fill, 1024).ToArray(), 0, 1024);
                            Thread.Sleep(300);
                        }
                }
                catch (Exception) { } // the driver hung up
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
            var stream = new TcpFrameProvider3(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<object>();
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                stream.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().ToArray();
                    Assert.Single(motion);
                    Assert.True(events.IndexOf(motion[0]) < events.FindIndex(e => e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent));
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                camera.Stop();
            }
        }

        // When the camera closes the motion feed, the feed stops reading it: no motion is made up from the closed
        // connection after the one change the camera sent.
        [Fact]
        public void TcpMotionFeedRaisesNoMotionAfterTheCameraClosedTheConnection()
        {
            var camera = new TcpListener(IPAddress.Loopback, 5656);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = camera.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        foreach (byte fill in new byte[] { 1, 2, 2 })
                        {
                            stream.Write(Enumerable.Repeat(fill, 1024).ToArray(), 0, 1024);
                            Thread.Sleep(300);
                        }
                }
                catch (Exception) { } // the driver hung up
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
            var stream = new TcpFrameProvider3(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<object>();
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                stream.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent); }, 10000));
                Thread.Sleep(2000);
                lock (events)
                    Assert.Single(events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>());
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                camera.Stop();
            }
        }
    }
}
