using System;
using System.Linq;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Xunit;

namespace Backend.Tests
{
    public class CpuDecodingTests
    {
        // Two H.264 frames of 32 x 32 as libavcodec's x264 encoder writes them: the key frame (dark left half, bright
        // right half), led by the stream's parameter sets (SPS, PPS: its first 33 bytes); then the next frame, which
        // depends on it (bright left, dark right).
        private static readonly byte[] KeyFrame = Convert.FromBase64String(
            "AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
        private static readonly byte[] FollowingFrame = Convert.FromBase64String("AAAAAUGaICKwEB4BAefz+A==");

        private static PixelFormatCheckedFfmpegDecoder NewDecoder()
        {
            return new PixelFormatCheckedFfmpegDecoder(McPixelFormats.Format32bppArgb, IppScaleQuality.Linear, Int32Size.Empty);
        }

        // As the decoder pool hands a frame its decoders (one for the full and one for the partial decoding), asking
        // for the decoder's picture and its conversion (the request's flags as NativeVideoDecoder reads them).
        private static T Prepare<T>(T frame, DecoderBase decoder) where T : PartialFrameDecoder
        {
            frame.InputRequirement = (VideoRequiredTypes)3;
            Assert.True(frame.SetInput(FrameDecodings.Full, decoder));
            Assert.True(frame.SetInput(FrameDecodings.Partly, decoder));
            return frame;
        }

        // A key frame of a stream is decoded on the CPU by its frame class with the FFmpeg decoder the decoder
        // factory gives such frames: the decoder is set up from the stream's header the frame carries.
        [Fact]
        public void KeyFrameIsDecodedOnTheCpuThroughItsFrameAndTheFFmpegDecoder()
        {
            var decoder = NewDecoder();
            var frame = Prepare(new IntraFrameDecoder(ByteArrayFactory.Create(KeyFrame)) { ReferenceBytes = KeyFrame.Take(33).ToArray() }, decoder);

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

        // A frame that depends on the key frame fails (and stays failed) on a decoder the key frame has not set up;
        // after the key frame, the same frame decodes to its own picture.
        [Fact]
        public void FollowingFrameDecodesOnlyOnADecoderItsKeyFrameSetUp()
        {
            var decoder = NewDecoder();
            var early = Prepare(new InterFrameDecoder(ByteArrayFactory.Create(FollowingFrame)), decoder);
            Assert.Equal(DecodeStatus.Fail, early.Decode(FrameDecodings.Full));
            Assert.True(early.IsDecodingFailed(FrameDecodings.Full));
            Assert.False(decoder.IsInitialized);

            var key = Prepare(new IntraFrameDecoder(ByteArrayFactory.Create(KeyFrame)) { ReferenceBytes = KeyFrame.Take(33).ToArray() }, decoder);
            Assert.Equal(DecodeStatus.Success, key.Decode(FrameDecodings.Full));
            var next = Prepare(new InterFrameDecoder(ByteArrayFactory.Create(FollowingFrame)), decoder);
            Assert.Equal(DecodeStatus.Success, next.Decode(FrameDecodings.Full));
            var picture = (byte[])next.DecodedItem;
            Assert.InRange(picture[2], 180, 220);
            Assert.InRange(picture[29], 20, 60);
        }
    }
}
