using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    public class Analysis2Tests
    {
        // A motion object that came out as a ring (the outline of a 10x10 square) has its enclosed hole filled: the
        // map marks the inside as the object and the object is rebuilt with all 100 pixels.
        [Fact]
        public void EnclosedHoleOfMotionObjectIsFilled()
        {
            const int size = 20;
            var map = new short[size, size];
            var xs = new List<short>();
            var ys = new List<short>();
            for (short y = 5; y < 15; y++)
                for (short x = 5; x < 15; x++)
                    if (x == 5 || x == 14 || y == 5 || y == 14)
                    {
                        map[y, x] = 1;
                        xs.Add(x);
                        ys.Add(y);
                    }
            var motion = new MotionMap(map, new List<MotionObject> { new MotionObject(xs.ToArray(), ys.ToArray(), size, size) });

            MotionMaskProcessor.FillMotionHoles(motion, new byte[size * size * 3]);

            Assert.Equal(1, motion.motionObjectMap[10, 10]);
            Assert.Equal(0, motion.motionObjectMap[2, 2]);
            Assert.Equal(100, motion.motionObjects[0].ObjectPixelsCount);
        }

        // An object in a red coat over blue trousers is split by hue into colour clusters, and unlike ones are not merged:
        // a red one above a blue one, each holding its half of the object's pixels.
        [Fact]
        public void ObjectIsSplitIntoItsColourClusters()
        {
            const int width = 20, height = 20;
            var image = new byte[width * height * 3];
            var mask = new byte[width, height];
            for (int x = 5; x < 15; x++)
                for (int y = 2; y < 18; y++)
                {
                    mask[x, y] = 1;
                    int offset = (y * width + x) * 3;
                    if (y < 10) image[offset + 2] = 200; else image[offset] = 200;
                }

            List<ColorCluster> clusters = ColorClusterAnalyzer.AnalyzeColorRegions(image, mask, width * 3, width, height, 1, new Rect(0, 0, width, height));

            Assert.Equal(2, clusters.Count);
            var red = clusters.Single(c => c.sr > c.sb);
            var blue = clusters.Single(c => c.sb > c.sr);
            Assert.Equal(80, red.clpix.Count);
            Assert.Equal(80, blue.clpix.Count);
            Assert.True(red.sy < blue.sy);
        }

        // An index file (its length, then the index's bytes with their format id) is read back into the colour
        // index it holds, and its person descriptor keeps the parts' colours.
        [Fact]
        public void IndexFileIsReadBackIntoItsPersonDescriptor()
        {
            new MacroscopIndex().Initialize(new ServerPluginHost(null));
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, 200, 30, 30, 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, 20, 30, 180, 0.4, 3));
            byte[] bytes = new MacroscopIndex { Pattern = person }.SerializeWithId();
            string path = Path.GetTempFileName();
            try
            {
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }

                ObjectIndex read = IndexFileLoader.TryLoadIndexData(path);

                Assert.IsType<Gardalor.Analysis.ObjectIndexing.HumanIndex>(read);
                Assert.Equal(new[] { 200.0, 180.0 }, new[] { read.Parts[0].MeanRed, read.Parts[1].MeanBlue });
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Each point of a frame gets an entry with the half-size of the widest window around it whose mean colour
        // still matches the point: at the centre of a 5x5 patch on a black frame that is 2 (the 7x7 window takes in
        // the black), and the entry keeps the patch's colour.
        [Fact]
        public void PatchCentreEntryHoldsItsUniformAreaAndColour()
        {
            const int size = 21;
            var image = new byte[size * size * 3];
            for (int x = 8; x <= 12; x++)
                for (int y = 8; y <= 12; y++)
                    image[(y * size + x) * 3] = 200;

            List<ColorSample> entries = EntryBuilder.BuildEntries(image, size, size, size * 3);

            var centre = entries.Single(e => e.SecondValue == 10 && e.ThirdValue == 10);
            Assert.Equal(new[] { 2, 200, 0 }, new[] { centre.FirstValue, (int)centre.Blue, (int)centre.Red });
        }

        // A frame with a blue cast (BGR 130, 100, 100) is white-balanced against grey: the measured average is
        // returned, the factors are damped to 70% and the pixels are divided by them, so blue and red come closer.
        [Fact]
        public void BlueCastFrameIsWhiteBalanced()
        {
            const int width = 4, height = 4;
            var pixels = new byte[width * height * 3];
            for (int i = 0; i < pixels.Length; i += 3)
            {
                pixels[i] = 130;
                pixels[i + 1] = 100;
                pixels[i + 2] = 100;
            }
            double redGain = 0, greenGain = 0, blueGain = 0, red = 0, green = 0, blue = 0;

            System.Drawing.Color average = new ImageColorProcessor().CorrectWhiteBalance(null, pixels, width, height,
                ref redGain, ref greenGain, ref blueGain, ref red, ref green, ref blue);

            Assert.Equal(new[] { 100, 100, 130 }, new[] { (int)average.R, (int)average.G, (int)average.B });
            Assert.InRange(blue, 1.12, 1.13);
            Assert.Equal(new[] { 115, 106 }, new[] { (int)pixels[0], (int)pixels[2] });
        }

        // A frame black on its left half and white on its right has edges only in the Sobel windows that straddle the
        // border: 2 of the 8 window columns, so a quarter of the windows; a uniform frame has none.
        [Fact]
        public void EdgeDensityCountsWindowsOnTheBorder()
        {
            const int size = 10;
            var pixels = new byte[size * size * 3];
            var mask = new byte[size, size];
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                {
                    mask[x, y] = 1;
                    if (x >= 5)
                        for (int c = 0; c < 3; c++)
                            pixels[(y * size + x) * 3 + c] = 255;
                }

            Assert.Equal(0.25, ImageFilters2.ComputeEdgeDensity(pixels, mask, size, size, 100, size * 3));
            Assert.Equal(0.0, ImageFilters2.ComputeEdgeDensity(new byte[size * size * 3], mask, size, size, 100, size * 3));
        }

        // Of an object's colour clusters, a small round grey patch at the top (background caught in the object) is
        // removed, while a small grey stripe as long as the body there is kept; the coloured body parts stay.
        [Fact]
        public void SmallRoundPatchAtTopOfObjectIsRemoved()
        {
            Assert.Equal(2, ClustersLeftWithTopPatch(4, 4));
            Assert.Equal(3, ClustersLeftWithTopPatch(1, 8));
        }

        private static int ClustersLeftWithTopPatch(int patchHeight, int patchWidth)
        {
            // Centred over the body, so it is neither the leftmost nor the rightmost cluster.
            var top = Patch(8 - patchWidth / 2, 0, patchWidth, patchHeight, System.Drawing.Color.Gray, 0.1);
            var coat = Patch(2, 5, 12, 10, System.Drawing.Color.Red, 0.45);
            var trousers = Patch(2, 15, 12, 10, System.Drawing.Color.Blue, 0.45);
            var clusters = new List<ColorCluster> { coat, top, trousers };
            ClusterMath.RemoveEdgeClusters(clusters);
            Assert.Contains(coat, clusters);
            return clusters.Count;
        }

        private static ColorCluster Patch(int left, int topRow, int width, int height, System.Drawing.Color color, double share)
        {
            var cluster = new ColorCluster { Maxclustercolor = color, sn = share, active = true };
            for (int x = left; x < left + width; x++)
                for (int y = topRow; y < topRow + height; y++)
                    cluster.clpix.Add(new PixelPoint(x, y));
            cluster.sx = left + (width - 1) / 2.0;
            cluster.sy = topRow + (height - 1) / 2.0;
            return cluster;
        }
    }
}
