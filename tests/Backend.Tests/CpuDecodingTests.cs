using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.PlatformInvoke.FFmpeg;
using Gardalor.Sound;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.DecodingServer.Common.SharedMemory;
using QuabeTec.DecodingSystem;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    // Frame decoding on the CPU: H.264 frames through their frame class and the FFmpeg decoder the decoder factory
    // gives them, JPEG frames through the native JPEG decoder, and the server's own H.264 decoder.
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

            // A 16x16 JPEG frame (4:2:0, quality 90) as a camera sends it: the left half red, the right half blue.
        private static readonly byte[] RedBlueJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAMCAgMCAgMDAwMEAwMEBQgFBQQEBQoHBwYIDAoMDAsKCwsNDhIQDQ4RDgsLEBYQERMUFRUVDA8XGBYUGBIUFRT/2wBDAQMEBAUEBQkFBQkUDQsNFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBT/wAARCAAQABADASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD50rwKvfa8Cr9w+jL/AMzj/uB/7mP6N+kN/wAyr/uN/wC4j//Z");

        private static bool DecodeJpeg(DecoderBase decoder, byte[] jpeg, out byte[] picture, out byte[] reduced, out int[] sizes)
        {
            picture = null;
            reduced = null;
            var sampling = default(Ipp_JPEG_SAMPLING);
            int channels = 0, reducedWidth = 0, reducedHeight = 0, width = 0, height = 0, reserved = 0;
            var decoded = decoder.DecodeFrame(ByteArrayFactory.Create(jpeg), ref picture, ref reduced, ref sampling, ref channels,
                ref reducedWidth, ref reducedHeight, ref width, ref height, ref reserved);
            sizes = new[] { width, height, reducedWidth, reducedHeight };
            return decoded;
        }

        private static void AssertColour(byte[] pixels, int offset, int blue, int green, int red)
        {
            Assert.InRange(pixels[offset], blue - 40, blue + 40);
            Assert.InRange(pixels[offset + 1], green - 40, green + 40);
            Assert.InRange(pixels[offset + 2], red - 40, red + 40);
        }

        // A JPEG frame is decoded by the native JPEG decoder into a 24-bit picture (B, G, R rows) and its copy reduced
        // by 8, which comes as a BMP.
        [Fact]
        public void JpegFrameIsDecodedToAPictureAndItsReducedCopy()
        {
            var decoder = new JpegNativeDecoder();
            Assert.True(DecodeJpeg(decoder, RedBlueJpeg, out var picture, out var reduced, out var sizes));
            Assert.Equal(new[] { 16, 16, 2, 2 }, sizes);
            AssertColour(picture, 8 * 48 + 2 * 3, 0, 0, 255);
            AssertColour(picture, 8 * 48 + 13 * 3, 255, 0, 0);

            Assert.Equal((byte)'B', reduced[0]);
            Assert.Equal(2, BitConverter.ToInt32(reduced, 18));
            AssertColour(reduced, 54, 0, 0, 255);
            AssertColour(reduced, 57, 255, 0, 0);
            decoder.ReleaseDecoder();
        }

        // A damaged frame fails without stopping the decoder; once released, the decoder decodes nothing more.
        [Fact]
        public void DamagedJpegFrameFailsAndTheDecoderGoesOn()
        {
            var decoder = new JpegNativeDecoder();
            var damaged = (byte[])RedBlueJpeg.Clone();
            damaged[1] = 0;
            Assert.False(DecodeJpeg(decoder, damaged, out _, out _, out _));
            Assert.True(DecodeJpeg(decoder, RedBlueJpeg, out _, out _, out var sizes));
            Assert.Equal(16, sizes[0]);
            decoder.ReleaseDecoder();
            Assert.False(DecodeJpeg(decoder, RedBlueJpeg, out _, out _, out _));
        }

        // An H.264 key frame (SPS, PPS and one IDR slice, 32x32, 4:2:0) as a camera sends it: the left half red,
        // the right half blue.
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // The server's own H.264 decoder decodes a key frame into its raw picture (flag 2: the decoded 4:2:0
        // planes) and the converted one (flag 1: 24-bit B, G, R rows), or scales it to the size asked for.
        [Fact]
        public void H264KeyFrameIsDecodedByTheNativeVideoDecoder()
        {
            using (var decoder = new NativeVideoDecoder(FFmpegCodecId.H264, McPixelFormats.Bgr24, IppScaleQuality.Linear, Int32Size.Empty))
            {
                var transfer = new FrameTransferData();
                var packet = new VideoPacket(ByteArrayFactory.Create(RedBlueH264), VideoCodecFrameType.Iframe);
                // Nothing is decoded before the decoder is initialized.
                Assert.Equal(DecodeStatus.Fail, decoder.Decode(packet, new VideoFormatInfo(Int32Size.Empty, (VideoRequiredTypes)2), ref transfer));

                Assert.Equal(0, decoder.InitializeDefault());
                Assert.Equal(DecodeStatus.Success, decoder.Decode(packet, new VideoFormatInfo(Int32Size.Empty, (VideoRequiredTypes)3), ref transfer));
                Assert.Equal(new Int32Size(32, 32), transfer.InputSize);
                Assert.Equal(McPixelFormats.Yuv420, transfer.InputPixelFormat);
                Assert.Equal(32 * 32 * 3 / 2, transfer.InputData.Length);
                Assert.InRange(transfer.InputData[5 * 32 + 4], 71, 91);
                Assert.InRange(transfer.InputData[5 * 32 + 28], 31, 51);
                Assert.Equal(new[] { 32, 32, 32 * 32 * 3 }, new[] { transfer.OutputWidth, transfer.OutputHeight, transfer.OutputData.Length });
                AssertColour(transfer.OutputData, (5 * 32 + 4) * 3, 0, 0, 255);
                AssertColour(transfer.OutputData, (5 * 32 + 28) * 3, 255, 0, 0);

                Assert.Equal(DecodeStatus.Success, decoder.Decode(packet, new VideoFormatInfo(new Int32Size(16, 8), (VideoRequiredTypes)2), ref transfer));
                Assert.Equal(new Int32Size(16, 8), transfer.OutputSize);
                Assert.Equal(McPixelFormats.Bgr24, transfer.InputPixelFormat);
                Assert.Equal(16 * 8 * 3, transfer.InputData.Length);
                AssertColour(transfer.InputData, (4 * 16 + 2) * 3, 0, 0, 255);
                AssertColour(transfer.InputData, (4 * 16 + 14) * 3, 255, 0, 0);

                // A copy of the last picture in another size, as the decoders' TryDecodeFrame asks for it.
                byte[] copy = null;
                var stride = 0;
                Assert.True(decoder.TryCopyFrame(ref copy, ref stride, new Int32Size(8, 4), McPixelFormats.Bgr24));
                Assert.Equal(new[] { 24, 8 * 4 * 3 }, new[] { stride, copy.Length });
                AssertColour(copy, (2 * 8 + 7) * 3, 255, 0, 0);
                Assert.Throws<ArgumentException>(() => decoder.TryCopyFrame(ref copy, ref stride, Int32Size.Empty, McPixelFormats.Bgra32));
            }
        }

        // A copy asked for without a size keeps the size of the last copy, and its row length is that size's.
        [Fact]
        public void CopyWithoutASizeGivesTheRowLengthOfThePicture()
        {
            using (var decoder = new NativeVideoDecoder(FFmpegCodecId.H264, McPixelFormats.Bgr24, IppScaleQuality.Linear, Int32Size.Empty))
            {
                var transfer = new FrameTransferData();
                Assert.Equal(0, decoder.InitializeDefault());
                Assert.Equal(DecodeStatus.Success, decoder.Decode(new VideoPacket(ByteArrayFactory.Create(RedBlueH264), VideoCodecFrameType.Iframe), new VideoFormatInfo(Int32Size.Empty, (VideoRequiredTypes)2), ref transfer));

                byte[] copy = null;
                var stride = 0;
                Assert.True(decoder.TryCopyFrame(ref copy, ref stride, new Int32Size(16, 8), McPixelFormats.Bgr24));
                Assert.True(decoder.TryCopyFrame(ref copy, ref stride, Int32Size.Empty, McPixelFormats.Bgr24));
                Assert.Equal(new[] { 48, 16 * 8 * 3 }, new[] { stride, copy.Length });
            }
        }
    }
}
