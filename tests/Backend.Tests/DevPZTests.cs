using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issues 24, 31), part devPZ (session 14): files P-Z directly in 006_MideDor/src: the camera's built-in
    // analytics events read off its metadata stream, and the archive's packed frame times.
    public class DevPZTests
    {
        // A camera's ONVIF metadata stream: an object, a tracking alarm on it, a tampering alarm, a flame alarm that is
        // over (Value false), and a tampering topic whose analyst the channel does not have enabled is not asked for.
        private const string MetadataStream =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
            "<tt:VideoAnalytics><tt:Frame UtcTime=\"2024-05-06T07:08:09.100Z\">" +
            "<tt:Object ObjectId=\"17\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"10\" top=\"20\" right=\"110\" bottom=\"220\"/>" +
            "<tt:CenterOfGravity x=\"60\" y=\"120\"/></tt:Shape></tt:Appearance></tt:Object>" +
            "</tt:Frame></tt:VideoAnalytics>" +
            "<tt:Event>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">CrossingLine</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Key><tt:SimpleItem Name=\"ObjectId\" Value=\"17\"/></tt:Key>" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"true\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">SignalTooBlurry</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"True\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">FlameDetected</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"false\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "</tt:Event></tt:MetadataStream>";

        private static ConnectionParameters Channel(params Guid[] enabledAnalysts)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false)
            {
                EnabledCameraBuiltInAnalystsSettings = enabledAnalysts.Select(id => new CameraBuiltInAnalystSettings { Id = id }).ToArray()
            };
        }

        // As the metadata stream handler reads a document: the tt: and wsnt: prefixes taken off, the objects parsed
        // first and handed to the events' parser.
        private static List<RawEvent> ParseAsTheStreamDoes(ConnectionParameters conParams)
        {
            var metadataXml = XElement.Parse(MetadataStream.Replace("tt:", string.Empty).Replace("wsnt:", string.Empty));
            var objects = CameraMetadataParser.ParseObjects(metadataXml);
            return RawEventParser.ParseEvents(conParams, metadataXml, objects);
        }

        [Fact]
        public void RawEventParserRaisesTheEnabledAnalystsAlarmsOfTheMetadataStreamWithTheirObjects()
        {
            var events = ParseAsTheStreamDoes(Channel(AnalystGuids.TrackingMetadataAnalystId, AnalystGuids.TamperingAnalystId, AnalystGuids.AnalystId11));

            Assert.Equal(2, events.Count);
            var tracking = Assert.IsType<CameraBuiltInTrackingAlarmEvent>(events[0]);
            Assert.Equal(17, tracking.ObjectId);
            Assert.Equal((int)TrackingEventType.CrossingLine, tracking.EventType);
            Assert.Equal("CrossingLine", tracking.SourceName);
            var tampering = Assert.IsType<CameraBuiltInTamperingEvent>(events[1]);
            Assert.Equal((int)TamperingType.DefocusDetection, tampering.TamperingType);

            // Without the tracking analyst enabled for the channel only the tampering alarm is raised.
            Assert.IsType<CameraBuiltInTamperingEvent>(Assert.Single(ParseAsTheStreamDoes(Channel(AnalystGuids.TamperingAnalystId))));
        }

        [Fact]
        public void PtzCommandEncoderBuildsThePelcoDPacketWithItsChecksumAndSendsNothingForAnActionItHasNoCommandFor()
        {
            var memory = new BytesMemoryManager(1 << 10, 16);

            // Sync, address 1, pan right (00 02) at pan and tilt speed 0x20, checksum 1 + 2 + 0x20 + 0x20 = 0x43.
            Assert.Equal("FF010002202043", PtzCommandEncoder.EncodeCommand(memory, 1, Basic.Device.Ptz.Enums.PtzAction.MoveRight, 0x20, 0x20));
            // Go to preset 5 (00 07), the checksum keeping the sum's low byte: 0xFF + 7 + 5 = 0x10B.
            Assert.Equal("FFFF000700050B", PtzCommandEncoder.EncodeCommand(memory, 0xFF, Basic.Device.Ptz.Enums.PtzAction.CallPreset, 0, 5));
            // Focus stop has no Pelco command in the table: an empty command, nothing to send.
            Assert.Equal(string.Empty, PtzCommandEncoder.EncodeCommand(memory, PtzCommandEncoder.DefaultDeviceAddress, Basic.Device.Ptz.Enums.FocusAction.Stop));
        }

        [Fact]
        public void PtzCommandBuilderWrapsEachMoveInTheSignedXmlRequestAndRefusesAnActionWithoutAMacro()
        {
            var builder = new PtzCommandBuilder("admin", "secret", "http://127.0.0.1/");
            string hash;
            using (var md5 = System.Security.Cryptography.MD5.Create())
                hash = string.Concat(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes("admin,secret,http://127.0.0.1/")).Select(b => b.ToString("x2")));
            string auth = "<authenticationinfo type=\"7.0\"><username>admin</username><password>" +
                Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(hash)) + "</password><authenticationid>http://127.0.0.1/</authenticationid></authenticationinfo>";

            Assert.Equal("<contentroot>" + auth + "<ptzparam xmlns=\"http://www.kedacom.com/ver10/XMLSchema\" version=\"1.0\">" +
                "<ptzevent>move_leftup</ptzevent><panspeed>5</panspeed><tilspeed>6</tilspeed></ptzparam></contentroot>",
                builder.BuildPanTiltCommand(Basic.Device.Ptz.Enums.PtzAction.MoveLeftUp, 5, 6));
            Assert.Contains("<ptzevent>zoomwide</ptzevent><ispspeed>3</ispspeed>", builder.BuildZoomCommand(Basic.Device.Ptz.Enums.ZoomAction.Wide, 3));
            Assert.Contains("<ptzevent>focusstop</ptzevent>", builder.BuildFocusCommand(Basic.Device.Ptz.Enums.FocusAction.Stop, 1));
            Assert.Throws<KeyNotFoundException>(() => builder.BuildPanTiltCommand(Basic.Device.Ptz.Enums.PtzAction.CallPreset, 1, 1));
        }

        // A camera's DESCRIBE answer (the SDP), H.264 or MPEG-4 video and one audio track.
        private static string Sdp(string videoLines, string audioLines)
        {
            return "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session streamed by the camera\r\nt=0 0\r\n" + videoLines + audioLines;
        }

        private const string H264Video = "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001e;sprop-parameter-sets=Z0IAHpWgLQ==,aM44gA==\r\na=control:trackID=1\r\n";

        private const string Mpeg4Video = "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
            "a=fmtp:96 profile-level-id=1;config=000001B001000001B5;\r\na=control:trackID=1\r\n";

        // The audio set-up the parsers hand the decoder: the format's name (length first), then its parameter text.
        private static string AudioConfig(byte[] config)
        {
            return System.Text.Encoding.ASCII.GetString(config, 4, BitConverter.ToInt32(config, 0)) + "|" +
                System.Text.Encoding.ASCII.GetString(config, 4 + BitConverter.ToInt32(config, 0), config.Length - 4 - BitConverter.ToInt32(config, 0));
        }

        [Fact]
        public void H264SdpParserReadsTheParameterSetsAndAnAmrTrackOffTheDescribeAnswer()
        {
            var parser = new H264SdpParser2 { RequestedStreamType = MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(parser.ParseMediaDescription(Sdp(H264Video, "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 AMR/8000\r\na=control:trackID=2\r\n"), false));

            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0x2D }, parser.SpsBytes);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 }, parser.PpsBytes);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("AMR|", AudioConfig(parser.AudioConfigBytes));
            Assert.Equal(MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);
        }

        [Fact]
        public void RtspResponseParser6ReadsTheMpeg4ConfigAndTakesAnUnnamedAudioCodecForMuLaw()
        {
            var parser = new RtspResponseParser6 { DesiredStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(parser.ParseMediaDescription(Sdp(Mpeg4Video, "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n"), false));

            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1, 0, 0, 1, 0xB5 }, parser.ConfigData.Take(9).ToArray());
            Assert.Equal(29, parser.ConfigData.Length);
            Assert.Equal("G711U|", AudioConfig(parser.AudioConfigData));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);
        }

        [Fact]
        public void RtspTrackParser3WritesAnMpeg4CamerasG726BitRateIntoTheAudioSetUp()
        {
            var parser = new RtspTrackParser3 { RequestedStreamType = MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(parser.ParseMediaDescription(Sdp(Mpeg4Video, "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n"), false));

            Assert.Equal("G726|32", AudioConfig(parser.AudioConfigBytes));
            Assert.Equal(MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);
        }

        [Fact]
        public void RtspPortTrackParserWritesAnAacTracksModeIntoTheAudioSetUp()
        {
            var parser = new RtspPortTrackParser { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(parser.ParseMediaDescription(Sdp(H264Video, "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;profile-level-id=15;mode=AAC-hbr;config=1408;sizelength=13\r\na=control:trackID=2\r\n"), false));

            Assert.Equal("trackID=2", parser.AudioTrackId);
            Assert.Equal("MPEG4GenericAudio|", AudioConfig(parser.AudioConfig).Substring(0, "MPEG4GenericAudio|".Length));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.ActualStreamType);
        }

        [Fact]
        public void RtspResponseParser10ReadsTheVideoAudioAndMetadataTracksOfACamerasDescribeAnswer()
        {
            var parser = new RtspResponseParser10 { RequestedStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata };
            string answer = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/media/\r\nContent-Type: application/sdp\r\n\r\n" +
                Sdp(H264Video, "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n" +
                    "m=application 0 RTP/AVP 107\r\na=rtpmap:107 vnd.onvif.metadata/90000\r\na=control:trackID=3\r\n");
            Assert.True(parser.ParseDescribeResponse(answer, false));

            Assert.Equal("rtsp://127.0.0.1/media/", parser.ContentBaseUrl);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0x2D }, parser.SpsBytes);
            Assert.Equal("trackID=1", parser.VideoTrackId);
            Assert.Equal("trackID=2", parser.AudioTrackId);
            Assert.Equal("G726|32", AudioConfig(parser.AudioDecoderConfig));
            Assert.Equal(107, parser.MetadataPayloadType);
            Assert.Equal("trackID=3", parser.MetadataTrackId);
            Assert.Equal(MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata, parser.StreamType);
        }

        [Fact]
        public void PackedDateTimeConverterPacksAndReadsTheArchivesFrameTimes()
        {
            var time = new DateTime(2021, 3, 15, 10, 20, 30);
            // 21 years after 2000 in the top six bits, then month, day, hour, minute and second.
            byte[] packed = { 0x54, 0xDE, 0xA5, 0x1E };

            Assert.Equal(packed, PackedDateTimeConverter.EncodeDateTime(time));
            Assert.Equal(time, PackedDateTimeConverter.DeserializeDateTime(new byte[] { 0xFF }.Concat(packed).ToArray(), 1));
            Assert.Equal(new byte[4], PackedDateTimeConverter.EncodeDateTime(DateTime.MinValue));
            Assert.Equal(new byte[] { 0x07, 0xE5, 3, 15, 10, 20, 30 }, PackedDateTimeConverter.SerializeDateTime(time));
            using (var buffer = PackedDateTimeConverter.EncodeDateTimeToBuffer(time, new BytesMemoryManager(1 << 10, 16)))
                Assert.Equal(packed, Enumerable.Range(0, 4).Select(i => buffer[i]).ToArray());
        }
    }
}
