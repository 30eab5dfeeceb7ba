using System;
using System.Linq;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    public class CpuDecodingTests
    {
        // One MPEG-4 key frame of 32 x 32 (dark left half, bright right half), as libavcodec's encoder writes it: the
        // stream's header (up to the frame's start code 00 00 01 B6), then the frame.
        private static readonly byte[] Mpeg4KeyFrame = Convert.FromBase64String(
            "AAABsAEAAAG1iRMAAAEAAAABIADEjYgAzQEEBBRjAAABskxhdmM1OS4zNy4xMDAAAAGzABAHAAABthBgUYKdt/GBoG38bbfxtt+/");

        // A key frame of a stream is decoded on the CPU by its frame class with the FFmpeg decoder the decoder
        // factory gives such frames: the decoder is set up from the stream's header the frame carries.
        [Fact]
        public void KeyFrameIsDecodedOnTheCpuThroughItsFrameAndTheFFmpegDecoder()
        {
            var header = Mpeg4KeyFrame.Take(54).ToArray();
            var decoder = new PixelFormatCheckedFfmpegDecoder(McPixelFormats.Format32bppArgb, IppScaleQuality.Linear, Int32Size.Empty);
            var frame = new IntraFrameDecoder(ByteArrayFactory.Create(Mpeg4KeyFrame)) { ReferenceBytes = header };
            // The decoder's picture and its conversion, as NativeVideoDecoder reads the request's flags.
            frame.InputRequirement = (VideoRequiredTypes)3;
            // As the decoder pool hands a frame its decoders: one for the full and one for the partial decoding.
            Assert.True(frame.SetInput(FrameDecodings.Full, decoder));
            Assert.True(frame.SetInput(FrameDecodings.Partly, decoder));

            Assert.Equal(DecodeStatus.Success, frame.Decode(FrameDecodings.Full));
            Assert.True(frame.IsDecodedAs(FrameDecodings.Partly));
            Assert.True(decoder.IsInitialized);
            Assert.Equal(32, frame.RenderWidth);
            Assert.Equal(32, frame.RenderHeight);
            // The decoded picture (its luma rows first): dark on the left, bright on the right.
            var picture = (byte[])frame.DecodedItem;
            Assert.InRange(picture[2], 30, 50);
            Assert.InRange(picture[29], 190, 210);
        }
    }
}
