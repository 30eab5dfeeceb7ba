using System;
using System.IO;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the SDP parsers log through the host's log manager
    public class Basic8Tests
    {
        // The 44 header bytes Python's wave module writes for 8000 Hz, mono, 16-bit PCM with 1600 samples.
        private static readonly byte[] PythonWaveHeader =
        {
            0x52, 0x49, 0x46, 0x46, 0xa4, 0x0c, 0x00, 0x00, 0x57, 0x41, 0x56, 0x45, 0x66, 0x6d, 0x74, 0x20,
            0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x40, 0x1f, 0x00, 0x00, 0x80, 0x3e, 0x00, 0x00,
            0x02, 0x00, 0x10, 0x00, 0x64, 0x61, 0x74, 0x61, 0x80, 0x0c, 0x00, 0x00,
        };

        [Fact]
        public void WavHeaderIsReadFromAWaveFilesStartAndAnotherRiffFormIsRefused()
        {
            var file = new MemoryStream();
            file.Write(PythonWaveHeader, 0, PythonWaveHeader.Length);
            file.Write(new byte[3200], 0, 3200);
            file.Position = 0;

            var header = new WavHeader();
            header.Parse(file);

            Assert.Equal(44, file.Position);
            Assert.Equal("RIFF", header.ChunkId);
            Assert.Equal(3236u, header.ChunkSize);
            Assert.Equal((ushort)1, header.AudioFormat);
            Assert.Equal((ushort)1, header.ChannelCount);
            Assert.Equal(8000u, header.SampleRate);
            Assert.Equal(16000u, header.ByteRate);
            Assert.Equal((ushort)2, header.BlockAlign);
            Assert.Equal((ushort)16, header.BitsPerSample);
            Assert.Equal("data", header.DataId);
            Assert.Equal(3200u, header.DataSize);

            var avi = (byte[])PythonWaveHeader.Clone();
            avi[8] = (byte)'A'; avi[9] = (byte)'V'; avi[10] = (byte)'I'; avi[11] = (byte)' ';
            Assert.Throws<WAVFormatException>(() => new WavHeader().Parse(avi));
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

            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic8-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var info = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.True(info.ConfigureStreams(describe, false));

            Assert.IsType<HevcVideoCodec>(info.SetupState);
            Assert.Equal(96, info.VideoPayloadType);
            Assert.Equal(4096, info.VideoBitrate);
            Assert.Equal(NetworkStreamType.VideoOnly, info.ResolvedStreamType);

            var unknown = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.False(unknown.ConfigureStreams(describe.Replace("H265/90000", "VP8/90000"), false));
        }
    }
}
