using System;
using System.Collections.Generic;
using System.IO;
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
    // Pinetron recorders. The Pinetron archive of 006 MideDor.4.cs: its ArchiveProvider walking /search.cgi of a
    // stand-in recorder, and ArchivePlaybackProvider reading the recorder's /playback.cgi packets (StreamPacketParser,
    // through PinetronDataReceiver) into frames of the recorded time. The Pinetron plug-in (006
    // MideDor2017MacroscopSDK.cs, with its own plug-in id, beside RtspRtpPlugin) loaded by the server's plug-in host:
    // an X-series channel made through the registry plays the recorder's /monitor.cgi through PinetronCamera, and an
    // XM3xxx channel's archive stream plays /playback.cgi through PinetronXm30ArchivePlaybackProvider, both from the
    // stand-in recorder on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class PinetronPluginTests
    {
        private static ConnectionParameters Recorder(TcpListener recorder)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)recorder.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The recorder lists years, then months of a year, days, hours and minutes with the channels (1-based) recorded
        // in each; channel 1 of the server is the recorder's <Channel2>. Each recorded minute of it is a fragment.
        [Fact]
        public void ArchiveProviderListsTheRecordedMinutesOfItsChannel()
        {
            var requests = new List<string>();
            var recorder = StandInCameras.HttpCamera(path =>
                path.EndsWith("&hour=10") ? "<xml>\r\n<Year2026>\r\n<Month6>\r\n<Day17>\r\n<Hour10>\r\nTime:15:00\r\n<Channel2>\r\nTime:16:00\r\n<Channel3>\r\n</Hour>\r\n</xml>\r\n"
                : path.EndsWith("&day=17") ? "<xml>\r\n<Year2026>\r\n<Month6>\r\n<Day17>\r\n<Hour9>\r\n<Channel3>\r\n</Hour>\r\n<Hour10>\r\n<Channel2>\r\n</Hour>\r\n</xml>\r\n"
                : path.EndsWith("&month=6") ? "<xml>\r\n<Year2026>\r\n<Month6>\r\n<Day17>\r\n<Channel2>\r\n</Day>\r\n<Day18>\r\n<Channel3>\r\n</Day>\r\n</xml>\r\n"
                : path.EndsWith("?year=2026") ? "<xml>\r\n<Year2026>\r\n<Month>\r\n6\r\n</Month>\r\n</xml>\r\n"
                : path == "/search.cgi" ? "<xml>\r\n2025\r\n2026\r\n</xml>\r\n" : "", requests);
            try
            {
                var day = new DateTime(2026, 6, 17, 0, 0, 0, DateTimeKind.Local);
                var fragments = new ArchiveProvider(Recorder(recorder)).GetArchiveFragments(day.ToUniversalTime(), day.AddDays(1).ToUniversalTime());
                var minute = new DateTime(2026, 6, 17, 10, 15, 0, DateTimeKind.Local).ToUniversalTime();
                Assert.Equal(new[] { minute + "-" + minute.AddMinutes(1) }, fragments.Select(f => f.StartTime + "-" + f.EndTime).ToArray());
                lock (requests) Assert.Equal(5, requests.Count); // 2025 is out of the asked range, day 18 and hour 9 are of other channels
            }
            finally
            {
                recorder.Stop();
            }
        }

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One recorder packet: the 56-byte PackedRecordHeader (flags "26" at 1-2, the packet's length at 4, the channel
        // at 16, the seconds since 1970 at 20 and their microseconds at 24, the payload's length at 52), then the payload.
        internal static byte[] Packet(byte channel, int seconds, int micros, byte[] payload)
        {
            var packet = new byte[56 + payload.Length];
            packet[1] = 0x32;
            packet[2] = 0x36;
            BitConverter.GetBytes(packet.Length).CopyTo(packet, 4);
            packet[16] = channel;
            BitConverter.GetBytes(seconds).CopyTo(packet, 20);
            BitConverter.GetBytes(micros).CopyTo(packet, 24);
            BitConverter.GetBytes(payload.Length).CopyTo(packet, 52);
            payload.CopyTo(packet, 56);
            return packet;
        }

        // A recorder on loopback: /info.cgi tells its camera count; /playback.cgi sends the stream's 1144-byte head and
        // then the packets again every 50 ms until the reader hangs up.
        internal static TcpListener PlaybackRecorder(byte[] packets, List<string> requests)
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
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                        head.Append((char)stream.ReadByte());
                                    lock (requests) requests.Add(head.ToString());
                                    if (head.ToString().StartsWith("GET /info.cgi "))
                                    {
                                        var info = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 16\r\nConnection: close\r\n\r\nCameraCount: 4\r\n");
                                        stream.Write(info, 0, info.Length);
                                        return;
                                    }
                                    var first = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n")
                                        .Concat(new byte[1144]).Concat(packets).ToArray();
                                    stream.Write(first, 0, first.Length);
                                    for (;; Thread.Sleep(50))
                                        stream.Write(packets, 0, packets.Length);
                                }
                            }
                            catch (Exception) { } // the reader hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Playing channel 1 from a time asks /playback.cgi of that local time for the channel's bit (2); the packets of
        // channel 1 are decoded into H.264 frames stamped with their recorded time, those of channel 0 are passed over.
        [Fact]
        public void ArchivePlaybackProviderPlaysTheChannelsPacketsOfPlaybackCgi()
        {
            var requests = new List<string>();
            var packets = Packet(0, 1781690400, 250000, AnnexB).Concat(Packet(1, 1781690400, 250000, AnnexB)).ToArray();
            var recorder = PlaybackRecorder(packets, requests);
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "pinetron-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var asked = new DateTime(2026, 6, 17, 10, 0, 0, DateTimeKind.Utc);
            var driver = new ArchivePlaybackProvider(Recorder(recorder), new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                var recorded = new DateTime(1970, 1, 1).AddSeconds(1781690400).AddMilliseconds(250).ToUniversalTime();
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                    Assert.All(frames, f => Assert.Equal(recorded, f.TimeStamp));
                }
                lock (requests)
                    Assert.StartsWith("GET /playback.cgi?Time=" + asked.ToLocalTime().ToString("yyyyMMddHHmmss") + "000&Speed=1&Channel=2 ",
                        requests.First(r => r.StartsWith("GET /playback.cgi")));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                recorder.Stop();
            }
        }

        private static SecChannel Channel(string typeId, System.Net.Sockets.TcpListener recorder)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "pinetron", DevTypeId = new Guid(typeId), Login = "admin", Password = "secret",
                Ip = "127.0.0.1:" + ((System.Net.IPEndPoint)recorder.LocalEndpoint).Port,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        // The host registers the three Pinetron types and, beside them, RtspRtpPlugin's RTSP/RTP type; an X-series
        // channel's main stream asks /info.cgi for the camera count (4) and plays every channel (mask F) of
        // /monitor.cgi, handing on the H.264 key frame of its own channel.
        [Fact]
        public void XSeriesChannelPlaysMonitorCgiThroughPinetronCamera()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "Pinetron X-series", "Pinetron XM3xxx", "Pinetron PNC-series" },
                new[] { PinetronDevicePlugin.XSeriesGuid, PinetronDevicePlugin.Xm3xxxGuid, PinetronDevicePlugin.PncSeriesGuid }
                    .Select(g => types[new Guid(g)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.True(types.ContainsKey(new Guid(RtspRtpPlugin.DeviceTypeGuidText)));

            var requests = new List<string>();
            var packets = Enumerable.Range(0, 4).SelectMany(c => PinetronPluginTests.Packet((byte)c, 1781690400, 0, AnnexB)).ToArray();
            var recorder = PinetronPluginTests.PlaybackRecorder(packets, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(PinetronDevicePlugin.XSeriesGuid, recorder));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<PinetronCamera>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /monitor.cgi?Channel=F ", requests.First(r => r.StartsWith("GET /monitor.cgi")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
        }

        // An XM3xxx channel's archive stream, played forward at speed 1 from a time, asks /playback.cgi of that local time
        // for its channel's bit and hands on the frames of the recorded time.
        [Fact]
        public void Xm3xxxArchiveStreamPlaysPlaybackCgiThroughTheXm30Provider()
        {
            var requests = new List<string>();
            var packets = Enumerable.Range(0, 4).SelectMany(c => PinetronPluginTests.Packet((byte)c, 1781690400, 250000, AnnexB)).ToArray();
            var recorder = PinetronPluginTests.PlaybackRecorder(packets, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(PinetronDevicePlugin.Xm3xxxGuid, recorder));
            var asked = new DateTime(2026, 6, 17, 10, 0, 0, DateTimeKind.Utc);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<PinetronXm30ArchivePlaybackProvider>(driver);
                var recorded = new DateTime(1970, 1, 1).AddSeconds(1781690400).AddMilliseconds(250).ToUniversalTime();
                lock (frames) Assert.Equal(recorded, frames[0].Frame.TimeStamp);
                lock (requests)
                    Assert.Matches("^GET /playback\\.cgi\\?Time=" + asked.ToLocalTime().ToString("yyyyMMddHHmmss") + "000&Speed=1&Channel=[0-9A-F]+ ",
                        requests.First(r => r.StartsWith("GET /playback.cgi")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
        }
    }
}
