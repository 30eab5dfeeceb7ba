using System;
using System.IO;
using System.Linq;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Files M-Z of 006_MideDor/src (issues 24, 29-31), part other16b (session 12): the SDP track parsers, each
    // on the DESCRIBE answer its camera sends.
    public class Other16bTests
    {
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
    }
}
