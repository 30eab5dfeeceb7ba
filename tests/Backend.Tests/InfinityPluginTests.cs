using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Infinity plug-in (MideDor/DevCon/ConicsInfinityNs/InfinityPlugin.cs) loaded by the server's plug-in host;
    // channels of its two types made through the registry as the server makes them: the IP cameras' main stream (the
    // family's RTSP GarvolixLiveSubStream) from DevicePluginChannelTests' stand-in RTSP camera, the NS series' main
    // stream (DC.cs ValidatingFrameStream) from a stand-in NS recorder on its video port, both on 127.0.0.1 with ports
    // from port 0; the NS series' device archive and archive stream against a stand-in recorder's web pages.
    [Collection("LogFacade.LogManager")]
    public class InfinityPluginTests
    {
        private static readonly Guid IpCamera = new Guid("7A4C5B75-3F6F-4C82-87D8-9F31B9AA3C3F");

        private static readonly Guid NsSeries = new Guid("94A84439-607B-4AEB-A81E-50197C3922F8");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        private static List<NewRawFrameEventArgs> Stream(SecChannel channel, Type driverType, Func<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), requests());
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // The host registers both Infinity types; an IP camera's channel plays /GarvoLix/1/1 on its RTSP port and hands
        // on the H.264 key frame.
        [Fact]
        public void IpCameraChannelPlaysTheFamilysRtspStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "(SR, SRD, CQD, CVPD, CXD, ISE, TPC)-xxxxxx", "NS-Series" },
                registry.DevTypes.Values.Where(t => t.DevTypeBrandName == "Infinity").Select(t => t.DevTypeModelName).OrderBy(n => n).ToArray());

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "infinity", DevTypeId = IpCamera, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                }, typeof(GarvolixLiveSubStream), () => { lock (requests) return string.Join("|", requests); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/GarvoLix/1/1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // An NS channel's main stream asks the recorder's video port for a data channel, requests camera 1's stream 1
        // on it and hands on the SPS, PPS, I-frame packet that follows as an H.264 key frame.
        [Fact]
        public void NsSeriesChannelRequestsTheVideoStreamAndHandsOnTheKeyFrame()
        {
            var commands = new List<string>();
            var recorder = new TcpListener(IPAddress.Loopback, 0);
            recorder.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = recorder.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        lock (commands) commands.Add(ReadPacket(stream));
                        WritePacket(stream, Encoding.UTF8.GetBytes("<DataChannelReply DataChannelId=\"7\" />"));
                        lock (commands) commands.Add(ReadPacket(stream));
                        WritePacket(stream, AnnexB);
                        stream.Read(new byte[1], 0, 1);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ns", DevTypeId = NsSeries, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 30001, new ExternalNetworkPortInfo(((IPEndPoint)recorder.LocalEndpoint).Port, true) } }
                }, typeof(ValidatingFrameStream), () => { lock (commands) return string.Join("|", commands); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (commands)
                {
                    Assert.Contains("<DataChannelRequestCommand ", commands[0]);
                    Assert.Contains("StreamId=\"1\" StreamFormat=\"0\" DataChannelId=\"7\"", commands[1]);
                }
            }
            finally
            {
                recorder.Stop();
            }
        }

        // An NS channel's device archive reads the recorder's clock (param.cgi), asks record.cgi for the records of the
        // period in the recorder's time and gives each record back in the server's time (the clocks' offset taken off).
        [Fact]
        public void NsSeriesArchiveListsTheRecordsInTheServersTime()
        {
            var offset = TimeSpan.FromHours(2);
            var requests = new List<string>();
            var recorder = StandInCameras.HttpCamera(path =>
            {
                if (!path.StartsWith("/cgi-bin/param.cgi"))
                    return "startTime=20150412145900\r\nendTime=20150412150100\r\n\r\nstartTime=20150412150200\r\nendTime=20150412150400\r\n";
                var now = DateTime.UtcNow + offset;
                return "year=" + now.Year + "\r\nmonth=" + now.Month + "\r\nday=" + now.Day + "\r\nhour=" + now.Hour +
                       "\r\nminute=" + now.Minute + "\r\nsecond=" + now.Second + "\r\n";
            }, requests);
            try
            {
                var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ns", DevTypeId = NsSeries, Ip = "127.0.0.1:" + ((IPEndPoint)recorder.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> fragments = null;
                cameraService.GetDeviceArchiveController().GetFragmentsAsync(new DateTime(2015, 4, 12, 12, 0, 0), new DateTime(2015, 4, 12, 14, 0, 0),
                    (from, to, list) => fragments = list);
                Assert.True(SpinWait.SpinUntil(() => fragments != null, 10000), string.Join("|", requests));

                Assert.Equal(2, fragments.Count);
                Assert.InRange(fragments[0].StartTime - (new DateTime(2015, 4, 12, 14, 59, 0) - offset), TimeSpan.Zero, TimeSpan.FromSeconds(2));
                Assert.Equal(TimeSpan.FromMinutes(2), fragments[0].EndTime - fragments[0].StartTime);
                Assert.Equal(TimeSpan.FromMinutes(3), fragments[1].StartTime - fragments[0].StartTime);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/param.cgi?userName=admin&password=secret&action=get&type=dateTime ", requests[0]);
                    Assert.Matches(@"^GET /cgi-bin/record\.cgi\?userName=admin&password=secret&action=query&cameraID=\d+&startTime=(20150412135959|20150412140000)&endTime=", requests[1]);
                }
            }
            finally
            {
                recorder.Stop();
            }
        }

        // The NS series' archive stream (ArchivePlaybackSource) finds the record holding the asked time, asks
        // record.cgi to play it back and hands on the H.264 of the reply's multipart parts as frames.
        [Fact]
        public void NsSeriesArchiveStreamPlaysTheRecordBack()
        {
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: video/h264\r\n\r\n").Concat(AnnexB).Concat(new byte[] { 13, 10 }).ToArray();
            var requests = new List<string>();
            var recorder = StandInCameras.HttpCamera(path =>
            {
                var now = DateTime.UtcNow;
                return path.StartsWith("/cgi-bin/param.cgi")
                    ? Encoding.ASCII.GetBytes("year=" + now.Year + "\r\nmonth=" + now.Month + "\r\nday=" + now.Day + "\r\nhour=" + now.Hour +
                                              "\r\nminute=" + now.Minute + "\r\nsecond=" + now.Second + "\r\n")
                    : path.Contains("action=query")
                        ? Encoding.ASCII.GetBytes("startTime=20260102100000\r\nendTime=20260102110000\r\n")
                        : part.Concat(part).Concat(part).Concat(Encoding.ASCII.GetBytes("--myboundary--\r\n")).ToArray();
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry(); // the plug-in sets the drivers' camera log
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)recorder.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new MideDor.DevCon.ConicsInfinityNs.ArchivePlaybackSource(conParams,
                    new ArchiveSubStreamParameters(new DateTime(2026, 1, 2, 10, 0, 30), DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Matches(@"^GET /cgi-bin/record\.cgi\?userName=admin&password=secret&action=playBack&cameraID=1&startTime=202601021000[23]\d&endTime=2026010211000\d ",
                    requests.First(r => r.Contains("action=playBack")));
            }
            finally
            {
                recorder.Stop();
            }
        }

        private static string ReadPacket(NetworkStream stream)
        {
            var header = ReadFully(stream, 70);
            int length = (header[47] << 24) | (header[48] << 16) | (header[49] << 8) | header[50];
            return Encoding.UTF8.GetString(ReadFully(stream, length));
        }

        private static byte[] ReadFully(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new System.IO.EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static void WritePacket(NetworkStream stream, byte[] payload)
        {
            var packet = new byte[70 + payload.Length];
            packet[0] = 0xFF;
            packet[1] = 0x01;
            packet[47] = (byte)(payload.Length >> 24);
            packet[48] = (byte)(payload.Length >> 16);
            packet[49] = (byte)(payload.Length >> 8);
            packet[50] = (byte)payload.Length;
            payload.CopyTo(packet, 70);
            stream.Write(packet, 0, packet.Length);
        }
    }
}
