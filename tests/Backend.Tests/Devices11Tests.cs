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
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's log manager
    public class Devices11Tests
    {
        private static ConnectionParameters Camera(string address)
        {
            // As the camera server starts: the plug-in host gives the streams their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devices11-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        /// <summary>A stand-in HTTP camera on 127.0.0.1: answers each request (one a connection) with the body for its path.</summary>
        private static TcpListener HttpCamera(Func<string, string> answer, List<string> requests, out Thread camera)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            camera = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            string path = head.ToString().Split(' ')[1];
                            lock (requests) requests.Add(head.ToString());
                            string body = answer(path);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            return listener;
        }

        [Fact]
        public void TcpMotionProviderReadsTheAlarmFeedOnPort5656AndRaisesMotionThenItsEnd()
        {
            // The stand-in camera's alarm feed: the driver drops the first block, then a byte above '0' is motion, '0' none.
            var listener = new TcpListener(IPAddress.Loopback, 5656);
            listener.Start();
            var events = new List<RawEvent>();
            var done = new ManualResetEventSlim();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var feed = client.GetStream())
                    {
                        foreach (byte b in new byte[] { (byte)'9', (byte)'1', (byte)'0' })
                        {
                            feed.WriteByte(b);
                            Thread.Sleep(300);
                        }
                        done.Wait(20000);
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();

            var stream = new TcpMotionProvider(Camera("127.0.0.1:80"), new SubStreamParameters(Gardalor.StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = Assert.IsType<MotionDetectedDeviceEvent>(events.Find(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent));
                    Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), Assert.Single(motion.Rects));
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                done.Set();
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void CameraArchiveAsksTheCameraForItsTimelineInCameraTimeAndGivesTheFragmentsInUtc()
        {
            // A stand-in Samsung WiseNet camera on 127.0.0.1: its clock is UTC+3 (POSIX STWT-3), it has one recording.
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCamera(path => path.Contains("msubmenu=date") ? "POSIXTimeZone=STWT-3\r\n"
                : path.Contains("msubmenu=timeline") ? "Results.0.StartTime=2026-12-01 13:00:00\r\nResults.0.EndTime=2026-12-01 14:30:00\r\n" : "", requests, out camera);
            try
            {
                var archive = Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("CameraStreaming.CameraArchive", true),
                    Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                var fragments = (List<ArchiveFragment>)archive.GetType().GetMethod("GetArchiveFragments").Invoke(archive, new object[] {
                    new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc) });
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 11, 30, 0), fragment.EndTime);
                lock (requests)
                    Assert.Contains(requests, r => r.StartsWith("GET /stw-cgi/recording.cgi?msubmenu=timeline&action=view&Type=Normal&FromDate=2026-12-01%2012:00:00&ToDate=2026-12-01%2015:00:00 "));
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void DeviceTimeZoneProviderReadsTheOmnyDevicesUtcOffsetWithBasicCredentials()
        {
            // The device writes its offset with the sign turned round: GMT-3 is UTC+3.
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCamera(path => "<systime><tz>GMT-3:30</tz></systime>", requests, out camera);
            try
            {
                var provider = Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("Gardalor.IpDevices.DeviceTimeZoneProvider", true),
                    Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new CgiWebClient());
                var zone = (TimeZoneInfo)provider.GetType().GetMethod("GetTimeZone").Invoke(provider, null);
                Assert.Equal(new TimeSpan(3, 30, 0), zone.BaseUtcOffset);
                lock (requests)
                {
                    var request = Assert.Single(requests);
                    Assert.StartsWith("GET /action/get?subject=systime ", request);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), request);
                }
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void SanyoSdpReplyGivesTheVideoAndAudioTracksAndTheG726AudioConfig()
        {
            var parser = new MideDor.DevCon.Sanyo.TCP.SdpResponseParser
            {
                Availability = new MideDor.DevCon.Sanyo.Basic.RTP.Core.StreamAvailability(),
                RequestedStreamType = MideDor.DevCon.Sanyo.Basic.RTP.Core.RtspStreamType.VideoAndAudio,
                IncludeConfig = false
            };
            string sdp = "v=0\r\nContent-Base: rtsp://127.0.0.1/live/\r\nm=video 0 RTP/AVP 98\r\na=control:rtsp://127.0.0.1/live/trackID=1\r\n"
                + "m=audio 0 RTP/AVP 100\r\na=rtpmap:100 G726-32/8000\r\na=control:rtsp://127.0.0.1/live/trackID=2\r\n";
            Assert.True(parser.ParseSdpMedia(sdp, false));
            Assert.Equal("rtsp://127.0.0.1/live/", parser.ContentBase);
            Assert.Equal(98, parser.VideoPayloadType);
            Assert.Equal(100, parser.AudioPayloadType);
            Assert.Equal("rtsp://127.0.0.1/live/trackID=2", parser.AudioControlUrl);
            // The audio decoder's config: the format name with its length before it, then the G.726 bit rate.
            Assert.Equal(new byte[] { 4, 0, 0, 0 }.Concat(Encoding.UTF8.GetBytes("G72632")).ToArray(), parser.AudioConfigBytes);
            Assert.True(parser.Availability.AudioDecoderReady);
        }
    }
}
