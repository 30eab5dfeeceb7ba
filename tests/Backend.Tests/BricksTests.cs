using System;
using System.Linq;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Xunit;

namespace Backend.Tests
{
    // 043's bricks over their native library's stand-in (stubs/Bricks/BricksInvokators.c): the HOG person classifier as
    // 107's HogHumanDetector calls it, the rotated crop, dense flow and line flow as 008's OpticalFlowAnalyzer calls them.
    public class BricksTests
    {
        // A grey picture with a bright vertical bar from column left to left + 10.
        private static ImageData Bar(int width, int height, int left, DateTime time)
        {
            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = Math.Max(0, left); x < Math.Min(width, left + 10); x++)
                    pixels[y * width + x] = 255;
            return new ImageData(width, height, pixels, time, 8, width);
        }

        // A picture under 550x400 is scaled (aspect kept) until both sides reach that size before the classifier gets it,
        // and the whole frame is searched when no motion map is given: the input and output blocks pass the wrappers'
        // size and tag checks both ways.
        [Fact]
        public void HogDetectorEnlargesSmallFramesBeforeClassifying()
        {
            var detector = new HogHumanDetector();
            try
            {
                detector.Initialize(new CascadeSettings());
                var rgb = new byte[640 * 360 * 3];
                ImageData processed;
                var found = detector.ClassifyFrame(new ImageData(640, 360, rgb, DateTime.Now, 24, 640 * 3), null, out processed);
                Assert.Empty(found);
                Assert.Equal(711, processed.Size.Width);
                Assert.Equal(400, processed.Size.Height);
            }
            finally
            {
                detector.Dispose();
            }
        }

        // A float image is stored row by row, so in an image 3 wide and 2 high row 1 starts at sample 3.
        [Fact]
        public void FloatImageReadsRowsByItsWidth()
        {
            using (var image = new Analysis.Bricks.SafeFloatImage(3, 2, new float[] { 0, 1, 2, 3, 4, 5 }))
            {
                Assert.Equal(3f, image[1, 0]);
                Assert.Equal(5f, image[1, 2]);
            }
        }

        // The flow across a counting line: a bar crossing it one way gives flow of one sign, the other way the other sign.
        [Fact]
        public void LineFlowTakesTheSideTheMotionGoesTo()
        {
            Func<int, double> flow = step =>
            {
                var analyzer = new OpticalFlowAnalyzer(new ImageDimensions(160, 120));
                var line = new OpticalFlowProcessParams(new System.Windows.Point(0.5, 0.2), new System.Windows.Point(0.5, 0.8),
                    new System.Windows.Size(0.1, 0.2), true, false, OpticalFlowSensitivity.Medium);
                var time = DateTime.Now;
                double sum = 0;
                for (int i = 0; i < 8; i++)
                    sum += analyzer.ComputeLineFlow(line, Bar(160, 120, 70 + step * (i - 4), time.AddMilliseconds(40 * i))).Sum();
                return sum;
            };
            double right = flow(3), left = flow(-3);
            Assert.NotEqual(0, right);
            Assert.Equal(Math.Sign(right), -Math.Sign(left));
        }
    }
}
