using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Melnonex plug-in (006 DevicePlugin.cs, the newer version of MelnonexPlugin.cs) loaded by the server's plug-in
    // host with its five types; channels of its (IPC, SD)-Series made through the registry as the server makes them
    // stream their main stream over RTSP (DynacolorLiveStream) from DevicePluginChannelTests' RTSP camera, its 554
    // mapped to the stand-in's port; the type's thermal analyst (ThermalAlarmProvider) reads the camera's event stream
    // from PanasonicPluginTests' camera. The recorders' RTSP archive streams on 003's ArchiveFrameSourceBase
    // (ConceptArchiveStream.cs, DvrArchiveSubStream) and archive searches (mediaFileFind), the real-time stream and the
    // focus/zoom PTZ (FocusZoomCameraService, on 003's PtzControllerBase) are made as a channel makes them, against
    // stand-ins on 127.0.0.1 (a web camera for the mediaFileFind search, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class MelnonexPluginTests
    {
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        internal static ConnectionParameters Channel(int webPort, int rtspPort)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "melnonex-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + webPort, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
        }

        // Starts the stream as a channel does, waits for its first frame and gives it with the RTSP requests seen.
        internal static Gardalor.Frames.RawFrame FirstFrame(Func<ConnectionParameters, ArchiveFrameSourceBase> make, Func<string, string> web, List<string> rtspRequests)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(web, webRequests);
            try
            {
                var driver = make(Channel(((IPEndPoint)camera.LocalEndpoint).Port, ((IPEndPoint)rtsp.LocalEndpoint).Port));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) return frames[0];
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // DvrArchiveSubStream (ScsiPlugin's archive): the recorder's mediaFileFind search, then the playback path carrying the
        // asked start and the fragment's end in the recorder's local time; its own PLAY (RtspPlayRequest2)
        // names the path's session only, no range.
        [Fact]
        public void DvrArchivePlaysThePathOfTheAskedTimesWithAPlainPlay()
        {
            // Yesterday (the recorder is searched day by day up to now): 10:00:30 in a file from 10:00 to 11:00.
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var start = asked.AddSeconds(-30).ToLocalTime();
            var end = asked.AddMinutes(59).AddSeconds(30).ToLocalTime();
            int pages = 0; // findNextFile pages since the search was made: the file on the first, none after
            var rtspRequests = new List<string>();
            var frame = FirstFrame(conParams => new DvrArchiveSubStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0)),
                query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                    : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                        ? "found=1\r\nitems[0].EndTime=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nitems[0].StartTime=" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n"
                        : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", rtspRequests);

            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            Assert.Equal(asked, frame.TimeStamp);
            var local = asked.ToLocalTime();
            lock (rtspRequests)
            {
                string describe = rtspRequests.First(r => r.StartsWith("DESCRIBE"));
                Assert.Contains("/cam/playback?channel=1&starttime=" + local.Year + "_" + local.Month + "_" + local.Day + "_" + local.Hour + "_" + local.Minute + "_30&endtime=", describe);
                string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                Assert.StartsWith("PLAY rtsp://127.0.0.1:", play);
                Assert.Contains("/cam/playback?channel=1&starttime=", play);
                Assert.DoesNotContain("Range:", play);
            }
        }

        // The Melnonex plug-in's archive providers (DynacolorArchiveProvider and MelnonexArchiveSearch, on 003's
        // ArchiveFragmentProvider) list the recorder's files through its mediaFileFind search, in UTC, as the play time
        // helper asks them through IArchiveProvider.
        [Fact]
        public void MelnonexArchiveProvidersListTheRecordersFiles()
        {
            var day = DateTime.UtcNow.Date.AddDays(-1);
            string start = day.AddHours(10).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            string end = day.AddHours(11).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            int pages = 0;
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=" + end + "\r\nitems[0].StartTime=" + start + "\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", requests);
            try
            {
                var conParams = Channel(((IPEndPoint)camera.LocalEndpoint).Port, 554);
                foreach (IArchiveProvider provider in new IArchiveProvider[] { new DynacolorArchiveProvider(conParams), new MelnonexArchiveSearch(conParams) })
                {
                    var fragment = Assert.Single(provider.GetArchiveFragments(day, day.AddDays(1)));
                    Assert.Equal(day.AddHours(10), fragment.StartTime);
                    Assert.Equal(day.AddHours(11), fragment.EndTime);
                }
                lock (requests)
                    Assert.Contains(requests, r => r.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=5&condition.Channel=0&condition.StartTime="));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The file found for the asked time is played from its own path, the PLAY's range measured from the file's start
        // (10:00:30 in a file from 10:00:00: npt=30), at the asked speed; its key frame comes out stamped with the asked time.
        [Fact]
        public void MelnonexArchivePlaysTheFoundFileFromTheAskedTime()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            string file = "mnt/sd/2026-01-02/001/dav/10/10.00.00-11.00.00[R][0@0][0].dav".PadRight(62, '_');
            int pages = 0; // findNextFile pages since the last findFile: the file on the first, none after
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(query => query.Contains("name=NTP") ? "table.NTP.TimeZone=0\r\n"
                : query.Contains("action=factory.create") ? "result=5\r\n"
                : query.Contains("action=findFile") && Interlocked.Exchange(ref pages, 0) >= 0 ? "OK\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=2026-01-02 11:00:00\r\nitems[0].FilePath=" + file + "\r\nitems[0].StartTime=2026-01-02 10:00:00\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "melnonex-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var asked = new DateTime(2026, 1, 2, 10, 0, 30, DateTimeKind.Utc);
                var driver = new MelnonexArchiveSubStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 2.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(asked, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/" + file + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("\r\nRange: npt=30.000-\r\n", play);
                    Assert.Contains("\r\nSpeed: 2\r\n", play);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // MediaFileFinder (the recorders' mediaFileFind.cgi archive search): a finder made, the day's files asked for on
        // the channel, the fragments within the range read, the finder closed and destroyed.
        [Fact]
        public void MediaFileFinderListsTheRecordersFragments()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("action=factory.create") ? "result=5\r\n"
                : path.Contains("action=findNextFile")
                    ? "found=2\r\nitems[0].StartTime=2026-01-02 10:00:00\r\nitems[0].EndTime=2026-01-02 11:00:00\r\n" +
                      "items[1].StartTime=2026-01-03 10:00:00\r\nitems[1].EndTime=2026-01-03 11:00:00\r\n"
                    : "OK\r\n", requests);
            try
            {
                var fragments = new MediaFileFinder(DeviceStreamsTests.CameraWithPorts(camera)).FindArchiveFragments(new DateTime(2026, 1, 2, 0, 0, 0), new DateTime(2026, 1, 2, 23, 0, 0));
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(), fragment.StartTime);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=5&condition.Channel=0&condition.StartTime=2026-1-2", requests[1]);
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=destroy&object=5 ", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // A full page of the recorder's files, all ending before the asked start: no fragment, and the search goes on to
        // the next day instead of failing.
        [Fact]
        public void MediaFileFinderGoesPastAFullPageEndingBeforeTheAskedStart()
        {
            var camera = StandInCameras.HttpCamera(path => path.Contains("action=factory.create") ? "result=5\r\n"
                : path.Contains("action=findNextFile")
                    ? "found=100\r\nitems[0].StartTime=2026-01-02 10:00:00\r\nitems[0].EndTime=2026-01-02 11:00:00\r\n"
                    : "OK\r\n", new List<string>());
            try
            {
                Assert.Empty(new MediaFileFinder(DeviceStreamsTests.CameraWithPorts(camera)).FindArchiveFragments(new DateTime(2026, 1, 2, 12, 0, 0), new DateTime(2026, 1, 2, 23, 0, 0)));
            }
            finally
            {
                camera.Stop();
            }
        }

        // MediaFilesFinderApi (the recorder archive search of ArchiveSubStream.2): the dav and mp4 files of the range asked
        // for, each file found read as a fragment; a day the recorder answers with an error is skipped.
        [Fact]
        public void MediaFilesFinderApiReadsTheFilesFound()
        {
            var requests = new List<string>();
            string path = "/mnt/sd/2026-01-02/001/dav/10/10.00.00-11.00.00[R][0@0][0].dav".PadRight(62, '_');
            var camera = StandInCameras.HttpCamera(query => query.Contains("action=factory.create") ? "result=3\r\n"
                : query.Contains("action=findNextFile")
                    ? "found=1\r\nitems[0].EndTime=2026-01-02 11:00:00\r\nitems[0].FilePath=" + path + "\r\nitems[0].StartTime=2026-01-02 10:00:00\r\n"
                    : "OK\r\n", requests);
            try
            {
                var start = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Local);
                var fragment = Assert.Single(new MediaFilesFinderApi(DeviceStreamsTests.CameraWithPorts(camera)).FindFragments(start, start.AddHours(23)));
                Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(), fragment.StartTime.ToUniversalTime());
                lock (requests)
                {
                    Assert.Contains(requests, r => r.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=3&condition.Channel=0&") && r.Contains("condition.Types[0]=dav&condition.Types[1]=mp4"));
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=destroy&object=3 ", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // A recorder's file path is as long as it is: the whole path up to its line end is read with the file's times.
        [Fact]
        public void MediaFilesFinderApiReadsAPathOfAnyLength()
        {
            string path = "/mnt/dvr/mmc0p2_0/2026-01-02/0/dav/10/10.00.00-11.00.00[R][0@0][0].dav";
            var fragment = Assert.Single(new MediaFilesFinderApi(null).ParseMediaPaths(DateTime.MinValue, DateTime.MaxValue,
                "found=1\r\nitems[0].EndTime=2026-01-02 11:00:00\r\nitems[0].FilePath=" + path + "\r\nitems[0].Length=1024\r\nitems[0].StartTime=2026-01-02 10:00:00\r\n"));
            Assert.Equal(path, fragment.MediaPath);
            Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(), fragment.StartTime);
        }

        private static readonly Guid IpcFirmware2800 = new Guid("3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A");

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The five types in the plug-in's order of names; the Firmware 2.800+ camera's main stream asks the realmonitor
        // path of channel 1 (the channel's 0 sent as 1), subtype 0, and hands the camera's H.264 key frame to SubStreamA.
        [Fact]
        public void MelnonexTypesRegisterAndTheFirmware2800CameraStreamsItsRealmonitorPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Melnonex (IPC, SD)-Series", "Melnonex (IPC, SD)-Series (Firmware 2.800+)", "Melnonex DHOP Series", "Melnonex Video Recorder", "Melnonex VTO-XXXX" },
                new[] { "651BB7C7-24C4-400D-97D0-59B20E381F8C", "3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A", "15A7D2F9-7AEE-4B8C-84D1-A7C1B3C65039",
                    "D762CA7A-4F94-4FFB-9116-936C2E820133", "2F3B2BC6-241E-4875-A807-A7EC05B36446" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName).ToArray());
            Assert.True(registry.RtfrReferences[IpcFirmware2800].ContainsKey(VideoStreamFormats.H265));

            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<DynacolorLiveStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=1&subtype=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The type's analyst, keyed under the temperature analyst's id: of the camera's event stream a hot spot's start
        // becomes the thermal alarm with its temperature and a 0.2 square around its point (0..8192 mapped onto 0..1); its
        // stop is skipped.
        [Fact]
        public void ThermalAnalystSendsTheHotSpotStartOfTheEventStream()
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var analystType = service.AnalystTypes[new TemperatureReceivingAnalystDescription().Id];
            Assert.Equal(typeof(ThermalAlarmProvider), analystType);

            const string hotSpot = "Code=HotSpotWarning;action={0};index=0;data={{\"AlarmCondition\":\"Above\",\"HotSpotValue\":{1},\"Point\":[4096,2048],\"TemperatureUnit\":\"Centigrade\"}}\r\n";
            var requests = new List<string>();
            var camera = PanasonicPluginTests.Camera(requests, "-", "", "/cgi-bin/eventManager.cgi?action=attach&codes=[All]",
                new[] { "text/plain", string.Format(hotSpot, "Stop", "30.5") }, new[] { "text/plain", string.Format(hotSpot, "Start", "45.5") });
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(analystType, conParams, new SubStreamParameters(StreamTypes.Main));
            var alarms = new List<CameraBuiltInThermalAlarmEvent>();
            stream.EventReceived += (sender, e) => { lock (alarms) if (e.Event is CameraBuiltInThermalAlarmEvent alarm) alarms.Add(alarm); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            var first = alarms[0];
            Assert.Equal(45.5, first.Temperature);
            Assert.Equal(new[] { 0.4, 0.15, 0.2, 0.2 }, new[] { first.AlarmZoneLeft, first.AlarmZoneTop, first.AlarmZoneWidth, first.AlarmZoneHeight }.Select(v => Math.Round(v, 6)).ToArray());
            lock (requests) Assert.StartsWith("GET /cgi-bin/eventManager.cgi?action=attach&codes=", requests[0]);
        }

        private static readonly Guid MelnonexIpcSd = new Guid("651BB7C7-24C4-400D-97D0-59B20E381F8C");

        // The Melnonex plug-in (DevicePlugin.cs, the newer version of MelnonexPlugin.cs): both series registered; the
        // (IPC, SD)-Series' main stream (the Melnonex-clone registration's) asks the camera's realmonitor path of
        // channel 1 (the channel's 0 sent as 1), subtype 0.
        [Fact]
        public void MelnonexIpcChannelStreamsTheRealmonitorPathOfItsMainStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Melnonex (IPC, SD)-Series", registry.DevTypes[MelnonexIpcSd].DevTypeBrandName + " " + registry.DevTypes[MelnonexIpcSd].DevTypeModelName);
            Assert.Equal("Video Recorder", registry.DevTypes[new Guid("D762CA7A-4F94-4FFB-9116-936C2E820133")].DevTypeModelName);
            Assert.True(registry.RtfrReferences[MelnonexIpcSd].ContainsKey(VideoStreamFormats.H264));

            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=1&subtype=0 ",
                QTechPluginTests.StreamMain(MelnonexIpcSd, "127.0.0.1", typeof(RealMonitorStreamProvider)));
        }

        [Fact]
        public void MelnonexRealTimeStreamAsksForTheChannelsSecondarySubtypeAndPushesTheH264KeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var sps = new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = IpeyePluginTests.RtspCamera(sdp, new[] { sps, pps, idr }, requests);
            try
            {
                var driver = IpeyePluginTests.CreateStream(typeof(MideDor.MelnonexRealTimeStream), 3, ((IPEndPoint)camera.LocalEndpoint).Port,
                    new SubStreamParameters(StreamTypes.Low) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(IpeyePluginTests.FirstFrame(driver));

                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=3&subtype=1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), EasynPluginTests.Address(camera), 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // FocusZoomCameraService: zoom in at 50 sends zoom 0.50 with focus -1.00; a zero speed then stops the zoom with 0.00.
        [Fact]
        public void FocusZoomCameraServiceZoomsAndStopsThroughDevVideoInput()
        {
            var requests = new List<string>();
            var camera = EasynPluginTests.Camera(requests);
            try
            {
                var ptz = new FocusZoomCameraService(Params(camera));
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(50);
                ptz.ContiniousZoomIn(0);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/devVideoInput.cgi?action=adjustFocusContinuously&focus=-1.00&zoom=0.50",
                    "GET /cgi-bin/devVideoInput.cgi?action=adjustFocusContinuously&focus=-1.00&zoom=0.00"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
