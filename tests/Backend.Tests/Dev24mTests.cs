using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24m (session 18): the TCP RTSP client's three sources (RtspSourcePlain,
    // RtspSourceWithInit, RtspSourceWithMetadata on RtspStreamClient) connect to a stand-in camera on 127.0.0.1
    // (DevicePluginChannelTests' RTSP camera: OPTIONS, DESCRIBE, SETUP, PLAY, then interleaved RTP on channel 0) and
    // their interleaved reader (CameraStreaming.InterleavedRtpReader) hands the key frame, after the start code, to the
    // video callback; the two drivers on them (006 MideDor's HttpPortDiscoveryStream on H264CameraSource2 and
    // RawDataCameraStream on GenericCameraSource) learn their ports from ServerInfo.cgi, open the data channel and stream.
    [Collection("LogFacade.LogManager")]
    public class Dev24mTests
    {
        [Theory]
        [InlineData(typeof(RtspSourcePlain))]
        [InlineData(typeof(RtspSourceWithInit))]
        [InlineData(typeof(RtspSourceWithMetadata))]
        public void RtspSourceConnectsOverTcpAndHandsOnTheInterleavedKeyFrame(Type sourceType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, idr, requests);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var source = (RtspStreamClient)Activator.CreateInstance(sourceType, "admin", "secret", RtspStreamType.VideoOnly,
                    "127.0.0.1", port, "/stream1", false, false, false, false, false, false, false);
                Assert.True(source.Connect(), string.Join("|", requests.ToArray()));
                var frames = new List<Tuple<byte[], bool>>();
                var cts = new CancellationTokenSource();
                var receiving = new Thread(() =>
                {
                    try
                    {
                        source.StartReceiving((data, marker) => { lock (frames) frames.Add(Tuple.Create(data, marker)); },
                            (data, marker) => { }, (data, marker) => { }, data => { }, cts.Token);
                    }
                    catch (Exception) { } // the connection was closed under the reader
                }) { IsBackground = true };
                receiving.Start();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Item1 != null && f.Item1.SequenceEqual(new byte[] { 0, 0, 0, 1 }.Concat(idr)) && f.Item2); }, 10000));
                }
                finally
                {
                    cts.Cancel();
                    receiving.Join(5000);
                    source.CloseConnections();
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, requests.Take(4).Select(r => r.Split(' ')[0]));
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/stream1 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's data channel: each request read (the login, then the keep-alive command) is answered.
        internal static TcpListener DataChannel()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var buffer = new byte[1024];
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                            stream.Write(new byte[32], 0, 32);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Theory]
        [InlineData(typeof(MideDor.HttpPortDiscoveryStream), "/", "H264", typeof(Gardalor.Frames.Video.RawH264IFrame))]
        [InlineData(typeof(MideDor.RawDataCameraStream), "", "JPEG", typeof(Gardalor.Frames.Video.RawMJPEGFrame))]
        public void DriverLearnsItsPortsOpensTheDataChannelAndStreamsTheKeyFrame(Type driverType, string path, string codec, Type frameType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 " + codec + "/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var payload = codec == "H264" ? new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }
                : new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x04, 0x01, 0x02, 0xFF, 0xD9 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var data = DataChannel();
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string> { { "/cgi-bin/ServerInfo.cgi", "cam;1;" + rtspPort + ";" + ((IPEndPoint)data.LocalEndpoint).Port } };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24m-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType(frameType, frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + path + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                data.Stop();
                web.Stop();
            }
        }
    }
}
