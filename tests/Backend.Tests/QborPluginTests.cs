using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The QBOR plug-in (QborCameraPlugin.cs) loaded by the server's plug-in host: a WF2 channel made through the
    // registry as the server makes it plays its H.264 stream (H264StreamProvider9) against DeviceStreamsTests' web
    // camera and DevicePluginChannelTests' RTSP camera on 127.0.0.1; the sound uplink posts to a stand-in speaker
    // camera; the inputs helper of the QBOR OD2025HD reads the camera's input states.
    [Collection("LogFacade.LogManager")]
    public class QborPluginTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the QBOR types; a WF2 channel's H.264 main stream asks the camera's web port for its RTSP
        // port (/config.cgi), then plays /h264/media.amp there and hands on the key frame.
        [Fact]
        public void QborChannelPlaysTheMediaAmpStreamOnTheRtspPortTheCameraNames()
        {
            var wf2 = new Guid("6F945EAB-3DA2-49B1-ACBC-A4C2F9045EEE");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("QBOR WF2", registry.DevTypes[wf2].DevTypeBrandName + " " + registry.DevTypes[wf2].DevTypeModelName);
            Assert.Equal("QBOR E5", registry.DevTypes[new Guid("EA11CA95-FB07-4117-9DAA-2CC6F59CD06C")].DevTypeBrandName + " " + registry.DevTypes[new Guid("EA11CA95-FB07-4117-9DAA-2CC6F59CD06C")].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var web = StandInCameras.HttpCamera(path => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "qbor", DevTypeId = wf2, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<H264StreamProvider9>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /config.cgi?action=list&group=Network.RTSP.Port ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/h264/media.amp?resolution=1600x1200 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // A camera on loopback: it answers the sound-settings query (GET) with its codec and keeps what a POST sends.
        private sealed class SpeakerCamera
        {
            public readonly int Port;
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public string PostHeader;
            public byte[] PostBody;
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public SpeakerCamera(string audioSettings, int bodyLength)
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Serve(client, audioSettings, bodyLength)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception)
                    {
                        // the listener was stopped
                    }
                }) { IsBackground = true }.Start();
            }

            private void Serve(TcpClient client, string audioSettings, int bodyLength)
            {
                try
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        stream.ReadTimeout = 10000;
                        var data = new List<byte>();
                        var buffer = new byte[4096];
                        int headerEnd;
                        while ((headerEnd = IndexOfBlankLine(data)) < 0)
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            data.AddRange(buffer.Take(n));
                        }
                        string header = Encoding.ASCII.GetString(data.ToArray(), 0, headerEnd);
                        if (header.StartsWith("GET"))
                        {
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " +
                                audioSettings.Length + "\r\nConnection: close\r\n\r\n" + audioSettings);
                            stream.Write(reply, 0, reply.Length);
                            return;
                        }
                        while (data.Count - headerEnd - 4 < bodyLength)
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            data.AddRange(buffer.Take(n));
                        }
                        PostHeader = header;
                        PostBody = data.Skip(headerEnd + 4).Take(bodyLength).ToArray();
                        Received.Set();
                    }
                }
                catch (Exception)
                {
                    // the stream was stopped
                }
            }

            private static int IndexOfBlankLine(List<byte> data)
            {
                for (int i = 0; i + 3 < data.Count; i++)
                    if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                        return i;
                return -1;
            }

            public void Stop()
            {
                _listener.Stop();
            }
        }

        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devaf-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void SoundSentToTheCameraIsPostedInChunksUnderTheCodecTheCameraReports()
        {
            // The camera reports G.721 (G.726 32 kbit/s): the uplink announces ADPCM and posts the sound in 200-byte chunks.
            var camera = new SpeakerCamera("Audio.AudioEncoding=g721\r\n", 400);
            var service = new CameraService(Camera(camera.Port), new[] { new SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioUplinkStream);
            var sound = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(sound)));
                Assert.True(camera.Received.Wait(20000));
                Assert.StartsWith("POST /audio/toserver.cgi HTTP/1.1", camera.PostHeader);
                Assert.Contains("Content-Type: audio/32KADPCM", camera.PostHeader);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), camera.PostHeader);
                Assert.Equal(sound, camera.PostBody);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }

        // The older helpers keep a state for each of the camera's inputs and report only a change of it.
        internal static Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<string> OldInputsHelper(string typeName, int inputs, List<string> signals)
        {
            Action<int, int> signal = (input, level) => signals.Add(input + "=" + level);
            return (Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<string>)Activator.CreateInstance(
                typeof(CameraStreamBase).Assembly.GetType(typeName, true), signal, inputs);
        }

        [Fact]
        public void QborInputsHelperReportsTheInputClosedUnlessItIsOpen()
        {
            var signals = new List<string>();
            var helper = OldInputsHelper("MideDor.DevCon.QBOR.Models.IO.QBOR_OD2025HD_IOHelper", 1, signals);
            helper.ProcessAlarmInData("Input.I0.Active=openOutput.O0.Active=open");
            helper.ProcessAlarmInData("Input.I0.Active=closedOutput.O0.Active=open");
            helper.ProcessAlarmInData("Input.I0.Active=openOutput.O0.Active=open");
            Assert.Equal(new[] { "0=1", "0=0" }, signals);
        }

        [Fact]
        public void QborInputsHelperReadsTheInputStateWhenTheKeysAreOnLinesOfTheirOwn()
        {
            var signals = new List<string>();
            var helper = OldInputsHelper("MideDor.DevCon.QBOR.Models.IO.QBOR_OD2025HD_IOHelper", 1, signals);
            helper.ProcessAlarmInData("Input.I0.Active=closed\r\nOutput.O0.Active=open\r\n");
            helper.ProcessAlarmInData("Input.I0.Active=open\r\nOutput.O0.Active=open\r\n");
            Assert.Equal(new[] { "0=1", "0=0" }, signals);
        }
    }
}
