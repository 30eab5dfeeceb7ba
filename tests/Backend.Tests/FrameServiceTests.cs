using System.Linq;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Xunit;

namespace Backend.Tests
{
    public class FrameServiceTests
    {
        // A picture handed to the decoding service as bytes becomes a BmpFrame and, decoded, the view the service hands
        // out (SharedFrameView, as FrameServiceFactory.CreateByteSource joins them); a region of that view is cut and
        // scaled into a new frame (FrameServiceFactory.CropBytes), its picture scaled once more to whole blocks of 8.
        [Fact]
        public void ACroppedRegionOfADecodedPictureKeepsThatRegionsPixels()
        {
            const int width = 16, height = 8, stride = 48;
            var picture = new byte[stride * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width * 3; x++)
                    picture[y * stride + x] = (byte)(x < width / 2 * 3 ? 20 : 220);

            var frame = new BmpFrame(ByteArrayFactory.Create(picture), width, height);
            Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
            var view = new SharedFrameView(frame);
            Assert.Equal(width, view.GetWidth());
            Assert.Equal(stride, view.GetStride());

            var crop = BmpFrame.CreateFromFrameRegionScaled(view, new System.Windows.Int32Rect(8, 0, 8, 8), new System.Drawing.Size(4, 4));
            Assert.Equal(DecodeStatus.Success, crop.Decode(KnownFrameDecodings.BmpFrameDecoding));
            Assert.Equal(8, crop.RenderWidth);
            Assert.All(crop.GetProcessedBytes().Take(8 * 3), b => Assert.InRange(b, 200, 240));
        }

        // A picture of one byte a pixel (a decoder's 4:2:0 output, shown by its luma plane) 6 pixels wide: its rows
        // are padded to 8 bytes, and each row of the bitmap made of it holds that row's pixels.
        [Fact]
        public void AOneBytePerPixelPictureWithPaddedRowsBecomesABitmapRowByRow()
        {
            var frame = new OneBytePerPixelFrame(6, 2, new byte[] { 10, 10, 10, 10, 10, 10, 0, 0, 200, 200, 200, 200, 200, 200, 0, 0 });
            using (var bitmap = frame.ToBitmap())
            {
                Assert.Equal(System.Drawing.Color.FromArgb(10, 10, 10).ToArgb(), bitmap.GetPixel(5, 0).ToArgb());
                Assert.Equal(System.Drawing.Color.FromArgb(200, 200, 200).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            }
        }

        sealed class OneBytePerPixelFrame : DecodedBitmapFrame
        {
            public OneBytePerPixelFrame(int width, int height, byte[] pixels) : base(ByteArrayFactory.Create(pixels))
            {
                SetFrameSize(new Int32Size(width, height), McPixelFormats.Yuv420, new Int32Size(width, height));
                RegisterDecoding(new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, new QuabeTec.DecodingSystem.FrameDecodings[0],
                    new QuabeTec.DecodingSystem.FrameDecodings[0]), decoder => DecodeStatus.Success);
                DecodingStates[(int)KnownFrameDecodings.BmpFrameDecoding].IsDecoded = true;
                acquiredItem = pixels;
            }
        }
    }
}
