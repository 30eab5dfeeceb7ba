using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part streamal16: 006 stream providers joined to the built stream bases, against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class Streamal16Tests
    {
        private static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streamal16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: for each connection reads the request head, writes the reply for its path (the n-th
        // request counted from 0) and, if hold is set, keeps the connection open until the listener stops.
        private static TcpListener HttpCamera(Func<string, int, string> answer, List<string> requests, bool hold)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        stream.ReadTimeout = 5000;
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        int n;
                        lock (requests) { requests.Add(head.ToString()); n = requests.Count - 1; }
                        string body = answer(head.ToString().Split(' ')[1], n);
                        var bytes = Encoding.ASCII.GetBytes(hold
                            ? "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" + body
                            : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(bytes, 0, bytes.Length);
                        if (hold) open.Add(client); else client.Close();
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static T AwaitEvent<T>(CameraStreamBase driver, Action start) where T : class
        {
            T found = null;
            var seen = new ManualResetEventSlim();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as T;
                if (ev != null && found == null) { found = ev; seen.Set(); }
            };
            start();
            seen.Wait(15000);
            return found;
        }

        // EventSubStream (CNB's metadata stream, on 003's LegacyHttpCameraStream): reads the held-open event.cgi reply
        // line by line and reports a sensor that goes on as an input event (the base counts inputs from 1).
        [Fact]
        public void EventSubStreamReportsTheSensorOfTheEventCgiAsAnInput()
        {
            var requests = new List<string>();
            var camera = HttpCamera((path, n) => "\r\nheartbeat\r\nsensor=1&on=1\r\nheartbeat\r\nheartbeat\r\n", requests, true);
            EventSubStream driver = null;
            try
            {
                driver = new EventSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var input = AwaitEvent<InputSignalLevelChangedDeviceEvent>(driver, driver.StartSessionInternal);
                Assert.NotNull(input);
                Assert.Equal(2, input.InputNumber);
                Assert.Equal(1, input.Level);
                lock (requests) Assert.StartsWith("GET /cnb-cgi/event.cgi ", requests[0]);
            }
            finally
            {
                if (driver != null) LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        private const string ImageCell = "<td bgcolor=\"#EEEFEF\" class=\"style2\"><span class=\"content_title\">Image</span></td></tr>";

        // EventImageStream (on LegacyFrameProvider's hooks): polls the camera's event viewer page and reports motion
        // when the newest event image differs from the one seen at connect.
        [Fact]
        public void EventImageStreamReportsMotionWhenTheEventImageChanges()
        {
            var requests = new List<string>();
            var camera = HttpCamera((path, n) => "<table>\r\n" + ImageCell + "\r\n<td class=\"content\">" + (n == 0 ? "ev0001.jpg" : "ev0002.jpg") + "</td>\r\n</table>\r\n", requests, false);
            EventImageStream driver = null;
            try
            {
                driver = new EventImageStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var motion = AwaitEvent<MotionDetectedDeviceEvent>(driver, driver.StartSessionInternal);
                Assert.NotNull(motion);
                Assert.Single(motion.Rects);
                lock (requests) Assert.StartsWith("GET /cgi-bin/event/event_viewer.cgi?trigger=0 ", requests[0]);
            }
            finally
            {
                if (driver != null) LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        // RtspResponseParser11 (the RTSP session state of Livestream.LocalDevCon.cs): a DESCRIBE reply with an MPEG-4
        // video track and an A-law audio track gives both payload types, the video config bytes and an audio decoder
        // config naming the encoding, and the session becomes video and audio.
        [Fact]
        public void RtspResponseParser11ReadsTheVideoAndAudioTracksOfTheDescribeReply()
        {
            var session = new RtspResponseParser11 { RequestedStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            string sdp = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=live\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                "a=fmtp:96 profile-level-id=1;config=000001B0F5\r\na=control:trackID=1\r\nm=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\n" +
                "a=control:trackID=2\r\n";

            Assert.True(session.ParseDescribeResponse(sdp, false));
            Assert.Equal(96, session.VideoPayloadType);
            Assert.Equal(8, session.AudioPayloadType);
            Assert.Equal("trackID=2", session.AudioTrackId);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 0xF5 }, session.ConfigBytes.Take(5).ToArray());
            Assert.True(session.Capabilities.HasAudio);
            Assert.Equal(MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio, session.StreamType);
            Assert.Equal(BitConverter.GetBytes(4).Concat(Encoding.UTF8.GetBytes("ALAW")).ToArray(), session.AudioDecoderConfig);
        }
    }
}
