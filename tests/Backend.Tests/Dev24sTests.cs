using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Linq;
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
    // Devices (issues 24, 29-31), part dev24s (session 19): the Axis helper AxisStreamingSource (in on the joined AudioCodec =
    // CodecBase) reads the camera's audio codec from /axis-cgi/param.cgi of a stand-in camera on 127.0.0.1; MacroscopPlugin18's
    // MPEG-4 driver Mpeg4FrameProvider3 (on MultipartAvStreamBase, its VideoFrameSource/SoundFrameSource joined) streams
    // from part dev24j's stand-in HTTP camera.
    [Collection("LogFacade.LogManager")] // the stream logs through the host's camera log manager
    public class Dev24sTests
    {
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
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=b",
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

        // A camera answering each request once with `body` (Content-Length set), recording the request lines.
        private static TcpListener Camera(List<string> requests, string body)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString().Split('\r')[0]);
                            var content = Encoding.ASCII.GetBytes(body);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                            stream.Write(content, 0, content.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static object CreateAudioCodec(string parameters, List<string> requests)
        {
            var camera = Camera(requests, parameters);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "root", "pass", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(CodecBase).Assembly.GetType("AxisStreamingSource", true);
                var source = Activator.CreateInstance(type, conParams, null);
                try
                {
                    return type.GetMethod("CreateAudioCodec").Invoke(source, null);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's parameter list names G.726 at 32 kbit/s: the codec handed to the sound assembler is a G726Codec of that rate.
        [Fact]
        public void AxisStreamingSourceReadsTheAudioCodecFromTheCamerasParameters()
        {
            var requests = new List<string>();
            var codec = CreateAudioCodec("root.Audio.A0.AudioEncoding=g726\r\nroot.Audio.A0.BitRate=32000\r\nroot.Audio.A0.SampleRate=8000\r\n", requests);
            var g726 = Assert.IsType<G726Codec>(codec);
            Assert.Equal(32000, g726.Bitrate);
            lock (requests) Assert.Equal("GET /axis-cgi/param.cgi?action=list HTTP/1.1", requests[0]);
        }

        // A parameter list without the audio encoder's rate is refused as unparsable.
        [Fact]
        public void AxisStreamingSourceRefusesAParameterListWithoutTheAudioRates()
        {
            Assert.Throws<ParsingException>(() => CreateAudioCodec("root.Audio.A0.AudioEncoding=g711\r\n", new List<string>()));
        }
    }
}
