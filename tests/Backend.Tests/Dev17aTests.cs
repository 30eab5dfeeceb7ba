using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issues 24, 29), part dev17a (session 13): files directly in 006_MideDor/src named [0-9A-Fa-f]*.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev17aTests
    {
        private static ConnectionParameters Params(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev17a-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static object Create(string typeName, params object[] args)
        {
            return Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), args);
        }

        // DynacolorPtzControl: ptz.cgi?info=1 naming a move set leaves pan/tilt moves on; without one they are off (zoom
        // and focus stay on); a step move sends the direction word of the signs.
        [Fact]
        public void DynacolorPtzControlReadsItsMoveSetAndStepsByTheSigns()
        {
            var requests = new List<string>();
            bool hasMoves = true;
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
                line.Contains("info=1") ? (hasMoves ? "move={home,up,down,left,right}\r\nzoom=1\r\n" : "zoom=1\r\n") : "OK", requests);
            try
            {
                var ptz = (Gardalor.IpDevices.PTZ.IPtzController)Create("DynacolorPtzControl", Params(((IPEndPoint)camera.LocalEndpoint).Port));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().MoveToSupports);
                hasMoves = false;
                ptz.Reinitialization();
                Assert.False(ptz.GetCapabilities().MoveToSupports);
                Assert.True(ptz.GetCapabilities().ZoomSupports);
                ptz.StepMove(5, -3);
                lock (requests) Assert.Equal("GET /cgi-bin/com/ptz.cgi?move=downright HTTP/1.1", requests.Last().Split('\r')[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // AudioDetectionEventSimulator: a running channel stream of it reports scream, glass break, gunshot, explosion and
        // crash in turn as the camera's built-in audio detector would.
        [Fact]
        public void AudioDetectionEventSimulatorReportsEachSoundInTurn()
        {
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)Create("AudioDetectionEventSimulator", Params(1), new SubStreamParameters(StreamTypes.Main));
            var kinds = new List<int>();
            stream.EventReceived += (sender, e) =>
            {
                var ev = e.Event as Basic.Device.Analysts.AudioDetection.CameraBuiltInAudioDetectionEvent;
                if (ev != null)
                    lock (kinds) kinds.Add(ev.AudioDetectionType);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (kinds) return kinds.Count >= 5; }, 15000));
                var A = typeof(Basic.Device.Analysts.AudioDetection.AudioDetectionType);
                lock (kinds)
                    Assert.Equal(new[] { "Scream", "GlassBreak", "Gunshot", "Explosion", "Crash" },
                        kinds.Take(5).Select(k => Enum.GetName(A, k)).ToArray());
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
        }
        // RtspSdpMediaParser (Capturer.cs): the camera's DESCRIBE answer gives the video payload type, track and the SPS/PPS
        // with the H.264 start code before each; a G.726 audio line gives the audio codec config; the SETUP answer its
        // session, timeout and interleaved channels.
        [Fact]
        public void RtspSdpMediaParserReadsTheSdpAndTheSetupAnswer()
        {
            var parser = new RtspSdpMediaParser();
            parser.RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            Assert.True(parser.ParseSdp("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAKQ==,aM48gA==\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:track2\r\n", false));
            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.VideoTrackId);
            var start = FrameStartMarkers.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);
            Assert.Equal(start.Concat(Convert.FromBase64String("Z0IAKQ==")).ToArray(), parser.SpsData);
            Assert.Equal(start.Concat(Convert.FromBase64String("aM48gA==")).ToArray(), parser.PpsData);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.AudioTrackId);
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);
            Assert.Equal(new byte[] { 4, 0, 0, 0 }.Concat(System.Text.Encoding.ASCII.GetBytes("G72632")).ToArray(), parser.AudioDecoderConfig);

            Assert.True(parser.ParseSessionHeaders("RTSP/1.0 200 OK\r\nCSeq: 3\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 12345678;timeout=60\r\n\r\n", false));
            Assert.Equal("12345678", parser.SessionId.Trim());
            Assert.Equal(60, parser.SessionTimeout);
            Assert.Equal("0", parser.PrimaryInterleavedStart);
            Assert.Equal("1", parser.PrimaryInterleavedEnd);
            Assert.False(parser.ParseSessionHeaders("RTSP/1.0 200 OK\r\nCSeq: 3\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
        }
    }
}
