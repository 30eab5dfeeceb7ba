using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24m (session 18): the TCP RTSP client's three sources (RtspSourcePlain,
    // RtspSourceWithInit, RtspSourceWithMetadata on RtspStreamClient) connect to a stand-in camera on 127.0.0.1
    // (DevicePluginChannelTests' RTSP camera: OPTIONS, DESCRIBE, SETUP, PLAY, then interleaved RTP on channel 0) and
    // their interleaved reader (CameraStreaming.InterleavedRtpReader) hands the key frame to the video callback.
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
                Assert.True(source.Connect(), string.Join("|", requests));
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
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Item1 != null && f.Item1.SequenceEqual(idr) && f.Item2); }, 10000));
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
    }
}
