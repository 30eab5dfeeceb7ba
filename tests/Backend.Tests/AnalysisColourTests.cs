using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The object analysis's colour work, on pictures and clusters made here: an object's colour clusters (split by hue by
    // ColorClusterAnalyzer and by ColorClusterer3, merged by density, small background patches removed), a frame's
    // uniform-area entries (EntryBuilder) and its white balance (ImageColorProcessor).
    public class AnalysisColourTests
    {
        // Colour clusters without pixels merge by density: place weighted by density, colour given again in CIE Lab
        // (sRGB red is L 53.23, a 80.11, b 67.22 by 013's ColorConversion).
        [Fact]
        public void ClustersMergeByDensityWithTheirColourInLab()
        {
            var left = new ClusterStatistics(0.2, 0.4, 255, 0, 0, 1, 1);
            var right = new ClusterStatistics(0.6, 0.8, 255, 0, 0, 3, 2);
            var merged = new ClusterStatistics(left, right);
            Assert.Equal(4, merged.Density);
            Assert.Equal(0.5, merged.NormalizedX, 6);
            Assert.Equal(0.7, merged.NormalizedY, 6);
            Assert.Equal(53.23, merged.Hue, 2);
            Assert.Equal(80.11, merged.Saturation, 2);
            Assert.Equal(67.22, merged.Brightness, 2);
            Assert.Equal(1, merged.ClusterId);
        }

        // Clusters of two different objects are not merged: the result keeps no colour and no density.
        [Fact]
        public void ClustersOfDifferentObjectsDoNotMerge()
        {
            var left = new ClusterStatistics(0.2, 0.4, 255, 255, 255, 1, 1) { ObjectIndex = 1 };
            var right = new ClusterStatistics(0.6, 0.8, 255, 255, 255, 3, 2) { ObjectIndex = 2 };
            var merged = new ClusterStatistics(left, right);
            Assert.Equal(0, merged.Density);
            Assert.Equal(0, merged.MeanRed);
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

        // A B, G, R picture: top half red, bottom half blue.
        private static byte[] RedOverBlue(int width, int height)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    if (y < height / 2) rgb[i + 2] = 220; else rgb[i + 0] = 220;
                    rgb[i + 1] = 20;
                }
            return rgb;
        }

        // A B, G, R picture whose column x has hue x + 0.5 degrees at full saturation, so every hue bin holds one column.
        private static byte[] HueWheel(int height)
        {
            var rgb = new byte[360 * height * 3];
            for (int x = 0; x < 360; x++)
            {
                double h = (x + 0.5) / 60.0, f = 1 - Math.Abs(h % 2 - 1);
                int sector = (int)h;
                double r = sector == 0 || sector == 5 ? 1 : sector == 1 ? f : sector == 4 ? f : 0;
                double g = sector == 1 || sector == 2 ? 1 : sector == 0 || sector == 3 ? f : 0;
                double b = sector == 3 || sector == 4 ? 1 : sector == 2 || sector == 5 ? f : 0;
                for (int y = 0; y < height; y++)
                {
                    int i = (y * 360 + x) * 3;
                    rgb[i] = (byte)Math.Round(220 * b);
                    rgb[i + 1] = (byte)Math.Round(220 * g);
                    rgb[i + 2] = (byte)Math.Round(220 * r);
                }
            }
            return rgb;
        }

        private static T WithinSeconds<T>(int seconds, Func<T> work)
        {
            var task = System.Threading.Tasks.Task.Run(work);
            Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "the colour split did not finish");
            return task.Result;
        }

        // An object showing every hue evenly (a colour wheel) has no hue edge to stop the band at: the band stops when
        // it has gone round the circle, and the object's colour clusters come back.
        [Fact]
        public void ObjectShowingEveryHueIsSplitIntoColourClusters()
        {
            const int height = 10;
            var mask = new byte[360, height];
            for (int x = 0; x < 360; x++)
                for (int y = 0; y < height; y++)
                    mask[x, y] = 1;
            byte[] image = HueWheel(height);

            List<ColorCluster> clusters = WithinSeconds(30, () => ColorClusterer3.DetectColorClusters(image, mask, 360 * 3, 360, height, 1, new Rect(0, 0, 360, height)));

            Assert.NotEmpty(clusters);
        }

        // The same colour wheel split by hue by ColorClusterAnalyzer also ends, with its pixels in colour clusters.
        [Fact]
        public void ObjectShowingEveryHueIsSplitByColorClusterAnalyzer()
        {
            const int height = 10;
            var mask = new byte[360, height];
            for (int x = 0; x < 360; x++)
                for (int y = 0; y < height; y++)
                    mask[x, y] = 1;
            byte[] image = HueWheel(height);

            List<ColorCluster> clusters = WithinSeconds(30, () => ColorClusterAnalyzer.AnalyzeColorRegions(image, mask, 360 * 3, 360, height, 1, new Rect(0, 0, 360, height)));

            Assert.NotEmpty(clusters);
        }

        // The indexator's colour clusters of an object (ColorClusterer3, as MotionMapRefiner calls it): a person in a red
        // top and blue trousers gives two clusters, the red one above, the blue one below, each its half of the pixels.
        [Fact]
        public void ObjectSplitsIntoItsColourClusters()
        {
            int width = 20, height = 40;
            var mask = new byte[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    mask[x, y] = 1;

            List<ColorCluster> clusters = ColorClusterer3.DetectColorClusters(RedOverBlue(width, height), mask, width * 3, width, height, 1, new Rect(0, 0, width, height));

            var big = clusters.Where(c => c.clpix.Count > 0).OrderBy(c => c.clpix.Average(p => p.Y)).ToList();
            Assert.Equal(2, big.Count);
            Assert.True(big[0].clpix.All(p => p.Y < height / 2));
            Assert.True(big[1].clpix.All(p => p.Y >= height / 2));
            Assert.Equal(width * height / 2, big[0].clpix.Count);
        }
    }
}
