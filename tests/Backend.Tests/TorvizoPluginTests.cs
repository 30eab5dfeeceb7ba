using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The Torvizo plug-in (MacroscopPlugin2.cs) loaded by the server's plug-in host; a V-series channel made through the
    // registry as the server makes it, its driver (Port80TorvizoStream on TorvizoStreamBase) logging in to a stand-in
    // camera on 127.0.0.1 over the vendor's TCP protocol ("code^fields$$boundary\r\n" messages) and handing on the H.264 of
    // its video messages. The Torvizo classes of 006_MideDor/src made directly: the device finder against a stand-in
    // camera on 127.0.0.1, the discovery verifier on a device's discovery answer, and the RTSP stream of the plug-in's
    // sub-streams against a stand-in RTSP camera.
    [Collection("LogFacade.LogManager")]
    public class TorvizoPluginTests
    {
        private static readonly Guid VSeries = new Guid("31DF3105-D88C-4820-9A64-EBD99BB6CF65");

        private static readonly byte[] Boundary = Encoding.ASCII.GetBytes("$$boundary\r\n");

        private static readonly byte[] KeyFrame = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };

        [Fact]
        public void ServersPluginHostRegistersTheTorvizoSeries()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Torvizo V-series", types[VSeries].DevTypeBrandName + " " + types[VSeries].DevTypeModelName);
            Assert.Equal("R-series", types[new Guid("5D156CF9-60C8-4884-8C29-660D3DD89E65")].DevTypeModelName);
            Assert.Equal("T-series", types[new Guid("30F3D1D1-A2FF-4414-8D96-5FE18E705378")].DevTypeModelName);
            Assert.Equal("X-series", types[new Guid("7402865B-9E4D-4DE8-AD02-7393349E5388")].DevTypeModelName);
            Assert.Equal("N-series", types[new Guid("9CCDE5B4-E4F3-479F-A0C7-B9945BF2782C")].DevTypeModelName);
        }

        // A stand-in V-series camera: on each connection reads the login and stream requests up to the one asking the last
        // stream, answers 201 (21 bytes, as the driver reads them) and sends the messages three times, then waits for the
        // client to go.
        private static TcpListener TorvizoCamera(string lastRequest, StringBuilder requests, params string[] codes)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, lastRequest, requests, codes)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(TcpClient client, string lastRequest, StringBuilder requests, string[] codes)
        {
            try
            {
                using (var c = client)
                using (var s = c.GetStream())
                {
                    var seen = new List<byte>();
                    while (!Encoding.ASCII.GetString(seen.ToArray()).Contains(lastRequest))
                    {
                        int b = s.ReadByte();
                        if (b < 0) return;
                        seen.Add((byte)b);
                    }
                    lock (requests) requests.Append(Encoding.ASCII.GetString(seen.ToArray()));
                    var reply = new MemoryStream();
                    reply.Write(Encoding.ASCII.GetBytes("201^0^0^0"), 0, 9);
                    reply.Write(Boundary, 0, Boundary.Length);
                    for (int i = 0; i < 3; i++)
                        foreach (var code in codes)
                        {
                            reply.Write(Encoding.ASCII.GetBytes(code + "^0^"), 0, code.Length + 3);
                            reply.Write(KeyFrame, 0, KeyFrame.Length);
                            reply.Write(Boundary, 0, Boundary.Length);
                        }
                    s.Write(reply.ToArray(), 0, (int)reply.Length);
                    while (s.Read(new byte[256], 0, 256) > 0) { }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        // Starts the given server streams of a V-series channel of the given streams and gives the frames per stream.
        private static Dictionary<ChannelStreamTypes, List<Gardalor.Frames.RawFrame>> Stream(TcpListener camera, SubStreamParameters extra, params ChannelStreamTypes[] serverStreams)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "torvizo", DevTypeId = VSeries, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 5566, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                AlternativeStreamSettings = extra, UseAlternativeStream = extra != null
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = serverStreams.ToDictionary(t => t, t => new List<Gardalor.Frames.RawFrame>());
            cameraService.NewRawFrame += (sender, args) => { lock (frames) if (frames.ContainsKey(args.StreamType)) frames[args.StreamType].Add(args.Frame); };
            foreach (var stream in serverStreams)
                cameraService.StartStream(stream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<Port80TorvizoStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Values.All(f => f.Count > 0); }, 10000));
                lock (frames) return frames.ToDictionary(p => p.Key, p => p.Value.ToList());
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // One stream: the login (101^user^password), the main stream asked (103), the main video messages' H.264 handed on.
        [Fact]
        public void VSeriesChannelLogsInAndStreamsTheMainVideoMessages()
        {
            var requests = new StringBuilder();
            var frames = Stream(TorvizoCamera("103^0^0$$boundary\r\n", requests, "103"), null, ChannelStreamTypes.SubStreamA);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[ChannelStreamTypes.SubStreamA][0]);
            lock (requests)
            {
                Assert.StartsWith("101^admin^secret$$boundary\r\n", requests.ToString());
                Assert.DoesNotContain("180^", requests.ToString());
            }
        }

        // Two streams: each stream's driver asks both (103, 180) on its connection; the alternative video messages are
        // handed on as the channel's second stream.
        [Fact]
        public void VSeriesChannelOfTwoStreamsHandsOnTheAlternativeVideoMessagesAsTheSecondStream()
        {
            var requests = new StringBuilder();
            var camera = TorvizoCamera("180^0^0$$boundary\r\n", requests, "103", "180");
            var frames = Stream(camera, new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.Jpeg },
                ChannelStreamTypes.SubStreamA, ChannelStreamTypes.SubStreamB);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[ChannelStreamTypes.SubStreamB][0]);
            lock (requests) Assert.Contains("103^0^0$$boundary\r\n180^0^0$$boundary\r\n", requests.ToString());
        }

        // Torvizo V-Series finder (on 003's UdpDeviceFinderBase): broadcasts the vendor's query to UDP 10000 from port
        // 9999 (the finder's own ports); a camera answering with its web and video ports is found with both.
        [Fact]
        public void TorvizoFinderFindsACameraAnsweringTheBroadcastQueryWithItsPorts()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.Client.Bind(new IPEndPoint(IPAddress.Any, 10000));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var probe = Encoding.ASCII.GetString(camera.Receive(ref from));
                            lock (probes) probes.Add(probe);
                            byte[] answer = Encoding.UTF8.GetBytes("DEVICERESULT^V2000^00:11:22:33:44:55^8080^7000");
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, from.Port));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var finder = new MideDor.DevCon.Torvizo.Models.V_Series.TorvizoDeviceFinder();
                var found = new List<Gardalor.IpDevices.Discovery.DeviceInformation>();
                finder.DeviceFound += (sender, e) => { lock (found) found.Add(e.DeviceInformation); };
                finder.StartSearch();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (found) return found.Count > 0; }, 10000));
                }
                finally
                {
                    finder.StopSearch();
                }
                lock (probes) Assert.Equal("DEVICEQUERY^100", probes[0]);
                var device = found[0];
                Assert.Equal("Torvizo", device.BrandName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal(8080, device.Ports["WebPort"].Value);
                Assert.Equal(7000, device.Ports[""].Value);
                Assert.Equal(5566, device.Ports[""].DefaultValue);
            }
        }

        [Fact]
        public void TorvizoVerifierAllowsOnlyADeviceWhoseDiscoveryAnswerNamesATorvizoXSeriesHost()
        {
            IDeviceVerificator verifier = new TorvizoVerifier();
            Func<string, DeviceInformation> found = answer =>
            {
                var device = new DeviceInformation { IpAddress = "127.0.0.1" };
                if (answer != null)
                    device.AdditionalParameters["CaldabexDiscoveryResponseKey"] = answer;
                return device;
            };

            Assert.Equal(VerificationType.Allowed, verifier.IdentifyDevice(found("{\"HostName\" : \"Torvizo X Series\", \"Port\": 80}")));
            Assert.Equal(VerificationType.Allowed, verifier.IdentifyDevice(found("{\"HostName\":\"x-series\"}")));
            Assert.Equal(VerificationType.Denied, verifier.IdentifyDevice(found("{\"HostName\":\"IPCAM\"}")));
            Assert.Equal(VerificationType.Denied, verifier.IdentifyDevice(found(null)));
        }

        // PathSelectingRtspStream (Macroscop's MJPEG sub-streams of MacroscopPlugin2, on the built RtspFrameProvider):
        // port 554 unless the address names one, /ch1.h264 asked for on the alternative stream, and the H.264 key frame
        // handed on.
        [Fact]
        public void PathSelectingRtspStreamAsksForTheAlternativePath()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            try
            {
                // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "torvizo-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var driver = new PathSelectingRtspStream(KenoPluginTests.Params(rtsp), new SubStreamParameters(StreamTypes.Alternative) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/ch1\.h264 ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally { rtsp.Stop(); }
        }
    }
}
