using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Device.Storage.SD;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using CameraStreaming;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.CNB.Basic.Parser;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // The SDP and RTSP reply parsers of 006_MideDor/src's camera drivers, each on the real DESCRIBE (and, where it reads
    // one, SETUP) answer its camera sends: the video and audio tracks, their payload types, parameter sets and decoder
    // configs, the audio set-up handed to the decoder, and the session, timeout and channels of the SETUP answer.
    public class SdpParserTests
    {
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
        public void H264SdpParserRefusesADescribeAnswerWithoutParameterSets()
        {
            var parser = new H264SdpParser2 { RequestedStreamType = MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly };

            Assert.False(parser.ParseMediaDescription(Sdp("m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n", string.Empty), false));
        }

        [Fact]
        public void H264SdpParserTakesTheVideoPayloadTextFromTheVideoMediaLine()
        {
            var parser = new H264SdpParser { RequestedStreamType = RtspStreamType.VideoOnly };
            Assert.True(parser.ParseSdp("RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Type: application/sdp\r\n\r\n" + Sdp(H264Video, string.Empty), false));

            Assert.Equal("RTP/AVP", parser.VideoPayloadText);
            Assert.Equal(96, parser.VideoPayloadType);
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

        // RtspResponseParser on an SDP that lists the sound before the video: the audio track is still found.
        [Fact]
        public void RtspResponseParserFindsAnAudioTrackThatTheSdpListsBeforeTheVideoTrack()
        {
            var parser = new RtspResponseParser { RequestedStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(parser.ParseDescribeResponse("RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Type: application/sdp\r\n\r\n" +
                Sdp("m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:trackID=2\r\n", H264Video), false));

            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("trackID=1", parser.VideoTrackId);
            Assert.Equal(8, parser.AudioPayloadType);
            Assert.Equal("trackID=2", parser.AudioTrackId);
            Assert.Equal("G711A|", AudioConfig(parser.AudioDecoderConfig));
            Assert.Equal(MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);
        }

        // RtspResponseHandler asked for metadata alone, on a camera whose SDP has video and metadata but no sound: the
        // metadata track is the one after the video track.
        [Fact]
        public void RtspResponseHandlerTakesTheMetadataTrackAfterTheVideoTrackWhenOnlyMetadataIsAsked()
        {
            var parser = new RtspResponseHandler { RequestedStreamType = RtspStreamType.MetadataOnly };
            Assert.True(parser.ParseSessionDescription("RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Type: application/sdp\r\n\r\n" +
                Sdp(H264Video, "m=application 0 RTP/AVP 107\r\na=rtpmap:107 vnd.onvif.metadata/90000\r\na=control:trackID=3\r\n"), false));

            Assert.Equal(107, parser.MetadataPayloadType);
            Assert.Equal("trackID=3", parser.MetadataTrackId);
            Assert.Equal(RtspStreamType.MetadataOnly, parser.StreamType);
        }

    
        [Fact]
        public void CamerasDescribeAndSetupAnswersGiveTheTracksCodecsAndInterleavedChannels()
        {
            const string describe =
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001f;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==\r\n" +
                "a=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:trackID=2\r\n";
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "sdp-parser-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var parser = new H264SdpMediaParser(false)
            {
                RequestedStreamType = NetworkStreamType.VideoAndAudio,
                LastSdpResponse = "rtsp://127.0.0.1:554/stream1"
            };

            Assert.True(parser.ConfigureStreams(describe, true));
            Assert.Equal(NetworkStreamType.VideoAndAudio, parser.ResolvedStreamType);
            Assert.Equal("rtsp://127.0.0.1:554/stream1/", parser.LastSdpResponse);
            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal(90000, parser.PayloadClockRates[96]);
            Assert.Equal("trackID=1", parser.TrackId);
            Assert.Equal(Convert.FromBase64String("Z0IAH5WoFAFuQA=="), ((H264VideoCodec)parser.SetupState).ParameterSets.Sps);
            Assert.Equal(8, parser.AudioPayloadType);
            Assert.IsType<G711ACodec>(parser.AudioCodec);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 66334873;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("66334873", parser.SessionId);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
            Assert.False(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 4\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", false));
        }

        // A camera's DESCRIBE answer with an H.265 video track: VideoStreamInfo picks the codec from the rtpmap line
        // itself, whatever format the channel was set to.
        [Fact]
        public void VideoStreamInfoPicksTheCodecOfTheCamerasVideoTrackFromItsRtpmap()
        {
            const string describe =
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\nb=AS:4096\r\na=rtpmap:96 H265/90000\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n";

            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "sdp-parser-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var info = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.True(info.ConfigureStreams(describe, false));

            Assert.IsType<HevcVideoCodec>(info.SetupState);
            Assert.Equal(96, info.VideoPayloadType);
            Assert.Equal(4096, info.VideoBitrate);
            Assert.Equal(NetworkStreamType.VideoOnly, info.ResolvedStreamType);

            var unknown = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.False(unknown.ConfigureStreams(describe.Replace("H265/90000", "VP8/90000"), false));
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

        // RtspSessionParser2: the DESCRIBE answer's Content-Base, payload types and track ids, the SPS/PPS of
        // sprop-parameter-sets behind a start code, and an audio config naming the codec (PCMA = G711A).
        [Fact]
        public void RtspSessionParser2ReadsTheCamerasSdp()
        {
            string describe = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://10.0.0.5/live/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 10.0.0.5\r\ns=Live\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAKeKQ,aM48gA==\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:track2\r\n";
            var parser = new RtspSessionParser2 { RequestedStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(describe, false));

            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("track1", parser.VideoTrackId);
            Assert.Equal(8, parser.AudioPayloadNumber);
            Assert.Equal(RtspStreamType.VideoAndAudio, parser.StreamType);
            Assert.Equal(new byte[] { 0, 0, 0, 1 }.Concat(Convert.FromBase64String("Z0IAKeKQ")).ToArray(), parser.SpsBytes);
            Assert.Equal("G711A", Encoding.UTF8.GetString(parser.AudioSpecificConfig, 4, parser.AudioSpecificConfig.Length - 4));
        }

        // RtspResponseParser9 (a reply parser on RtspParserBase3): DESCRIBE's SDP gives the video track, its payload
        // type and its MPEG-4 configuration; the audio track (here G.726 at 32 kbit/s) is read only when sound was asked
        // for, its config naming the codec and its rate.
        [Fact]
        public void RtspResponseParser9ReadsTheVideoTrackAndTheAudioTrackOnlyWhenSoundWasAskedFor()
        {
            string describe = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/mpeg4/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001\r\n" +
                "a=control:trackID=1\r\nm=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";
            var withSound = new RtspResponseParser9 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(withSound.ParseDescribe(describe, false));
            Assert.Equal(96, withSound.VideoPayloadType);
            Assert.Equal("trackID=1", withSound.VideoTrackId);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1 }, withSound.ConfigBytes.Take(5));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, withSound.StreamType);
            Assert.Equal(97, withSound.AudioPayloadType);
            Assert.Equal("trackID=2", withSound.AudioTrackId);
            Assert.Equal(BitConverter.GetBytes(7).Concat(Encoding.UTF8.GetBytes("G726_24" + "32")), withSound.AudioConfigBlob);

            var videoOnly = new RtspResponseParser9 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly };
            Assert.True(videoOnly.ParseDescribe(describe, false));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, videoOnly.StreamType);
            Assert.Null(videoOnly.AudioConfigBlob);
        }

        [Fact]
        public void SdpDescriptionParser2ReadsTheMpeg4ConfigOfTheVideoAndTheAacModeOfTheAudioOfTheDescribe()
        {
            const string config = "000001B001000001B58913000001000000012000C48D8800F50A04169463000001B24C61766335322E3132332E30";
            var parser = new SdpDescriptionParser2 { RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/mpeg4/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=MPEG-4 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=" + config + "\r\n" +
                "a=control:rtsp://127.0.0.1/mpeg4/track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;profile-level-id=15;mode=AAC-hbr;config=1408;sizeLength=13;indexLength=3;indexDeltaLength=3\r\n" +
                "a=control:rtsp://127.0.0.1/mpeg4/track2\r\n", false));

            Assert.Equal("rtsp://127.0.0.1/mpeg4/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("rtsp://127.0.0.1/mpeg4/track1", parser.VideoControlUrl);
            Assert.Equal(Enumerable.Range(0, config.Length / 2).Select(i => Convert.ToByte(config.Substring(i * 2, 2), 16)).ToArray(), parser.ConfigBytes);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.AudioTrackUrl);
            // The audio decoder's descriptor: the codec name's length, the name, then what follows the AAC mode.
            Assert.Equal(BitConverter.GetBytes(9).Concat(Encoding.UTF8.GetBytes("MPEGAudio" + "config=1408;sizelength=13;indexlength=3;indexdeltalength=3")).ToArray(),
                parser.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);
        }

        // A camera's answers to DESCRIBE (H.264 video and G.726 audio) and to SETUP over TCP.
        private const string Describe =
            "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/live1.sdp/\r\nContent-Type: application/sdp\r\n" +
            "Content-Length: 420\r\n\r\n" +
            "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\n" +
            "m=video 0 RTP/AVP 96\r\nb=AS:4000\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001f;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==\r\n" +
            "a=control:rtsp://127.0.0.1:554/live1.sdp/track1\r\n" +
            "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:rtsp://127.0.0.1:554/live1.sdp/track2\r\n";

        [Fact]
        public void SdpResponseParser2ReadsTheTracksParameterSetsAndAudioCodecOfTheDescribeAndTheSessionOfTheSetup()
        {
            var parser = new SdpResponseParser2 { RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(Describe, false));

            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/track1", parser.VideoControlUrl);
            Assert.Equal("track1", parser.VideoTrackUrl);
            var startCode = new byte[] { 0, 0, 0, 1 };
            Assert.Equal(startCode.Concat(Convert.FromBase64String("Z0IAH5WoFAFuQA==")).ToArray(), parser.VideoSpsBytes);
            Assert.Equal(startCode.Concat(Convert.FromBase64String("aM48gA==")).ToArray(), parser.VideoPpsBytes);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/track2", parser.AudioControlUrl);
            Assert.Equal("track2", parser.AudioTrackUrl);
            // The audio decoder's descriptor: the codec name's length, the name, then the rate of "G726-32".
            Assert.Equal(BitConverter.GetBytes(4).Concat(Encoding.UTF8.GetBytes("G726" + "32")).ToArray(), parser.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 4F21A6C3;timeout=60\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("4F21A6C3", parser.SessionId.Trim());
            Assert.Equal(60, parser.SessionTimeout);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
            Assert.False(parser.ParseSetupResponse("RTSP/1.0 454 Session Not Found\r\nCSeq: 4\r\n\r\n", false));
        }

        // An H.264 camera's DESCRIBE answer with G.726 sound (the GarvoLix RTSP server's track names), then its SETUP
        // answer over TCP.
        [Fact]
        public void XH264ReadsTheTracksAndTheG726SoundOfTheDescribeAndTheSessionAndChannelsOfTheSetup()
        {
            var parser = new XH264 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSessionDescription(
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/h264/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=H.264 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:track2\r\n", false));

            Assert.Equal("rtsp://127.0.0.1/h264/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.VideoTrackId);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.AudioTrackId);
            // The audio decoder's descriptor: the codec name's length, the name, then the bit rate after "726-".
            Assert.Equal(BitConverter.GetBytes(4).Concat(Encoding.UTF8.GetBytes("G726" + "32")).ToArray(), parser.AudioSpecificConfig);
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 12345678;timeout=60\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", true));

            Assert.Equal(" 12345678", parser.SessionId); // what follows the colon, as the answer gives it
            Assert.Equal(60, parser.SessionTimeout);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
        }

        // An MPEG-4 camera's DESCRIBE answer with AAC sound (the Melradex RTSP server's track names), then its SETUP
        // answer over UDP.
        [Fact]
        public void SdpMediaParser4ReadsTheTracksAndTheAacModeOfTheDescribeAndThePortsOfTheSetup()
        {
            var parser = new SdpMediaParser4 { RequestedStreamType = MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseMediaDescription(
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=MPEG-4 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;mode=AAC-hbr;config=1408\r\na=control:track2\r\n", false));

            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.TrackIdVideo);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.TrackIdAudio);
            // The audio decoder's descriptor: the codec name's length, the name, then what follows the AAC mode.
            Assert.Equal(BitConverter.GetBytes(3).Concat(Encoding.ASCII.GetBytes("AAC" + "config=1408")).ToArray(), parser.AudioConfigBlob);
            Assert.Equal(MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);

            Assert.True(parser.ParseSessionHeaders("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 87654321\r\n" +
                "Transport: RTP/AVP;unicast;client_port=5000-5001;server_port=6970-6971\r\n\r\n", false));

            Assert.Equal(" 87654321", parser.SessionId); // what follows the colon, as the answer gives it
            Assert.Equal("5000", parser.SessionRtpChannels);
            Assert.Equal(5000, parser.SessionClientRtpPort);
            Assert.Equal(6971, parser.SessionServerRtcpPort);
        }

        // The same camera's DESCRIBE answer with the audio section listed before the video section.
        [Fact]
        public void SdpMediaParser4ReadsTheAudioTrackOfAnAudioSectionBeforeTheVideoSection()
        {
            var parser = new SdpMediaParser4 { RequestedStreamType = MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseMediaDescription(
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=MPEG-4 Stream\r\nt=0 0\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;mode=AAC-hbr;config=1408\r\na=control:track2\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=control:track1\r\n", false));

            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.TrackIdVideo);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.TrackIdAudio);
            Assert.Equal(BitConverter.GetBytes(3).Concat(Encoding.ASCII.GetBytes("AAC" + "config=1408")).ToArray(), parser.AudioConfigBlob);
            Assert.Equal(MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);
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

        [Fact]
        public void CnbDescribeReplyGivesTracksDecoderConfigAndAudioCodec()
        {
            string reply = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B0F5;\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-16/8000\r\na=control:trackID=2\r\n";
            var session = new MideDor.DevCon.CNB.Basic.RTP.Core.RtspResponseParser3();
            session.RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio;

            Assert.True(session.ParseSdp(reply, false));
            Assert.Equal("rtsp://127.0.0.1/stream1/", session.ContentBase);
            Assert.Equal(96, session.VideoPayloadNumber);
            Assert.Equal("trackID=1", session.VideoTrackUrl);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 0xF5, 0 }, new ArraySegment<byte>(session.ConfigBytes, 0, 6));
            Assert.Equal(29, session.ConfigBytes.Length);
            Assert.Equal(97, session.AudioPayloadType);
            Assert.Equal("trackID=2", session.AudioTrackUrl);
            // The audio decoder's data: the codec name with its length before it, then the mode.
            Assert.Equal(new byte[] { 4, 0, 0, 0 }.Concat(Encoding.UTF8.GetBytes("G72616")), session.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, session.NegotiatedStreamType);

            // Without the decoder's config the reply is refused.
            Assert.False(new MideDor.DevCon.CNB.Basic.RTP.Core.RtspResponseParser3().ParseSdp(reply.Replace("config=000001B0F5;", ""), false));
        }

        // CameraRtspSessionState: the DESCRIBE answer of an MPEG-4 camera with G.726 sound gives the video payload
        // type, track and decoder config, and an audio config naming G_726 with its bit rate; SETUP's answer gives
        // the session and the interleaved channels.
        [Fact]
        public void CameraRtspSessionStateReadsTheCamerasSdpAndTransport()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Camera\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B5090000010000000120008440FA282C2090A21F\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";
            var state = new CameraRtspSessionState { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(state.ParseMediaDescription(sdp, false));
            Assert.Equal(96, state.VideoPayloadType);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 }, state.ConfigBytes.Take(5).ToArray());
            Assert.Equal(97, state.AudioPayloadType);
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, state.ActualStreamType);
            Assert.Equal("G_726", System.Text.Encoding.ASCII.GetString(state.AudioConfig, 4, 5));

            Assert.True(state.ParseSessionTransport("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 5A3F;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("5A3F", state.SessionId.Trim());
            Assert.Equal("0", state.ChannelFirst);
            Assert.Equal("1", state.ChannelSecond);
            Assert.False(new CameraRtspSessionState().ParseSessionTransport("RTSP/1.0 454 Session Not Found\r\n\r\n", false));
        }

        private const string H264Sdp =
            "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=Media\r\nt=0 0\r\n" +
            "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=420029;sprop-parameter-sets=Z0IAKeKQFAe2AtwEBAaQeJEV,aM48gA==\r\n" +
            "a=control:trackID=1\r\n" +
            "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";

        // Reads the audio config as the parsers lay it out: a 4-byte length, the format name, then its parameter.
        private static string[] Config(byte[] bytes)
        {
            var reader = new BinaryReader(new MemoryStream(bytes));
            var length = reader.ReadInt32();
            var name = Encoding.ASCII.GetString(reader.ReadBytes(length));
            var rest = Encoding.ASCII.GetString(reader.ReadBytes(bytes.Length - 4 - length));
            return new[] { name, rest };
        }

        [Fact]
        public void SdpTrackParser3_ReadsH264ParameterSetsAndG726Audio()
        {
            var parser = new SdpTrackParser3 { PrimaryStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.TrySendRequest(H264Sdp, false));

            Assert.Equal(96, parser.DefaultPayloadType);
            Assert.Equal(97, parser.AlternatePayloadType);
            Assert.Equal("trackID=1", parser.SessionId);
            Assert.Equal("trackID=2", parser.UserName);
            var sps = Convert.FromBase64String("Z0IAKeKQFAe2AtwEBAaQeJEV");
            Assert.Equal(sps, parser.SpsParameterSet.Skip(parser.SpsParameterSet.Length - sps.Length).ToArray());
            Assert.Equal(new byte[] { 0x68, 0xCE, 0x3C, 0x80 }, parser.PpsParameterSet.Skip(parser.PpsParameterSet.Length - 4).ToArray());
            Assert.Equal(new[] { "adsADPCM", "32" }, Config(parser.ConfigBytes));
            Assert.Equal(RtspStreamType.VideoAndAudio, parser.SecondaryStreamType);
        }

        [Fact]
        public void SdpVideoTrackParser_VideoOnlyRequestSkipsTheAudioSection()
        {
            var parser = new SdpVideoTrackParser { PrimaryStreamType = RtspStreamType.VideoOnly };

            Assert.True(parser.TrySendRequest(H264Sdp, false));

            Assert.Equal(96, parser.DefaultPayloadType);
            Assert.Equal("trackID=1", parser.SessionId);
            Assert.Null(parser.ConfigBytes);
            Assert.Equal(RtspStreamType.VideoOnly, parser.SecondaryStreamType);
        }

        [Fact]
        public void SdpConfigTrackParser_DecodesHexConfigAndRefusesSdpWithoutOne()
        {
            const string mpeg4Sdp =
                "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                "a=fmtp:96 profile-level-id=1;config=000001B0F5000001B509;\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n";
            var parser = new SdpConfigTrackParser { PrimaryStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.TrySendRequest(mpeg4Sdp, false));

            Assert.Equal(29, parser.ConfigBytes2.Length);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xB0, 0xF5, 0x00, 0x00, 0x01, 0xB5, 0x09 }, parser.ConfigBytes2.Take(10).ToArray());
            Assert.Equal(0, parser.AlternatePayloadType);
            Assert.Equal("G711U", Config(parser.ConfigBytes)[0]);
            Assert.False(new SdpConfigTrackParser().TrySendRequest(H264Sdp, false));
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
