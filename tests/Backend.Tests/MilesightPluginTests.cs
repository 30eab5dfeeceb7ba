using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.Tampering;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Milesight plug-in (006 MilesightPlugin.cs, 8253451A-...) loaded by the server's plug-in host with its two
    // types; a channel of its "Milesight Cam" type made through the registry as the server makes it, its main stream
    // played from DevicePluginChannelTests' RTSP camera on 127.0.0.1 (its port 554 mapped there). The Milesight classes
    // of 006_MideDor/src beside it: the data header and the TCP-interleaved reader; the camera's built-in analysts (006
    // AnalystBase.cs), whose sub-stream and person/face stream poll a stand-in camera's alarm statuses on 127.0.0.1 and
    // report the analysts the channel enabled; the relay controller (MilesightIoDevice) against a stand-in camera.
    public class MilesightPluginTests
    {
        private static byte[] MilesightPacket(int codecType, uint timestamp, byte[] payload)
        {
            var header = new byte[88];
            new byte[] { 0x33, 0x22, 0x11, 0x00 }.CopyTo(header, 0);
            BigEndianReader.Instance().GetLengthBytes(payload.Length).CopyTo(header, 52);
            BigEndianReader.Instance().GetLengthBytes(codecType).CopyTo(header, 56);
            BigEndianReader.Instance().GetLengthBytes((int)timestamp).CopyTo(header, 80);
            return header.Concat(payload).ToArray();
        }

        [Fact]
        public void MilesightDataHeaderGivesEachPacketsCodecAndTimeThroughTheCustomHeaderParser()
        {
            // Junk, then H.264, H.264, MJPEG and H.265 packets, read as the archive playback reads them.
            var bytes = new byte[] { 9, 9, 9 }
                .Concat(MilesightPacket(0, 1000, new byte[] { 0, 0, 0, 1, 0x65 }))
                .Concat(MilesightPacket(0, 1040, new byte[] { 0, 0, 1 }))
                .Concat(MilesightPacket(1, 1080, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }))
                .Concat(MilesightPacket(3, 1120, new byte[] { 0, 0, 0, 1, 0x26, 0x01 }))
                .ToArray();
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes)));
            var codecs = new List<VideoCodec2>();
            var times = new List<uint>();
            var payloads = new List<byte[]>();
            parser.PacketHandler = (header, data) =>
            {
                var milesight = (MilesightDataHeader)header;
                codecs.Add(milesight.Codec);
                times.Add(milesight.Timestamp);
                var copy = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.BeginOffset, copy, 0, data.Length);
                payloads.Add(copy);
            };

            Assert.Throws<EndOfStreamException>(() => parser.ProcessPackets<MilesightDataHeader>(CancellationToken.None));

            Assert.Equal(new uint[] { 1000, 1040, 1080, 1120 }, times);
            Assert.Equal(new byte[] { 0, 0, 1 }, payloads[1]);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x26, 0x01 }, payloads[3]);
            var h264 = Assert.IsType<H264VideoCodec>(codecs[0]);
            Assert.False(h264.UseNalUnitValidation);
            Assert.Same(codecs[0], codecs[1]);
            Assert.IsType<JpegVideoCodec>(codecs[2]);
            Assert.IsType<HevcVideoCodec>(codecs[3]);
        }

        [Fact]
        public void MilesightDataOfAnUnknownCodecStopsTheParsing()
        {
            var bytes = MilesightPacket(2, 1000, new byte[] { 1, 2, 3 });
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes)));
            int packets = 0;
            parser.PacketHandler = (header, data) => packets++;

            var error = Assert.Throws<Basic.Parsing.TransportLevel.Custom.CustomParserException>(
                () => parser.ProcessPackets<MilesightDataHeader>(CancellationToken.None));

            Assert.IsType<NotSupportedException>(error.InnerException);
            Assert.Equal(0, packets);
        }

        private const string AlarmStatus = "/cgi-bin/operator/operator.cgi?action=get.all.alarmstatus&format=inf";

        // Only the enabled tampering analyst is polled: its status turning on is reported once as the camera's tampering,
        // the audio status beside it (its analyst not enabled) is not.
        [Fact]
        public void AnalystSubStreamReportsTheEnabledAnalystsAlarmOnce()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { AlarmStatus, "tamper_alarm_status=1\r\naudio_alarm_status=1\r\n" }
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry(); // the plug-in host: the streams' log manager and memory
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                conParams.EnabledCameraBuiltInAnalystsSettings = new[] { new CameraBuiltInAnalystSettings { Id = AnalystGuids.TamperingAnalystId } };
                var driver = new CameraBuiltInAnalystSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<RawEvent>();
                driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 2; }, 10000), string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events)
                {
                    var tampering = Assert.Single(events.OfType<CameraBuiltInTamperingEvent>());
                    Assert.Equal((int)TamperingType.Tampering, tampering.TamperingType);
                    Assert.Empty(events.OfType<Basic.Device.Analysts.AudioDetection.CameraBuiltInAudioDetectionEvent>());
                }
                lock (requests) Assert.Equal("GET " + AlarmStatus, requests[0]);
            }
            finally
            {
                web.Stop();
            }
        }

        // The person and face analysts' stream: face detection off in the camera's configuration, it only polls the alarm
        // statuses and reports the person detected once, never asking for the face's place.
        [Fact]
        public void BuiltInAnalystStreamReportsThePersonAndSkipsFacesTheCameraHasOff()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/operator.cgi?action=get.face.configuration", "face_enable = '0'\r\n" },
                { AlarmStatus, "human_alarm_status=1\r\n" }
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry();
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new BuiltInAnalystStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<RawEvent>();
                driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 3; }, 10000), string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events) Assert.Single(events.OfType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent>());
                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/operator/operator.cgi?action=get.face.configuration", requests[0]);
                    Assert.All(requests.Skip(1), r => Assert.Equal("GET " + AlarmStatus, r));
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The regional people counting stream: two areas turn alarmed with no people count alarm; only the one the camera
        // flags in a stay alarm is reported as a stay time alarm.
        [Fact]
        public void AreaPeopleCountingReportsAStayTimeAlarmOnlyForTheAreaInALongStay()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/operator.cgi?action=get.regional.people&format=inf",
                    "regional_people_region0_enable=1\r\nregional_people_region0_maxstaytime_enable=1\r\n" +
                    "regional_people_region1_enable=1\r\nregional_people_region1_maxstaytime_enable=1\r\n" },
                { "/cgi-bin/operator/operator.cgi?action=get.regional.people.detectdata&format=inf",
                    "frame_alarm=3\r\nstay_alarm=0\r\nstay_alarm0=2\r\nnum1=1\r\nnum2=1\r\n" }
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry();
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new AreaPeopleCountingSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<RawEvent>();
                driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 3; }, 10000), string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events)
                {
                    var alarm = Assert.Single(events.OfType<Basic.Device.Analysts.AreaPeopleCounting.CameraBuiltInAreaPeopleCountingAlarmEvent>());
                    Assert.Equal(2, alarm.AreaId);
                    Assert.Equal((int)Basic.Device.Analysts.AreaPeopleCounting.AreaPeopleCountingAlarmType.PeopleStayTimeExceeded, alarm.AlarmType);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        private static readonly Guid MilesightCam = new Guid("14E34DDD-BB07-4BBB-9C2C-E513EB42B45F");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's two types, the MS-C2972's camera archive and its playback speeds; the Milesight Cam channel's main
        // stream: the path its sub-stream loop maps (StreamTypePathProvider's "/main"), the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheMilesightTypesWhoseCamChannelStreamsTheMainPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var c2972 = registry.DevTypes[new Guid("C01888E7-C8A5-48F2-80AC-2C4BFD8E6DDC")];
            Assert.Equal("Milesight MS-C2972-xxx", c2972.DevTypeBrandName + " " + c2972.DevTypeModelName);
            Assert.Equal("Milesight Cam", registry.DevTypes[MilesightCam].DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, c2972.StorageType);
            Assert.Equal(new[] { 0.25, 0.5, 1, 4 }, c2972.ArchivePlaybackSpeeds);
            Assert.True(new HashSet<VideoStreamFormats> { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.JPEG }
                .SetEquals(registry.RtfrReferences[MilesightCam].Keys));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "milesight", DevTypeId = MilesightCam, Ip = "127.0.0.1", Login = "admin", Password = "secret",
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
                    Assert.IsType<StreamTypePathProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/main ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        // The Milesight relay controller (MilesightIoDevice, internal, made by the Milesight plug-in as the device's
        // IoDevice): asks operator.cgi for the relay states, keeps the reported count of outputs sorted by index, a
        // logical state "0" being output on; switching sends trigger.event.io for the output.
        [Fact]
        public void MilesightIoDeviceReadsTheRelayStatesAndTriggersAnOutput()
        {
            var requests = new List<string>();
            var camera = DLinkPluginTests.HttpCamera(index => index == 0
                ? "io_relayoutput_num=2\r\nio_relayoutput_logicalstate_3=0\r\nio_relayoutput_logicalstate_2=1\r\nio_relayoutput_logicalstate_1=0\r\n"
                : "OK", requests);
            try
            {
                var type = typeof(BasicPlugin).Assembly.GetType("MilesightIoDevice", true);
                var device = (Gardalor.IpDevices.IO.IDigitalOutputsController)Activator.CreateInstance(type, DLinkPluginTests.CameraParams(camera));
                var states = device.GetOutputsStates();
                device.SetOutput(2, 1);
                Assert.Equal(new[] { "1:1", "2:0" }, states.ConvertAll(p => p.Index + ":" + p.Value).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/operator/operator.cgi?action=get.event.io&format=inf HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/operator/operator.cgi?action=trigger.event.io&trigger_alarm_output_2=1 HTTP", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
