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
    }
}
