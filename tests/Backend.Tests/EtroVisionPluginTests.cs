using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The EtroVision plug-in (EtroVisionPlugin) loaded by the server's plug-in host, and channels made through the
    // server's registry as the server makes them, against stand-ins on 127.0.0.1: the EVxxxx's outputs and PTZ over
    // CGI; an EVxxxx/Nxx channel's main stream (LiveSubStream) reading the RTSP path from the stand-in camera's
    // /config/stream.cgi (CameraStreamConfigReader) and streaming the H.264 there from a stand-in RTSP camera (the
    // channel's port 554 pointed at it). Its helpers serve the tests of other plug-ins (AxyCam, Bersan, Dynacolor,
    // Polyvision).
    [Collection("LogFacade.LogManager")]
    public class EtroVisionPluginTests
    {
        internal static SecChannel ChDef(string devType, TcpListener camera)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsPTZ = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        internal static CameraStreamProvider Channel(SecChannel chDef)
        {
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        internal static CameraStreamProvider Channel(string devType, TcpListener camera)
        {
            return Channel(ChDef(devType, camera));
        }

        internal static string Line(List<string> requests, int index)
        {
            lock (requests) return requests[index].Substring(0, requests[index].IndexOf(" HTTP/", StringComparison.Ordinal));
        }

        // The EVxxxx's outputs (the /config/io.cgi of the built DLinkOutputDevice): output 0 on is out1=on; the states read
        // back from the page's outN lines.
        [Fact]
        public void EtroVisionOutputsSetAndReadIoCgi()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "out1=on\r\nout2=off\r\n", requests);
            try
            {
                var outputs = Channel(EtroVisionPlugin.EvxxxxSeriesGuid, camera).GetDigitalOutputsController();
                outputs.SetOutput(0, 1);
                Assert.Equal("GET /config/io.cgi?out1=on", Line(requests, 0));
                Assert.Equal(new[] { "1=1", "2=0" }, outputs.GetOutputsStates().Select(p => p.Index + "=" + p.Value).OrderBy(x => x));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The EVxxxx's PTZ (the NIPCA DLinkPtzDevice): a camera that gives no answer to get_pos takes the /config/
        // branch, its presets read from ptz_preset_list.cgi and one gone to by name.
        [Fact]
        public void EtroVisionPtzGoesToAPresetThroughTheConfigPtzCommands()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("preset_list") ? "presets=Gate,Yard\r\n" : path.Contains("get_pos") ? "" : "OK", requests);
            try
            {
                var ptz = Channel(EtroVisionPlugin.EvxxxxSeriesGuid, camera).GetPtzController();
                Assert.IsType<DLinkPtzDevice>(ptz);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                Assert.Contains("GET /config/ptz_preset.cgi?act=go&name=Yard", Enumerable.Range(0, requests.Count).Select(i => Line(requests, i)));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The EVxxxx's capabilities (ProfileListProvider): one "Profile N" per profile id on the camera's /config/video.cgi,
        // with every digit of the id, so profile 12 is named "Profile 12".
        [Fact]
        public void EtroVisionProfileListNamesProfilesAboveNineByTheirWholeNumber()
        {
            var requests = new List<string>();
            var web = BewardPluginTests.WebCamera(request => "profile_id_1=1\r\nprofile_id_12=12\r\n", requests);
            try
            {
                var provider = new ProfileListProvider(BewardPluginTests.Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo>()));
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    provider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = provider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal(new[] { "Profile 1", "Profile 12" }, capabilities.StreamNames);
                lock (requests)
                    Assert.StartsWith("GET /config/video.cgi ", requests.Single());
            }
            finally
            {
                web.Stop();
            }
        }

        private static readonly Guid Evxxxx = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F");

        private static readonly Guid Ev6 = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE");

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void PluginRegistersTheEtroVisionTypesAndAnEvChannelStreamsFromThePathTheCameraNames()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("EtroVision EV6xxx", registry.DevTypes[Ev6].DevTypeBrandName + " " + registry.DevTypes[Ev6].DevTypeModelName);
            Assert.Equal("EtroVision EVxxxx(A,U,F,R), Nxx(A,U,F)", registry.DevTypes[Evxxxx].DevTypeBrandName + " " + registry.DevTypes[Evxxxx].DevTypeModelName);
            Assert.True(registry.RtfrReferences[Evxxxx].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var web = StandInCameras.WebCamera(new Dictionary<string, string> { { "/config/stream.cgi", "{ \"stream_name\" : \"live\" }" } }, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Evxxxx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "root", Password = "pass",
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
                    Assert.Equal("LiveSubStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests)
                    {
                        Assert.Contains("GET /config/stream.cgi", requests);
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live ", requests.First(r => r.StartsWith("DESCRIBE")));
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
                web.Stop();
            }
        }
    }
}
