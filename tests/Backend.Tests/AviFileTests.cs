using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // The AVI file reader (AviFile) over a minimal AVI file as a camera's archive holds it: its video frames with their
    // times, and a seek past the end refused.
    [Collection("LogFacade.LogManager")]
    public class AviFileTests
    {
        // A minimal AVI file as a camera's archive holds it: one H.264 video stream at 25 frames a second, every frame a key frame.
        internal static byte[] Avi(params byte[][] frames)
        {
            Func<string, byte[]> cc = Encoding.ASCII.GetBytes;
            Func<int[], byte[]> ints = values => values.SelectMany(BitConverter.GetBytes).ToArray();
            Func<string, byte[], byte[]> chunk = (id, data) => cc(id).Concat(BitConverter.GetBytes(data.Length)).Concat(data).Concat(new byte[data.Length % 2]).ToArray();
            Func<string, string, byte[], byte[]> list = (id, type, data) => chunk(id, cc(type).Concat(data).ToArray());
            int n = frames.Length;
            var avih = chunk("avih", ints(new[] { 40000, 0, 0, 0x10, n, 0, 1, 0, 16, 16, 0, 0, 0, 0 }));
            var strh = chunk("strh", cc("vidsH264").Concat(ints(new[] { 0, 0, 0, 1, 25, 0, n, 0, -1, 0 })).Concat(new byte[8]).ToArray());
            var strf = chunk("strf", ints(new[] { 40, 16, 16 }).Concat(new byte[] { 1, 0, 24, 0 }).Concat(cc("H264")).Concat(ints(new[] { 0, 0, 0, 0, 0 })).ToArray());
            var movi = new List<byte>();
            var idx = new List<byte>();
            foreach (var frame in frames)
            {
                idx.AddRange(cc("00dc").Concat(ints(new[] { 0x10, 4 + movi.Count, frame.Length })));
                movi.AddRange(chunk("00dc", frame));
            }
            var body = list("LIST", "hdrl", avih.Concat(list("LIST", "strl", strh.Concat(strf).ToArray())).ToArray())
                .Concat(list("LIST", "movi", movi.ToArray())).Concat(chunk("idx1", idx.ToArray())).ToArray();
            return list("RIFF", "AVI ", body);
        }

        [Fact]
        public void AviFileHandsOutItsVideoFramesWithTheirTimesAndRefusesASeekPastTheEnd()
        {
            byte[][] frames = { new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3 }, new byte[] { 0, 0, 0, 1, 0x41, 4, 5 }, new byte[] { 0, 0, 0, 1, 0x41, 6 } };
            byte[] file = Avi(frames);

            using (var avi = AviFile.Open(file, 0, file.Length))
            {
                Assert.Equal(Basic.Parsing.ContentLevel.AviParser.VideoCodec.AvCodecIdH264, avi.Codec);
                Assert.Equal(0.12, avi.Duration, 3);
                for (int i = 0; i < frames.Length; i++)
                {
                    TimedChunk frame;
                    Assert.Equal(Basic.Parsing.ContentLevel.ReadFrameStatus.Success, avi.ReadFrame(out frame));
                    Assert.Equal(frames[i], frame.Chunk.Buffer.Skip(frame.Chunk.BeginOffset).Take(frame.Chunk.Length).ToArray());
                    Assert.Equal(TimeSpan.FromMilliseconds(40 * i), frame.Duration);
                }
                TimedChunk none;
                Assert.Equal(Basic.Parsing.ContentLevel.ReadFrameStatus.EndOfFile, avi.ReadFrame(out none));
                Assert.Throws<Basic.Parsing.ContentLevel.AviParser.Exceptions.WrongSearchTimeException>(() => avi.SkipContent(TimeSpan.FromSeconds(10)));
            }
        }
    }
}
