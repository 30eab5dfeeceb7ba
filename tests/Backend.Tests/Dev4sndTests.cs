using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // BasicPlugin.Initialize points the log facade at the host's log manager
    public class Dev4sndTests
    {
        private static byte[] Unit(byte startCode, params byte[] body)
        {
            return new byte[] { 0, 0, 1, startCode }.Concat(body).ToArray();
        }

        [Fact]
        public void Mpeg4StreamParserDropsPFramesBeforeTheFirstKeyFrameAndGivesTheKeyFrameItsHeaders()
        {
            // The parser takes its memory manager from the factory BasicPlugin hands to PluginHostHolder.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev4snd-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var parser = new Mpeg4StreamParser2();
            var frames = new List<RawMPEG4Frame>();
            parser.FrameReceived = frames.Add;
            long timestamp = 0;
            Action<byte[]> push = unit => parser.PushData(unit, 0, unit.Length, Guid.Empty, ref timestamp);

            byte[] sequence = Unit(0xB0, 0x01), visualObject = Unit(0xB5, 0x09), layer = Unit(0x20, 0x08, 0x84);
            push(Unit(0xB6, 0x40, 0x11)); // a P-VOP before any header: nothing to decode it from
            push(sequence);
            push(visualObject);
            push(layer);
            push(Unit(0xB6, 0x40, 0x22)); // a P-VOP before the first I-VOP is dropped
            byte[] iVop = Unit(0xB6, 0x00, 0x33);
            push(iVop);
            byte[] pVop = Unit(0xB6, 0x40, 0x44);
            push(pVop);

            Assert.Equal(2, frames.Count);
            byte[] headers = sequence.Concat(visualObject).Concat(layer).ToArray();
            var key = Assert.IsType<RawMPEG4IFrame>(frames[0]);
            Assert.Equal(headers, key.SpecInitData);
            Assert.Equal(headers.Concat(iVop).ToArray(), Bytes(key.UndecodedRefData));
            Assert.Equal(pVop, Bytes(Assert.IsType<RawMPEG4PFrame>(frames[1]).UndecodedRefData));
        }

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            var result = new byte[bytes.Length];
            Buffer.BlockCopy(bytes.Buffer, bytes.Offset, result, 0, bytes.Length);
            return result;
        }
    }
}
