using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Dynacolor plug-in (DynacolorPlugin.cs) loaded by the server's plug-in host, and its drivers against stand-ins
    // on 127.0.0.1: the EVC-DN's event stream (CameraStreamProvider.cs, built as CameraStreamProvider11, on
    // OnvifLiveStream with its own ONVIF client options) against OnvifPluginTests' stand-in ONVIF camera (port 0); the
    // recorder's archive provider and the PTZ control over CGI; a channel made through the registry as the server makes
    // it, its main stream (DynacolorMotionDetectionStream) playing the format's "/h264" from a stand-in RTSP camera
    // (the channel's port 554 pointed at it).
    [Collection("LogFacade.LogManager")]
    public class DynacolorPluginTests
    {
        private static readonly Guid EvcDn = new Guid("E8A69892-EA34-4D82-A318-0D6DDE964813");

        // The EVC-DN type's Additional1 stream, made as its camera service names it: it asks the camera's ONVIF service
        // on the channel's port 80 entry even when that entry is not marked external (the address gives no port, so
        // the plain OnvifLiveStream would ask 127.0.0.1:80), subscribes at the events service and pulls at the
        // subscription (moved to that port) without the base's PT14S timeout.
        [Fact]
        public void DynacolorEventStreamPullsThroughTheChannelsOnvifPortEntry()
        {
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.MotionAnswers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), DevTypeId = EvcDn, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 80, new ExternalNetworkPortInfo(port, false) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var conParams = chDef.ExtractConnectionParameters();
                var service = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[EvcDn].GetCameraService(conParams, new[] { chDef.MainStreamSettings });
                Type eventStream = service.StreamProviderTypes[ChannelStreamTypes.Additional1];
                Assert.Equal(typeof(CameraStreamProvider11), eventStream);

                IpDevicesCommon.SystemStarted = true;
                var driver = (CameraStreamBase)Activator.CreateInstance(eventStream, conParams, chDef.MainStreamSettings);
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PullMessages ")); }, 15000),
                        string.Join("|", requests.Select(r => r.Split(' ')[0])));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                {
                    Assert.Contains(requests, r => r.StartsWith("CreatePullPointSubscription "));
                    Assert.DoesNotContain("PT14S", requests.First(r => r.StartsWith("PullMessages ")));
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // ArchiveFragmentProvider.cs, built as ArchiveFragmentProvider18 (the archive provider on the 003 base over the
        // built ArchiveFragmentReader2): the recorder's fragment list through /cgi-bin/system?...V2_QUERYLS with the
        // channel's login, the next page asked from the count already read while the reply says MOREDATA.
        [Fact]
        public void ArchiveProviderPagesTheRecordersFragmentList()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.EndsWith(",0")
                ? "<Item StartUTC=\"1700000000\" StopUTC=\"1700000600\"/>\n<Item StartUTC=\"1700000700\" StopUTC=\"1700001300\"/>\nMOREDATA"
                : "<Item StartUTC=\"1700001400\" StopUTC=\"1700002000\"/>", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false,
                    false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var day = new DateTime(2023, 11, 14, 0, 0, 0, DateTimeKind.Utc);
                var fragments = new ArchiveFragmentProvider18(conParams).GetArchiveFragments(day, day.AddDays(1));

                Assert.Equal(new[] { 1700000000L, 1700000700L, 1700001400L }, fragments.Select(f => (long)(f.StartTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
                Assert.Equal(new DateTime(2023, 11, 14, 22, 46, 40, DateTimeKind.Utc), fragments[2].EndTime);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("GET /cgi-bin/system?USER=admin&PWD=secret&V2_QUERYLS=1699920000,1700006400,RECORDING,0 ", requests[0]);
                    Assert.Contains(",RECORDING,2 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static ConnectionParameters Params(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dynacolor-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        internal static object Create(string typeName, params object[] args)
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
            var camera = StandInCameras.HttpCamera((line, body) =>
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

        private static readonly Guid Dynacolor = new Guid("8D228B00-F99F-4BE3-9287-9D9C203916DB");

        [Fact]
        public void PluginRegistersTheDynacolorTypeAndItsChannelStreamsTheH264Path()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Dynacolor DynacolorCam", registry.DevTypes[Dynacolor].DevTypeBrandName + " " + registry.DevTypes[Dynacolor].DevTypeModelName);
            Assert.True(registry.RtfrReferences[Dynacolor].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(EtroVisionPluginTests.Sdp, EtroVisionPluginTests.StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dynacolor, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("DynacolorMotionDetectionStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
