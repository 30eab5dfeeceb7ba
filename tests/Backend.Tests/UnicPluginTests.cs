using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Basic.Exceptions;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Unic UIP-250HD (MacroscopPlugin18) and HI SHARP plug-ins loaded by the server's plug-in host, and channels of
    // the Unic type streaming from stand-in cameras on 127.0.0.1 (TrendNetPluginTests' multipart camera, StandInCameras'
    // HTTP camera): MacroscopPlugin18's MJPEG driver and its MPEG-4 driver Mpeg4FrameProvider3 (on MultipartAvStreamBase,
    // with its VideoFrameSource and SoundFrameSource), which hands on the pictures and the sound.
    [Collection("LogFacade.LogManager")]
    public class UnicPluginTests
    {
        private static readonly Guid Uip250HdType = new Guid("F149B57C-424E-4490-A4EC-D645D52B646C");

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var expected = new Dictionary<Guid, string>
            {
                { Uip250HdType, "Unic UIP-250HD" },
                { new Guid("00CE1965-A37B-45FE-AF61-9CF95FBBF00C"), "HI SHARP IPCAM" },
                { new Guid("D139B331-0B75-4D10-9355-34A71D4297F3"), "HI SHARP NVR" },
            };
            foreach (var type in expected)
                Assert.Equal(type.Value, registry.DevTypes[type.Key].DevTypeBrandName + " " + registry.DevTypes[type.Key].DevTypeModelName);
        }

        // An MJPEG main stream of a UIP-250HD channel is MjpegFrameProvider4 (on JpegAudioStreamBase): it asks for
        // /ipcam/mjpeg.cgi?audiostream=1 on the channel's address and hands each picture part to the server's main stream.
        [Fact]
        public void Uip250HdMjpegChannelStreamsThePicturesOfIpcamMjpegCgi()
        {
            byte[] jpeg = new byte[4000];
            jpeg[0] = 0xFF; jpeg[1] = 0xD8; jpeg[3998] = 0xFF; jpeg[3999] = 0xD9;
            var requests = new List<string>();
            var frames = StreamMainChannel(VideoStreamFormats.MJPEG, typeof(MjpegFrameProvider4), requests, 1, jpeg);
            Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
            lock (requests) Assert.StartsWith("GET /ipcam/mjpeg.cgi?audiostream=1 ", requests[0]);
        }

        // An MPEG-4 main stream is Mpeg4FrameProvider3 (on MultipartAvStreamBase): /ipcam/mpeg4.cgi?audiostream=1, and
        // as the camera sends no sequence header, the base's fixed one goes ahead of the first frame.
        [Fact]
        public void Uip250HdMpeg4ChannelPutsTheFixedSequenceHeaderAheadOfTheFirstFrame()
        {
            byte[] iVop = { 0, 0, 1, 0xB6, 0x10, 1, 2, 3 };
            byte[] pVop = { 0, 0, 1, 0xB6, 0x50, 4, 5 };
            var requests = new List<string>();
            var frames = StreamMainChannel(VideoStreamFormats.MPEG4, typeof(Mpeg4FrameProvider3), requests, 2, iVop, pVop);
            lock (requests) Assert.StartsWith("GET /ipcam/mpeg4.cgi?audiostream=1 ", requests[0]);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
            var data = frames[0].Frame.UndecodedRefData;
            byte[] first = new byte[data.Length];
            Buffer.BlockCopy(data.Buffer, data.Offset, first, 0, first.Length);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1 }, first.Take(5).ToArray());
            Assert.Equal(iVop, first.Skip(first.Length - iVop.Length).ToArray());
        }

        // A UIP-250HD channel of the given main format made by the server's registry, its main stream started as the
        // server starts it against TrendNetPluginTests' stand-in camera sending the parts; the frames it handed to SubStreamA.
        private static List<NewRawFrameEventArgs> StreamMainChannel(VideoStreamFormats format, Type driverType, List<string> requests, int count, params byte[][] parts)
        {
            var camera = TrendNetPluginTests.Camera(requests, parts);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Uip250HdType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= count; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    return frames.ToList();
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        private static readonly byte[] Wav = { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static byte[] Part(string type, byte[] data)
        {
            return Encoding.ASCII.GetBytes("--b\r\nContent-Type: " + type + "\r\nContent-Length: " + data.Length + "\r\n\r\n")
                .Concat(data).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        // MacroscopPlugin18 (Unic UIP-250HD), loaded by the server's plug-in host: a channel of its type with an MPEG-4 main
        // stream gets Mpeg4FrameProvider3, which asks the camera's /ipcam/mpeg4.cgi; the first picture of the mixed stream
        // comes out as an MPEG-4 key frame of the channel's main stream (the base's sequence header before it), each WAV
        // part as a PCM frame of the driver.
        [Fact]
        public void UnicChannelStreamsTheMixedMpeg4PicturesAndSoundOfIpcamMpeg4Cgi()
        {
            var unic = new Guid("F149B57C-424E-4490-A4EC-D645D52B646C");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Unic UIP-250HD", registry.DevTypes[unic].DevTypeBrandName + " " + registry.DevTypes[unic].DevTypeModelName);
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=b",
                Part("image/mpeg4", Vop).Concat(Part("audio/wav", Wav)).ToArray(), new[] { "GET /ipcam/mpeg4.cgi?audiostream=1 HTTP/1.1" });
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = unic, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            var sound = new List<RawPCMFrame>();
            driver.RawFrameReceived += (sender, args) => { if (args.Frame is RawPCMFrame pcmFrame) lock (sound) sound.Add(pcmFrame); };
            try
            {
                Assert.Equal("Mpeg4FrameProvider3", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) lock (sound) return frames.Any(f => f.Frame is RawMPEG4Frame) && sound.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (frames)
            {
                var video = frames.First(f => f.Frame is RawMPEG4Frame);
                Assert.Equal(ChannelStreamTypes.SubStreamA, video.StreamType);
                Assert.IsType<RawMPEG4IFrame>(video.Frame);
            }
            lock (sound)
            {
                var pcm = sound[0];
                Assert.Equal(Wav, pcm.UndecodedRefData.Buffer.Skip(pcm.UndecodedRefData.Offset).Take(pcm.UndecodedRefData.Length).ToArray());
            }
            lock (requests) Assert.Equal("GET /ipcam/mpeg4.cgi?audiostream=1 HTTP/1.1", requests[0]);
        }
    }
}
