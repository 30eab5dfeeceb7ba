using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 24, 29-31), part other16a (session 12): the thermal camera's face capture entry
    // (006_MideDor/src/FaceCapture.cs, FaceCaptureRecord.cs), read from the JSON the camera sends, where the
    // flags come as text; the 2N access unit's log subscription (AccessUnitEventMonitor) against a stand-in unit.
    [Collection("LogFacade.LogManager")]
    public class Other16aTests
    {
        private static ConnectionParameters Params(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "other16a-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static string[] Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0])).ToArray();
        }

        // AccessUnitEventMonitor: Subscribe keeps the id the unit answers, the pull and the unsubscribe carry it; a
        // subscription the unit refuses leaves no id, so nothing is pulled.
        [Fact]
        public void AccessUnitEventMonitorSubscribesPullsWithTheIdAndResubscribes()
        {
            var requests = new List<string>();
            bool refuse = false;
            var unit = MideDorPartHTests.HttpCamera((line, body) =>
                refuse ? "{\"success\":false,\"error\":{\"code\":8}}"
                : line.Contains("/api/log/subscribe") ? "{\"success\":true,\"result\":{\"id\":\"42\"}}"
                : line.Contains("/api/log/pull") ? "{\"success\":true,\"result\":{\"events\":[]}}"
                : "{\"success\":true}", requests);
            try
            {
                var monitor = Activator.CreateInstance(T("AccessUnitEventMonitor"), Params(unit), new CgiWebClient(), 2500);
                T("AccessUnitEventMonitor").GetMethod("Subscribe").Invoke(monitor, null);
                T("AccessUnitEventMonitor").GetMethod("PullEvents").Invoke(monitor, null);
                T("AccessUnitEventMonitor").GetMethod("Resubscribe").Invoke(monitor, null);
                Assert.Equal(new[]
                {
                    "GET /api/log/subscribe?include=-2&filter=CardEntered,UserAuthenticated HTTP/1.1",
                    "GET /api/log/pull?id=42 HTTP/1.1",
                    "GET /api/log/unsubscribe?id=42 HTTP/1.1",
                    "GET /api/log/subscribe?include=-2&filter=CardEntered,UserAuthenticated HTTP/1.1",
                }, Lines(requests));

                refuse = true;
                var refused = Activator.CreateInstance(T("AccessUnitEventMonitor"), Params(unit), new CgiWebClient(), 2500);
                T("AccessUnitEventMonitor").GetMethod("Subscribe").Invoke(refused, null);
                T("AccessUnitEventMonitor").GetMethod("PullEvents").Invoke(refused, null);
                Assert.Equal(5, Lines(requests).Length);
            }
            finally { unit.Stop(); }
        }
        private static Type T(string name) => typeof(PluginFactory).Assembly.GetType(name, true);

        [Fact]
        public void FaceCapture_ReadsTheCamerasTextFlagsAndTemperatures()
        {
            const string json = "{\"uid\":\"7\",\"faces\":[{\"faceId\":3,\"captureEndMark\":\"true\"," +
                "\"faceSnapThermometryEnabled\":\"true\",\"currTemperature\":38.2,\"isAbnomalTemperature\":\"false\"," +
                "\"thermometryUnit\":\"celsius\",\"alarmTemperature\":37.5}]}";

            object capture = JsonConvert.DeserializeObject(json, T("FaceCapture"));
            var faces = (Array)T("FaceCapture").GetProperty("Faces").GetValue(capture);
            object face = faces.GetValue(0);
            Type record = T("FaceCaptureRecord");

            Assert.Equal(3L, record.GetProperty("FaceId").GetValue(face));
            Assert.True((bool)record.GetProperty("CaptureEndMark").GetValue(face));
            Assert.True((bool)record.GetProperty("FaceSnapThermometryEnabled").GetValue(face));
            Assert.False((bool)record.GetProperty("IsAbnomalTemperature").GetValue(face));
            Assert.Equal(38.2, (double)record.GetProperty("CurrTemperature").GetValue(face), 3);
            Assert.Equal(37.5, (double)record.GetProperty("AlarmTemperature").GetValue(face), 3);
        }

        // CameraRtspSessionState: the DESCRIBE answer of an MPEG-4 camera with G.726 sound gives the video payload
        // type, track and decoder config, and an audio config naming G_726 with its bit rate; SETUP's answer gives
        // the session and the interleaved channels.
        [Fact]
        public void CameraRtspSessionStateReadsTheCamerasSdpAndTransport()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Camera\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B5090000010000000120008440FA282C2090A21F\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";
            var state = new CameraRtspSessionState { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(state.ParseMediaDescription(sdp, false));
            Assert.Equal(96, state.VideoPayloadType);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 }, state.ConfigBytes.Take(5).ToArray());
            Assert.Equal(97, state.AudioPayloadType);
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, state.ActualStreamType);
            Assert.Equal("G_726", System.Text.Encoding.ASCII.GetString(state.AudioConfig, 4, 5));

            Assert.True(state.ParseSessionTransport("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 5A3F;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("5A3F", state.SessionId.Trim());
            Assert.Equal("0", state.ChannelFirst);
            Assert.Equal("1", state.ChannelSecond);
            Assert.False(new CameraRtspSessionState().ParseSessionTransport("RTSP/1.0 454 Session Not Found\r\n\r\n", false));
        }
    }
}
